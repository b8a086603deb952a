// Stand-in for MindFusion (MindFusion.Drawing), written for this project: brushes, pens and image
// alignment as plain value holders that the diagram draws with System.Drawing.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MindFusion.Drawing
{
    public abstract class Brush
    {
        internal abstract Color MainColor { get; }
    }

    public class SolidBrush : Brush
    {
        public SolidBrush(Color color) { Color = color; }
        public Color Color { get; set; }
        internal override Color MainColor => Color;
    }

    public class Pen
    {
        public Pen(Color color) : this(color, 0f) { }
        public Pen(Color color, float width) { Color = color; Width = width; }
        public Color Color { get; set; }
        public float Width { get; set; }
        public DashStyle DashStyle { get; set; } = DashStyle.Solid;
        public float[] DashPattern { get; set; }

        internal System.Drawing.Pen Create()
        {
            var p = new System.Drawing.Pen(Color, Width);
            if (DashStyle == DashStyle.Custom && DashPattern != null && DashPattern.Length > 0) p.DashPattern = DashPattern;
            else if (DashStyle != DashStyle.Custom) p.DashStyle = DashStyle;
            return p;
        }
    }

    public enum ImageAlign { Fit, Stretch }
}
