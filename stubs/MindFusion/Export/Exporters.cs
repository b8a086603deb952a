// Stand-in for MindFusion (MindFusion.Diagramming.Export), written for this project. The PDF holds
// the diagram as one image; the metafile exporter writes a PNG (libgdiplus cannot record
// metafiles); the Visio exporter writes SVG (nodes, links, text).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace MindFusion.Diagramming.Export
{
    public enum AutoScale { None, FitToPage }

    public class RenderOptions
    {
        public bool EnableBackground { get; set; } = true;
        public bool EnableBackgroundImage { get; set; } = true;
        public bool EnableShadows { get; set; } = true;
        public bool EnableEffects { get; set; } = true;
    }

    public class WmfExporter
    {
        public RenderOptions RenderOptions { get; } = new RenderOptions();

        /// <summary>
        /// Only EnableBackground is read here; the shadow, effect and background image options have
        /// no effect, whereas MindFusion's exporters honour them.
        /// </summary>
        public void Export(Diagram diagram, string path)
        {
            using (Bitmap bmp = Renderer.ToBitmap(diagram, RenderOptions.EnableBackground))
                bmp.Save(path, ImageFormat.Png);
        }
    }

    public class PdfExporter
    {
        public AutoScale AutoScale { get; set; }

        /// <summary>
        /// Text and shapes arrive in the PDF only as JPEG pixels, so they cannot be selected or
        /// scaled cleanly; MindFusion's PdfExporter draws the items as vector graphics.
        /// </summary>
        public void Export(Diagram diagram, string path)
        {
            byte[] jpeg;
            int w, h;
            using (Bitmap bmp = Renderer.ToBitmap(diagram, true))
            using (var ms = new MemoryStream())
            {
                w = bmp.Width; h = bmp.Height;
                bmp.Save(ms, ImageFormat.Jpeg);
                jpeg = ms.ToArray();
            }
            // Points: the image at 96 dpi, or fitted inside an A4 page with 36 pt margins.
            float iw = w * 0.75f, ih = h * 0.75f, pw = iw, ph = ih, x = 0, y = 0;
            if (AutoScale == AutoScale.FitToPage)
            {
                pw = 595f; ph = 842f;
                float k = Math.Min((pw - 72) / iw, (ph - 72) / ih);
                iw *= k; ih *= k; x = (pw - iw) / 2; y = ph - 36 - ih;
            }
            string F(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);
            string content = $"q {F(iw)} 0 0 {F(ih)} {F(x)} {F(y)} cm /Im0 Do Q";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                $"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {F(pw)} {F(ph)}] /Resources << /XObject << /Im0 4 0 R >> >> /Contents 5 0 R >>",
                null,
                $"<< /Length {content.Length} >>\nstream\n{content}\nendstream"
            };
            Encoding latin = Encoding.GetEncoding("ISO-8859-1");
            using (var fs = new FileStream(path, FileMode.Create))
            {
                var offsets = new long[objects.Length];
                void Write(string s) { byte[] b = latin.GetBytes(s); fs.Write(b, 0, b.Length); }
                Write("%PDF-1.4\n");
                for (int i = 0; i < objects.Length; i++)
                {
                    offsets[i] = fs.Position;
                    Write($"{i + 1} 0 obj\n");
                    if (objects[i] != null) Write(objects[i]);
                    else
                    {
                        Write($"<< /Type /XObject /Subtype /Image /Width {w} /Height {h} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length {jpeg.Length} >>\nstream\n");
                        fs.Write(jpeg, 0, jpeg.Length);
                        Write("\nendstream");
                    }
                    Write("\nendobj\n");
                }
                long xref = fs.Position;
                Write($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
                foreach (long o in offsets) Write($"{o:D10} 00000 n \n");
                Write($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            }
        }
    }

    public class VisioExporter
    {
        /// <summary>
        /// Nothing here reads TemplatePath; MindFusion's VisioExporter builds its output from the
        /// Visio template this path names.
        /// </summary>
        public string TemplatePath { get; set; }

        public void Export(Diagram diagram, string path)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            string N(float v) => v.ToString("0.###", inv);
            string Rgb(Color c) => $"#{c.R:X2}{c.G:X2}{c.B:X2}";
            RectangleF b = diagram.Bounds;
            var settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter w = XmlWriter.Create(path, settings))
            {
                const string ns = "http://www.w3.org/2000/svg";
                w.WriteStartElement("svg", ns);
                w.WriteAttributeString("width", N(b.Width) + "mm");
                w.WriteAttributeString("height", N(b.Height) + "mm");
                w.WriteAttributeString("viewBox", $"{N(b.X)} {N(b.Y)} {N(b.Width)} {N(b.Height)}");
                foreach (DiagramLink l in diagram.Links.Where(l => l.Origin != null && l.Destination != null))
                {
                    l.GetEnds(out PointF s, out PointF e);
                    w.WriteStartElement("line", ns);
                    w.WriteAttributeString("x1", N(s.X)); w.WriteAttributeString("y1", N(s.Y));
                    w.WriteAttributeString("x2", N(e.X)); w.WriteAttributeString("y2", N(e.Y));
                    w.WriteAttributeString("stroke", Rgb(l.Pen?.Color ?? Color.Black));
                    w.WriteAttributeString("stroke-width", "0.3");
                    w.WriteEndElement();
                    string label = string.Join(" ", l.Labels.Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t)));
                    if (label != "") Text(w, ns, label, (s.X + e.X) / 2, (s.Y + e.Y) / 2, l.Font, N);
                }
                foreach (ShapeNode n in diagram.Nodes.OfType<ShapeNode>())
                {
                    RectangleF r = n.Bounds;
                    if (!n.Transparent)
                        using (GraphicsPath p = n.Shape.OutlinePath(r))
                        {
                            p.Flatten();
                            w.WriteStartElement("polygon", ns);
                            w.WriteAttributeString("points", string.Join(" ", p.PathPoints.Select(q => N(q.X) + "," + N(q.Y))));
                            w.WriteAttributeString("fill", Rgb((n.Brush as MindFusion.Drawing.SolidBrush)?.Color ?? Color.White));
                            w.WriteAttributeString("stroke", Rgb(n.Pen?.Color ?? Color.Black));
                            w.WriteAttributeString("stroke-width", "0.3");
                            w.WriteEndElement();
                        }
                    if (!string.IsNullOrEmpty(n.Text)) Text(w, ns, n.Text, r.X + r.Width / 2, r.Y + r.Height / 2, n.Font, N);
                }
                w.WriteEndElement();
            }
        }

        static void Text(XmlWriter w, string ns, string text, float x, float y, Font font, Func<float, string> n)
        {
            w.WriteStartElement("text", ns);
            w.WriteAttributeString("x", n(x)); w.WriteAttributeString("y", n(y));
            w.WriteAttributeString("font-family", font.FontFamily.Name);
            w.WriteAttributeString("font-size", n(font.SizeInPoints * 25.4f / 72f));
            w.WriteAttributeString("text-anchor", "middle");
            w.WriteAttributeString("dominant-baseline", "middle");
            w.WriteString(text);
            w.WriteEndElement();
        }
    }
}
