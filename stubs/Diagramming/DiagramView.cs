// Stands in for the diagramming library the program imports: the canvas control. It paints the
// diagram, takes parts dropped from the toolbox, and with Behavior.LinkShapes lets the mouse
// select, move and wire nodes.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace MindFusion.Diagramming.WinForms
{
    /// <summary>
    /// A left press fixes the gesture until release: on empty canvas it clears the selection, on
    /// the selected node it starts a move unless a NodeStartModifying handler cancels, and on any
    /// other node it starts a wire from the nearest anchor. Once the pointer strays more than 2
    /// pixels on either axis the press counts as a drag. A move sets Bounds to the press-time
    /// bounds plus the offset, and puts the previous bounds back when NodeModifying is cancelled. A
    /// wire released on another node links to that node's nearest anchor, and a wire press that
    /// never dragged just selects the node.
    /// </summary>
    public enum Behavior { LinkShapes }

    public class DiagramView : Control
    {
        private enum Gesture { None, Link, Move }

        private Gesture gesture;
        private ShapeNode pressed;
        private int pressedAnchor;
        private Point pressPoint;
        private Point mousePoint;
        private bool dragged;
        private RectangleF startBounds;

        public DiagramView()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            Diagram = new Diagram();
            Diagram.Repaint += (sender, e) => Invalidate();
        }

        public Diagram Diagram { get; }
        public Behavior Behavior { get; set; }
        public string LicenseKey { get; set; }
        public bool XmlClipboard { get; set; }

        private ShapeNode NodeAt(Point point) =>
            Diagram.NodeList.OfType<ShapeNode>().LastOrDefault(node => node.Contains(point));

        private static PointF End(DiagramNode node, int anchor) =>
            node is ShapeNode shapeNode ? shapeNode.AnchorPosition(anchor) : PointF.Empty;

        private static void AcceptToolboxItem(DragEventArgs e) =>
            e.Effect = e.Data.GetDataPresent(typeof(ShapeNode)) ? DragDropEffects.Copy : DragDropEffects.None;

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            AcceptToolboxItem(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            AcceptToolboxItem(e);
        }

        /// <summary>Adds a copy of the dropped toolbox node at the drop point and raises NodeCreated for it.</summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            if (!(e.Data.GetData(typeof(ShapeNode)) is ShapeNode item))
                return;
            Point at = PointToClient(new Point(e.X, e.Y));
            ShapeNode node = Diagram.Factory.CreateShapeNode(at.X, at.Y, item.Bounds.Width, item.Bounds.Height);
            node.Image = item.Image;
            node.Text = item.Text;
            node.Tag = item.Tag;
            node.Shape = item.Shape;
            node.AnchorPattern = item.AnchorPattern;
            Diagram.OnNodeCreated(node);
        }

        /// <summary>
        /// On empty canvas the selection is emptied. On the selected node a move starts; on another
        /// node a wire starts from the nearest anchor, or a click selects it.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            gesture = Gesture.None;
            if (e.Button != MouseButtons.Left)
                return;
            pressPoint = mousePoint = e.Location;
            dragged = false;
            pressed = NodeAt(e.Location);
            if (pressed == null)
                Diagram.Selection.Set(null);
            else if (Diagram.Selection.Items.List.Contains(pressed))
            {
                startBounds = pressed.Bounds;
                if (!Diagram.OnNodeModifying(pressed, true))
                    gesture = Gesture.Move;
            }
            else
            {
                pressedAnchor = pressed.NearestAnchor(e.Location);
                gesture = Gesture.Link;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (gesture == Gesture.None)
                return;
            mousePoint = e.Location;
            dragged |= Math.Abs(e.X - pressPoint.X) > 2 || Math.Abs(e.Y - pressPoint.Y) > 2;
            if (gesture == Gesture.Move)
            {
                RectangleF previous = pressed.Bounds;
                pressed.Bounds = new RectangleF(startBounds.X + e.X - pressPoint.X, startBounds.Y + e.Y - pressPoint.Y, startBounds.Width, startBounds.Height);
                if (Diagram.OnNodeModifying(pressed, false))
                    pressed.Bounds = previous;
            }
            else
                Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (gesture == Gesture.Link)
            {
                if (!dragged)
                    Diagram.Selection.Set(pressed);
                else if (NodeAt(e.Location) is ShapeNode target && target != pressed)
                    Diagram.Factory.CreateDiagramLink(pressed, pressedAnchor, target, target.NearestAnchor(e.Location));
            }
            gesture = Gesture.None;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (var node in Diagram.NodeList.OfType<ShapeNode>())
            {
                RectangleF b = node.Bounds;
                GraphicsState state = g.Save();
                using (Matrix rotation = node.Rotation())
                    g.MultiplyTransform(rotation);
                if (node.Image != null)
                    g.DrawImage(node.Image, b);
                g.DrawRectangle(Pens.Gray, b.X, b.Y, b.Width, b.Height);
                if (Diagram.Selection.Items.List.Contains(node))
                    using (var pen = new Pen(Color.RoyalBlue, 2) { DashStyle = DashStyle.Dash })
                        g.DrawRectangle(pen, b.X - 3, b.Y - 3, b.Width + 6, b.Height + 6);
                g.Restore(state);
                for (int i = 0; i < node.Anchors.Length; i++)
                {
                    PointF p = node.AnchorPosition(i);
                    g.DrawRectangle(Pens.DarkRed, p.X - 2, p.Y - 2, 4, 4);
                }
            }
            LinkStyle style = Diagram.DiagramLinkStyle;
            using (var pen = new Pen(style.Stroke?.Color ?? Color.Black, (float)style.StrokeThickness))
            using (var font = new Font(Font.FontFamily, style.FontSize, GraphicsUnit.Pixel))
            {
                foreach (var link in Diagram.LinkList)
                {
                    PointF a = End(link.Origin, link.OriginAnchor);
                    PointF b = End(link.Destination, link.DestinationAnchor);
                    g.DrawLine(pen, a, b);
                    if (!string.IsNullOrEmpty(link.Text))
                    {
                        SizeF size = g.MeasureString(link.Text, font);
                        using (var brush = new System.Drawing.SolidBrush(link.TextBrush?.Color ?? Color.Black))
                            g.DrawString(link.Text, font, brush, (a.X + b.X - size.Width) / 2, (a.Y + b.Y) / 2 - size.Height);
                    }
                }
                if (gesture == Gesture.Link && dragged)
                    g.DrawLine(pen, pressed.AnchorPosition(pressedAnchor), mousePoint);
            }
        }
    }
}
