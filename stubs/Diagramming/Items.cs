// Stands in for the diagramming library the program imports: nodes, links, anchors and brushes,
// with only the members the program calls. A change to an item repaints its diagram.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace MindFusion.Drawing
{
    public class SolidBrush
    {
        public SolidBrush(Color color) { Color = color; }
        internal Color Color { get; }
    }
}

namespace MindFusion.Diagramming
{
    public sealed class Shape
    {
        private static readonly Dictionary<string, Shape> shapes = new Dictionary<string, Shape> { { "Rectangle", new Shape() } };
        private Shape() { }
        /// <summary>The shape with that id, or null for an unknown id.</summary>
        public static Shape FromId(string id) => shapes.TryGetValue(id, out var shape) ? shape : null;
    }

    /// <summary>A point where links attach, at X and Y percent of the node's bounds.</summary>
    public class AnchorPoint
    {
        public AnchorPoint(float x, float y) { X = x; Y = y; }
        internal float X { get; }
        internal float Y { get; }
        public object Tag { get; set; }
    }

    public class AnchorPattern
    {
        public AnchorPattern(AnchorPoint[] points) { Points = points; }
        internal AnchorPoint[] Points { get; }
    }

    public abstract class DiagramItem
    {
        private string text;
        internal Diagram Parent { get; set; }
        public object Tag { get; set; }
        public string Text { get => text; set { text = value; Changed(); } }
        private protected void Changed() => Parent?.Invalidate();
    }

    public abstract class DiagramNode : DiagramItem
    {
        /// <summary>The links of this node's diagram that start or end at it.</summary>
        public List<DiagramLink> GetAllLinks() =>
            Parent == null ? new List<DiagramLink>() : Parent.LinkList.Where(l => l.Origin == this || l.Destination == this).ToList();
    }

    public class ShapeNode : DiagramNode
    {
        private RectangleF bounds;
        private float rotationAngle;
        private Image image;

        public RectangleF Bounds { get => bounds; set { bounds = value; Changed(); } }
        public float RotationAngle { get => rotationAngle; set { rotationAngle = value; Changed(); } }
        public Image Image { get => image; set { image = value; Changed(); } }
        public Shape Shape { get; set; }
        public AnchorPattern AnchorPattern { get; set; }

        internal AnchorPoint[] Anchors => AnchorPattern?.Points ?? new AnchorPoint[0];

        /// <summary>Turns diagram points by the node's rotation about its centre.</summary>
        internal Matrix Rotation()
        {
            var matrix = new Matrix();
            matrix.RotateAt(rotationAngle, new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2));
            return matrix;
        }

        /// <summary>Where the anchor with that index lies on the diagram, turned with the node; the centre for no such anchor.</summary>
        internal PointF AnchorPosition(int index)
        {
            var anchors = Anchors;
            var point = index >= 0 && index < anchors.Length
                ? new PointF(bounds.X + bounds.Width * anchors[index].X / 100, bounds.Y + bounds.Height * anchors[index].Y / 100)
                : new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            var points = new[] { point };
            using (var matrix = Rotation()) matrix.TransformPoints(points);
            return points[0];
        }

        /// <summary>The index of the anchor nearest to point, or -1 for a node without anchors.</summary>
        internal int NearestAnchor(PointF point)
        {
            int nearest = -1;
            double best = double.MaxValue;
            for (int i = 0; i < Anchors.Length; i++)
            {
                var p = AnchorPosition(i);
                double distance = (p.X - point.X) * (p.X - point.X) + (p.Y - point.Y) * (p.Y - point.Y);
                if (distance < best) { best = distance; nearest = i; }
            }
            return nearest;
        }

        internal bool Contains(PointF point)
        {
            var points = new[] { point };
            using (var matrix = Rotation())
            {
                matrix.Invert();
                matrix.TransformPoints(points);
            }
            return bounds.Contains(points[0]);
        }
    }

    public class DiagramLink : DiagramItem
    {
        private MindFusion.Drawing.SolidBrush textBrush;

        internal DiagramLink(DiagramNode origin, int originAnchor, DiagramNode destination, int destinationAnchor)
        {
            Origin = origin;
            OriginAnchor = originAnchor;
            Destination = destination;
            DestinationAnchor = destinationAnchor;
        }

        public DiagramNode Origin { get; }
        public DiagramNode Destination { get; }
        public int OriginAnchor { get; }
        public int DestinationAnchor { get; }
        public MindFusion.Drawing.SolidBrush TextBrush { get => textBrush; set { textBrush = value; Changed(); } }
        public LinkTextStyle TextStyle { get; set; }
        public Shape HeadShape { get; set; }
        public Shape BaseShape { get; set; }
    }
}
