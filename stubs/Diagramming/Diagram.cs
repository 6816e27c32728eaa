// Stands in for the diagramming library the program imports: the diagram model, with only the
// members the program calls. Items and the selection tell the diagram when they change, and the
// diagram tells its views to repaint.
using System;
using System.Collections.Generic;

namespace MindFusion.Diagramming
{
    /// <summary>
    /// Every item addition, item change, ClearAll and real selection change ends in Invalidate,
    /// which raises Repaint only while the SuspendLinkRouter count is zero. Each suspend needs its
    /// own ResumeLinkRouter, and only a resume with routeAll repaints. The factory and the view
    /// reach the model through the internal Add, OnNodeCreated and OnNodeModifying hooks;
    /// OnNodeModifying returns true when a handler set Cancel.
    /// </summary>
    public enum LinkTextStyle { MiddleAbove }

    public class LinkStyle
    {
        public MindFusion.Drawing.SolidBrush Stroke { get; set; } = new MindFusion.Drawing.SolidBrush(System.Drawing.Color.Black);
        public double StrokeThickness { get; set; } = 1;
        public MindFusion.Drawing.SolidBrush HeadStroke { get; set; }
        public float FontSize { get; set; } = 12;
    }

    public class NodeEventArgs : EventArgs
    {
        internal NodeEventArgs(DiagramNode node) { Node = node; }
        public DiagramNode Node { get; }
    }

    public class NodeValidationEventArgs : NodeEventArgs
    {
        internal NodeValidationEventArgs(DiagramNode node) : base(node) { }
        public bool Cancel { get; set; }
    }

    public class DiagramItemCollection
    {
        internal readonly List<DiagramItem> List = new List<DiagramItem>();
        public int Count => List.Count;
        public DiagramItem this[int index] => List[index];
    }

    public class Selection
    {
        private readonly Diagram diagram;
        internal Selection(Diagram diagram) { this.diagram = diagram; }
        public DiagramItemCollection Items { get; } = new DiagramItemCollection();

        /// <summary>Makes item the only selected item, or empties the selection for null.</summary>
        internal void Set(DiagramItem item)
        {
            bool unchanged = item == null ? Items.Count == 0 : Items.Count == 1 && Items[0] == item;
            if (unchanged)
                return;
            Items.List.Clear();
            if (item != null)
                Items.List.Add(item);
            diagram.OnSelectionChanged();
        }
    }

    /// <summary>Creates items in the diagram without raising any event.</summary>
    public class Factory
    {
        private readonly Diagram diagram;
        internal Factory(Diagram diagram) { this.diagram = diagram; }

        public ShapeNode CreateShapeNode(float x, float y, float width, float height)
        {
            var node = new ShapeNode { Bounds = new System.Drawing.RectangleF(x, y, width, height) };
            diagram.Add(node);
            return node;
        }

        public DiagramLink CreateDiagramLink(DiagramNode origin, int originAnchor, DiagramNode destination, int destinationAnchor)
        {
            var link = new DiagramLink(origin, originAnchor, destination, destinationAnchor);
            diagram.Add(link);
            return link;
        }
    }

    public class Diagram
    {
        internal readonly List<DiagramNode> NodeList = new List<DiagramNode>();
        internal readonly List<DiagramLink> LinkList = new List<DiagramLink>();
        private int routerHeld;

        public Diagram()
        {
            Factory = new Factory(this);
            Selection = new Selection(this);
        }

        public IEnumerable<DiagramNode> Nodes => NodeList;
        public IEnumerable<DiagramLink> Links => LinkList;
        public Factory Factory { get; }
        public Selection Selection { get; }
        public bool RouteLinks { get; set; }
        public Shape LinkHeadShape { get; set; }
        public LinkStyle DiagramLinkStyle { get; } = new LinkStyle();

        public event EventHandler<NodeValidationEventArgs> NodeStartModifying;
        public event EventHandler<NodeValidationEventArgs> NodeModifying;
        public event EventHandler<NodeEventArgs> NodeCreated;
        public event EventHandler SelectionChanged;
        /// <summary>Raised whenever the diagram needs repainting.</summary>
        internal event EventHandler Repaint;

        public void ClearAll()
        {
            foreach (var node in NodeList) node.Parent = null;
            foreach (var link in LinkList) link.Parent = null;
            NodeList.Clear();
            LinkList.Clear();
            Selection.Set(null);
            Invalidate();
        }

        /// <summary>Holds off repainting while many items are added; ResumeLinkRouter repaints once.</summary>
        public void SuspendLinkRouter() { routerHeld++; }

        public void ResumeLinkRouter(bool routeAll)
        {
            if (routerHeld > 0) routerHeld--;
            if (routeAll) Invalidate();
        }

        public void Invalidate()
        {
            if (routerHeld == 0)
                Repaint?.Invoke(this, EventArgs.Empty);
        }

        internal void Add(DiagramItem item)
        {
            item.Parent = this;
            if (item is DiagramLink link) LinkList.Add(link);
            else NodeList.Add((DiagramNode)item);
            Invalidate();
        }

        internal void OnSelectionChanged()
        {
            Invalidate();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void OnNodeCreated(DiagramNode node) => NodeCreated?.Invoke(this, new NodeEventArgs(node));

        /// <summary>Raises NodeStartModifying (start) or NodeModifying and tells whether a handler cancelled.</summary>
        internal bool OnNodeModifying(DiagramNode node, bool start)
        {
            var args = new NodeValidationEventArgs(node);
            (start ? NodeStartModifying : NodeModifying)?.Invoke(this, args);
            return args.Cancel;
        }
    }
}
