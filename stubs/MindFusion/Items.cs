// Stand-in for MindFusion (diagram items), written for this project: nodes with shape, text, tag,
// id and bounds; links between nodes; groups that keep label nodes attached to a main node.
using System.Collections.Generic;
using System.Drawing;
using MindFusion.Drawing;
using Brush = MindFusion.Drawing.Brush;
using Pen = MindFusion.Drawing.Pen;

namespace MindFusion.Diagramming
{
    public abstract class DiagramItem
    {
        internal static readonly Font DefaultFont = new Font("Arial", 8f);
        string text;
        Font font;
        Brush brush, textBrush;
        Pen pen;
        bool selected;

        internal Diagram Diagram;

        public object Id { get; set; }
        public object Tag { get; set; }
        public bool Locked { get; set; }
        public bool IgnoreLayout { get; set; }
        public string Text { get => text; set { text = value; Changed(); } }
        public Font Font { get => font ?? DefaultFont; set { font = value; Changed(); } }
        public Brush Brush { get => brush; set { brush = value; Changed(); } }
        public Brush TextBrush { get => textBrush; set { textBrush = value; Changed(); } }
        public Pen Pen { get => pen; set { pen = value; Changed(); } }
        /// <summary>
        /// Shadow settings are stored but never drawn in this stub, while MindFusion draws item
        /// shadows with them.
        /// </summary>
        public Brush ShadowBrush { get; set; }
        public float ShadowOffsetX { get; set; }
        public float ShadowOffsetY { get; set; }

        /// <summary>Selecting through the API raises the same events as a click.</summary>
        public bool Selected
        {
            get => selected;
            set
            {
                if (value == selected) return;
                if (Diagram == null) { selected = value; return; }
                if (value) Diagram.Selection.Select(this); else Diagram.Selection.Deselect(this);
            }
        }

        internal void SetSelected(bool value) { selected = value; Changed(); }
        internal void Changed() => Diagram?.Repaint();
        internal abstract RectangleF ItemBounds { get; }
    }

    public abstract class DiagramNode : DiagramItem
    {
        RectangleF bounds;

        internal Group MasterGroup;
        internal int AttachSide;
        internal PointF AttachOffset;

        public RectangleF Bounds
        {
            get => bounds;
            set
            {
                bounds = value;
                if (SubordinateGroup != null) SubordinateGroup.Follow();
                Changed();
            }
        }

        public RectangleF GetBounds() => bounds;
        public void Move(float x, float y) => Bounds = new RectangleF(x, y, bounds.Width, bounds.Height);
        public void Resize(float width, float height) => Bounds = new RectangleF(bounds.X, bounds.Y, width, height);

        public bool AllowIncomingLinks { get; set; } = true;
        public bool AllowOutgoingLinks { get; set; } = true;
        public DiagramLinkCollection IncomingLinks { get; } = new DiagramLinkCollection();
        public DiagramLinkCollection OutgoingLinks { get; } = new DiagramLinkCollection();
        public Group SubordinateGroup { get; internal set; }

        internal override RectangleF ItemBounds => bounds;
    }

    public class ShapeNode : DiagramNode
    {
        Shape shape = Shapes.Rectangle;
        Image image;
        bool transparent;

        public Shape Shape { get => shape; set { shape = value ?? Shapes.Rectangle; Changed(); } }
        public Image Image { get => image; set { image = value; Changed(); } }
        public ImageAlign ImageAlign { get; set; } = ImageAlign.Fit;
        public bool Transparent { get => transparent; set { transparent = value; Changed(); } }
        public bool EnableStyledText { get; set; }
        /// <summary>
        /// Stored but ignored here: text is always laid out in the node's bounding rectangle.
        /// MindFusion fits it to the shape's polygon.
        /// </summary>
        public bool PolygonalTextLayout { get; set; }
        public StringFormat TextFormat { get; } = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
    }

    public class DiagramLink : DiagramItem
    {
        Shape headShape = ArrowHeads.Arrow, baseShape = ArrowHeads.None;

        /// <summary>Connects the link to both nodes at once; Diagram.Links.Add puts it in the diagram.</summary>
        public DiagramLink(Diagram diagram, DiagramNode origin, DiagramNode destination) : this(diagram, origin, destination, true) { }

        internal DiagramLink(Diagram diagram, DiagramNode origin, DiagramNode destination, bool connect)
        {
            Diagram = diagram;
            Origin = origin;
            Destination = destination;
            Dynamic = diagram == null || diagram.DynamicLinks;
            if (connect) Connect();
        }

        public DiagramNode Origin { get; internal set; }
        public DiagramNode Destination { get; internal set; }
        public Shape HeadShape { get => headShape; set { headShape = value; Changed(); } }
        public Shape BaseShape { get => baseShape; set { baseShape = value; Changed(); } }
        /// <summary>
        /// The renderer always draws a link as one straight line whatever this holds, unlike
        /// MindFusion, which draws multi-segment links.
        /// </summary>
        public int SegmentCount { get; set; } = 1;
        public bool Dynamic { get; set; }
        internal readonly List<LinkLabel> Labels = new List<LinkLabel>();

        public LinkLabel AddLabel(string text)
        {
            var label = new LinkLabel(this) { Text = text };
            Labels.Add(label);
            Changed();
            return label;
        }

        internal void Connect()
        {
            Origin?.OutgoingLinks.Add(this);
            Destination?.IncomingLinks.Add(this);
        }

        internal void Disconnect()
        {
            Origin?.OutgoingLinks.Remove(this);
            Destination?.IncomingLinks.Remove(this);
        }

        /// <summary>End points on the node outlines' bounding boxes, along the line between centres.</summary>
        internal void GetEnds(out PointF start, out PointF end)
        {
            RectangleF a = Origin.Bounds, b = Destination.Bounds;
            var ca = new PointF(a.X + a.Width / 2, a.Y + a.Height / 2);
            var cb = new PointF(b.X + b.Width / 2, b.Y + b.Height / 2);
            start = Clip(a, ca, cb);
            end = Clip(b, cb, ca);
        }

        static PointF Clip(RectangleF r, PointF c, PointF toward)
        {
            float dx = toward.X - c.X, dy = toward.Y - c.Y;
            if (dx == 0 && dy == 0) return c;
            float t = float.MaxValue;
            if (dx != 0) t = System.Math.Min(t, r.Width / 2 / System.Math.Abs(dx));
            if (dy != 0) t = System.Math.Min(t, r.Height / 2 / System.Math.Abs(dy));
            t = System.Math.Min(t, 1f);
            return new PointF(c.X + dx * t, c.Y + dy * t);
        }

        internal override RectangleF ItemBounds
        {
            get
            {
                GetEnds(out PointF s, out PointF e);
                return RectangleF.FromLTRB(System.Math.Min(s.X, e.X), System.Math.Min(s.Y, e.Y), System.Math.Max(s.X, e.X), System.Math.Max(s.Y, e.Y));
            }
        }
    }

    public class LinkLabel
    {
        string text;
        internal LinkLabel(DiagramLink link) { Link = link; }
        internal readonly DiagramLink Link;
        public string Text { get => text; set { text = value; Link.Changed(); } }
    }

    /// <summary>Keeps attached nodes at a fixed offset from a side middle of the main node.</summary>
    public class Group
    {
        internal Group(DiagramNode main) { MainItem = main; }

        internal readonly DiagramNode MainItem;
        public DiagramNodeCollection AttachedNodes { get; } = new DiagramNodeCollection();
        public bool AutoDeleteItems { get; set; }

        /// <summary>side: 0 top, 1 right, 2 bottom, 3 left. The node keeps its present place.</summary>
        public bool AttachToSideMiddle(DiagramNode node, int side)
        {
            if (node == null || node == MainItem || side < 0 || side > 3) return false;
            node.MasterGroup?.AttachedNodes.Remove(node);
            PointF m = SideMiddle(MainItem.Bounds, side);
            node.MasterGroup = this;
            node.AttachSide = side;
            node.AttachOffset = new PointF(node.Bounds.X - m.X, node.Bounds.Y - m.Y);
            AttachedNodes.Add(node);
            return true;
        }

        internal void Follow()
        {
            foreach (DiagramNode n in AttachedNodes)
            {
                PointF m = SideMiddle(MainItem.Bounds, n.AttachSide);
                n.Move(m.X + n.AttachOffset.X, m.Y + n.AttachOffset.Y);
            }
        }

        static PointF SideMiddle(RectangleF r, int side)
        {
            switch (side)
            {
                case 0: return new PointF(r.X + r.Width / 2, r.Y);
                case 1: return new PointF(r.Right, r.Y + r.Height / 2);
                case 2: return new PointF(r.X + r.Width / 2, r.Bottom);
                default: return new PointF(r.X, r.Y + r.Height / 2);
            }
        }
    }
}
