// Stand-in for MindFusion (drawing), written for this project: draws a diagram plainly in document
// units (millimetres) for the view, the print preview and the exporters.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using MindFusion.Drawing;

namespace MindFusion.Diagramming
{
    internal static class Renderer
    {
        /// <summary>Pixels per document unit (millimetre) at 96 dpi and 100 % zoom.</summary>
        internal const float PixelsPerUnit = 96f / 25.4f;
        const float HeadLength = 3f, HeadWidth = 1.5f;
        static readonly StringFormat LabelFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Far };

        internal static void Draw(Graphics g, Diagram d, bool background, bool showSelection)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            if (background)
                using (var b = new System.Drawing.SolidBrush(d.BackBrush?.MainColor ?? Color.White))
                    g.FillRectangle(b, d.Bounds);
            foreach (DiagramLink l in d.Links) DrawLink(g, l, showSelection && l.Selected);
            foreach (DiagramNode n in d.Nodes)
                if (n is ShapeNode s) DrawNode(g, s, showSelection && s.Selected);
        }

        static void DrawNode(Graphics g, ShapeNode n, bool selected)
        {
            RectangleF r = n.Bounds;
            if (!n.Transparent)
            {
                using (GraphicsPath path = n.Shape.OutlinePath(r))
                using (GraphicsPath deco = n.Shape.DecorationPath(r))
                using (var fill = new System.Drawing.SolidBrush(n.Brush?.MainColor ?? Color.White))
                using (System.Drawing.Pen pen = n.Pen?.Create() ?? new System.Drawing.Pen(Color.Black, 0f))
                {
                    g.FillPath(fill, path);
                    g.DrawPath(pen, path);
                    g.DrawPath(pen, deco);
                }
            }
            if (n.Image != null) g.DrawImage(n.Image, ImageRect(n.Image, r, n.ImageAlign));
            DrawText(g, n.Text, n.EnableStyledText, n.Font, n.TextBrush, r, n.TextFormat);
            if (selected)
                using (var pen = new System.Drawing.Pen(Color.RoyalBlue, 0f) { DashStyle = DashStyle.Dash })
                    g.DrawRectangle(pen, r.X - 1, r.Y - 1, r.Width + 2, r.Height + 2);
        }

        static RectangleF ImageRect(Image image, RectangleF r, ImageAlign align)
        {
            // Every alignment other than Stretch is drawn as Fit (scaled and centred) in this
            // stub. MindFusion places the image according to each ImageAlign value.
            if (align == ImageAlign.Stretch || image.Width == 0 || image.Height == 0) return r;
            float k = Math.Min(r.Width / image.Width, r.Height / image.Height);
            float w = image.Width * k, h = image.Height * k;
            return new RectangleF(r.X + (r.Width - w) / 2, r.Y + (r.Height - h) / 2, w, h);
        }

        static void DrawText(Graphics g, string text, bool styled, Font font, MindFusion.Drawing.Brush brush, RectangleF r, StringFormat format)
        {
            if (string.IsNullOrEmpty(text)) return;
            // Formatting tags are dropped and the text is drawn plain here. MindFusion renders the
            // styling they mark.
            if (styled) text = Regex.Replace(text, "<[^>]*>", "");
            using (var f = new Font(font.FontFamily, font.SizeInPoints * 25.4f / 72f, font.Style, GraphicsUnit.World))
            using (var b = new System.Drawing.SolidBrush(brush?.MainColor ?? Color.Black))
                g.DrawString(text, f, b, r, format);
        }

        static void DrawLink(Graphics g, DiagramLink l, bool selected)
        {
            if (l.Origin == null || l.Destination == null) return;
            l.GetEnds(out PointF s, out PointF e);
            if (selected)
                using (var hi = new System.Drawing.Pen(Color.LightSkyBlue, 1.2f))
                    g.DrawLine(hi, s, e);
            using (System.Drawing.Pen pen = l.Pen?.Create() ?? new System.Drawing.Pen(Color.Black, 0f))
            using (var solid = new System.Drawing.Pen(pen.Color, pen.Width))
            using (var fill = new System.Drawing.SolidBrush(l.Brush?.MainColor ?? Color.Black))
            {
                g.DrawLine(pen, s, e);
                DrawHead(g, l.HeadShape, e, s, solid, fill);
                DrawHead(g, l.BaseShape, s, e, solid, fill);
            }
            var mid = new RectangleF((s.X + e.X) / 2 - 20, (s.Y + e.Y) / 2 - 6, 40, 6);
            foreach (LinkLabel label in l.Labels) DrawText(g, label.Text, false, l.Font, l.TextBrush, mid, LabelFormat);
            if (selected)
                foreach (PointF p in new[] { s, e }) g.FillRectangle(Brushes.RoyalBlue, p.X - 0.8f, p.Y - 0.8f, 1.6f, 1.6f);
        }

        static void DrawHead(Graphics g, Shape head, PointF tip, PointF from, System.Drawing.Pen pen, System.Drawing.Brush fill)
        {
            if (head == null || head.Id == "None") return;
            float dx = tip.X - from.X, dy = tip.Y - from.Y, len = (float)Math.Sqrt(dx * dx + dy * dy);
            if (len == 0) return;
            float ux = dx / len, uy = dy / len;
            var b = new PointF(tip.X - ux * HeadLength, tip.Y - uy * HeadLength);
            var left = new PointF(b.X - uy * HeadWidth, b.Y + ux * HeadWidth);
            var right = new PointF(b.X + uy * HeadWidth, b.Y - ux * HeadWidth);
            // Only Arrow is drawn open. Any other head is drawn as a filled triangle, whatever its
            // outline.
            if (head.Id == "Arrow") g.DrawLines(pen, new[] { left, tip, right });
            else { g.FillPolygon(fill, new[] { left, tip, right }); g.DrawPolygon(pen, new[] { left, tip, right }); }
        }

        /// <summary>The diagram's bounds as a 96 dpi bitmap; transparent where no background is drawn.</summary>
        internal static Bitmap ToBitmap(Diagram d, bool background)
        {
            RectangleF r = d.Bounds;
            int w = Math.Max(1, (int)Math.Ceiling(r.Width * PixelsPerUnit));
            int h = Math.Max(1, (int)Math.Ceiling(r.Height * PixelsPerUnit));
            var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                g.ScaleTransform(PixelsPerUnit, PixelsPerUnit);
                g.TranslateTransform(-r.X, -r.Y);
                Draw(g, d, background, false);
            }
            return bmp;
        }
    }
}
