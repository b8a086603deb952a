// Stand-in for MindFusion (shape templates), written for this project: shapes are outlines made
// of line and arc templates in a 0-100 box, registered by id.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MindFusion.Diagramming
{
    public abstract class ElementTemplate
    {
        internal abstract void AddTo(GraphicsPath path, RectangleF r);

        internal static PointF Map(RectangleF r, float x, float y) =>
            new PointF(r.X + r.Width * x / 100f, r.Y + r.Height * y / 100f);
    }

    public class LineTemplate : ElementTemplate
    {
        readonly float x1, y1, x2, y2;
        public LineTemplate(float x1, float y1, float x2, float y2) { this.x1 = x1; this.y1 = y1; this.x2 = x2; this.y2 = y2; }
        internal override void AddTo(GraphicsPath path, RectangleF r) => path.AddLine(Map(r, x1, y1), Map(r, x2, y2));
    }

    public class ArcTemplate : ElementTemplate
    {
        readonly float x, y, w, h, start, sweep;
        public ArcTemplate(float x, float y, float w, float h, float start, float sweep)
        { this.x = x; this.y = y; this.w = w; this.h = h; this.start = start; this.sweep = sweep; }
        internal override void AddTo(GraphicsPath path, RectangleF r)
        {
            PointF p = Map(r, x, y);
            float aw = r.Width * w / 100f, ah = r.Height * h / 100f;
            if (aw > 0 && ah > 0) path.AddArc(p.X, p.Y, aw, ah, start, sweep);
        }
    }

    public class Shape
    {
        static readonly Dictionary<string, Shape> registry = new Dictionary<string, Shape>();
        static readonly ElementTemplate[] box =
        {
            new LineTemplate(0, 0, 100, 0), new LineTemplate(100, 0, 100, 100),
            new LineTemplate(100, 100, 0, 100), new LineTemplate(0, 100, 0, 0)
        };

        internal readonly ElementTemplate[] Outline, Decorations, TextArea;
        internal readonly FillMode FillMode;

        public Shape(ElementTemplate[] elements, FillMode fillMode, string id) : this(elements, null, null, fillMode, id) { }

        public Shape(ElementTemplate[] outline, ElementTemplate[] decorations, ElementTemplate[] textArea, FillMode fillMode, string id)
        {
            Outline = outline ?? box;
            Decorations = decorations ?? new ElementTemplate[0];
            // Kept but never used here: text fills the whole node bounds. MindFusion lays text out
            // inside this area.
            TextArea = textArea;
            FillMode = fillMode;
            Id = id;
            if (id != null) registry[id] = this;
        }

        public string Id { get; }
        public string DisplayName { get; set; }

        /// <summary>The shape registered under the id; any other id gets a plain rectangle that keeps it.</summary>
        public static Shape FromId(string id)
        {
            if (id == null) return Shapes.Rectangle;
            lock (registry)
            {
                if (registry.TryGetValue(id, out Shape s)) return s;
                if (id == Shapes.Rectangle.Id) return Shapes.Rectangle;
                return new Shape(box, FillMode.Winding, id);
            }
        }

        /// <summary>Rectangle used for nodes that show an image.</summary>
        public static Shape Image { get; } = new Shape(box, FillMode.Winding, "Image");

        internal GraphicsPath OutlinePath(RectangleF r)
        {
            var path = new GraphicsPath(FillMode);
            foreach (ElementTemplate t in Outline) t.AddTo(path, r);
            path.CloseFigure();
            return path;
        }

        internal GraphicsPath DecorationPath(RectangleF r)
        {
            var path = new GraphicsPath(FillMode);
            foreach (ElementTemplate t in Decorations) { path.StartFigure(); t.AddTo(path, r); }
            return path;
        }
    }

    public static class Shapes
    {
        public static Shape Rectangle { get; } = new Shape(null, FillMode.Winding, "Rectangle");
    }

    /// <summary>Link ends; drawn by id (None: nothing, Arrow: open head, Triangle: filled head).</summary>
    public static class ArrowHeads
    {
        public static Shape None { get; } = new Shape(null, FillMode.Winding, "None");
        public static Shape Arrow { get; } = new Shape(null, FillMode.Winding, "Arrow");
        public static Shape Triangle { get; } = new Shape(null, FillMode.Winding, "Triangle");
    }
}
