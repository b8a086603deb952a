// Stand-in for MindFusion (diagram XML), written for this project: writes and reads a diagram (or
// a set of its nodes and the links among them, for the clipboard) as XML with root <Diagram>.
// Links and group attachments refer to nodes by their index in the <Nodes> list.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using MindFusion.Drawing;
using Brush = MindFusion.Drawing.Brush;
using Pen = MindFusion.Drawing.Pen;
using SolidBrush = MindFusion.Drawing.SolidBrush;

namespace MindFusion.Diagramming
{
    internal static class DiagramXml
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static void Save(XmlDocument doc, Diagram d, IList<DiagramNode> nodes)
        {
            doc.RemoveAll();
            XmlElement root = doc.CreateElement("Diagram");
            doc.AppendChild(root);
            SetRect(root, d.Bounds);
            var index = new Dictionary<DiagramNode, int>();
            XmlElement xnodes = Add(root, "Nodes");
            foreach (DiagramNode n in nodes)
            {
                index[n] = index.Count;
                XmlElement x = Add(xnodes, "Node");
                if (n.Id != null) x.SetAttribute("Id", n.Id.ToString());
                SetRect(x, n.Bounds);
                WriteItem(x, n);
                Set(x, "Locked", n.Locked); Set(x, "IgnoreLayout", n.IgnoreLayout);
                Set(x, "AllowIncomingLinks", n.AllowIncomingLinks); Set(x, "AllowOutgoingLinks", n.AllowOutgoingLinks);
                if (n is ShapeNode s)
                {
                    x.SetAttribute("Shape", s.Shape.Id ?? "");
                    Set(x, "Transparent", s.Transparent); Set(x, "EnableStyledText", s.EnableStyledText);
                    Set(x, "PolygonalTextLayout", s.PolygonalTextLayout);
                    x.SetAttribute("TextAlignment", s.TextFormat.Alignment.ToString());
                    x.SetAttribute("TextLineAlignment", s.TextFormat.LineAlignment.ToString());
                    x.SetAttribute("ImageAlign", s.ImageAlign.ToString());
                    if (s.Image != null)
                    {
                        XmlElement xi = Add(x, "Image");
                        if (s.Image.Tag is Shape hidden) xi.SetAttribute("Shape", hidden.Id ?? "");
                        using (var ms = new MemoryStream())
                        using (var copy = new Bitmap(s.Image))
                        {
                            copy.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            xi.InnerText = Convert.ToBase64String(ms.ToArray());
                        }
                    }
                }
            }
            XmlElement xlinks = Add(root, "Links");
            foreach (DiagramLink l in d.Links.Where(l => l.Origin != null && l.Destination != null && index.ContainsKey(l.Origin) && index.ContainsKey(l.Destination)))
            {
                XmlElement x = Add(xlinks, "Link");
                x.SetAttribute("Origin", index[l.Origin].ToString(Inv));
                x.SetAttribute("Destination", index[l.Destination].ToString(Inv));
                if (l.Id != null) x.SetAttribute("Id", l.Id.ToString());
                x.SetAttribute("HeadShape", l.HeadShape?.Id ?? "None");
                x.SetAttribute("BaseShape", l.BaseShape?.Id ?? "None");
                x.SetAttribute("SegmentCount", l.SegmentCount.ToString(Inv));
                Set(x, "Dynamic", l.Dynamic);
                WriteItem(x, l);
                foreach (LinkLabel label in l.Labels) Add(x, "Label").SetAttribute("Text", label.Text ?? "");
            }
            XmlElement xgroups = Add(root, "Groups");
            foreach (DiagramNode n in nodes.Where(n => n.SubordinateGroup != null && n.SubordinateGroup.AttachedNodes.Any(index.ContainsKey)))
            {
                XmlElement x = Add(xgroups, "Group");
                x.SetAttribute("Main", index[n].ToString(Inv));
                Set(x, "AutoDeleteItems", n.SubordinateGroup.AutoDeleteItems);
                foreach (DiagramNode a in n.SubordinateGroup.AttachedNodes.Where(index.ContainsKey))
                {
                    XmlElement xa = Add(x, "Attached");
                    xa.SetAttribute("Node", index[a].ToString(Inv));
                    xa.SetAttribute("Side", a.AttachSide.ToString(Inv));
                    xa.SetAttribute("OffsetX", a.AttachOffset.X.ToString("R", Inv));
                    xa.SetAttribute("OffsetY", a.AttachOffset.Y.ToString("R", Inv));
                }
            }
        }

        /// <summary>Adds the nodes and links of the XML to the diagram, moved by (dx, dy); returns them.</summary>
        internal static List<DiagramItem> Load(XmlElement root, Diagram d, float dx, float dy, bool setBounds)
        {
            var created = new List<DiagramItem>();
            if (root == null) return created;
            if (setBounds && root.HasAttribute("Width")) d.Bounds = GetRect(root);
            var nodes = new List<DiagramNode>();
            foreach (XmlElement x in Children(root, "Nodes", "Node"))
            {
                // Every node read back becomes a ShapeNode, whatever class it had when saved;
                // MindFusion's XML loading restores each node's own class.
                var n = new ShapeNode();
                if (x.HasAttribute("Id")) n.Id = x.GetAttribute("Id");
                RectangleF r = GetRect(x);
                r.Offset(dx, dy);
                n.Bounds = r;
                ReadItem(x, n);
                n.Locked = Bool(x, "Locked", false); n.IgnoreLayout = Bool(x, "IgnoreLayout", false);
                n.AllowIncomingLinks = Bool(x, "AllowIncomingLinks", true); n.AllowOutgoingLinks = Bool(x, "AllowOutgoingLinks", true);
                n.Shape = Shape.FromId(x.GetAttribute("Shape"));
                n.Transparent = Bool(x, "Transparent", false); n.EnableStyledText = Bool(x, "EnableStyledText", false);
                n.PolygonalTextLayout = Bool(x, "PolygonalTextLayout", false);
                n.TextFormat.Alignment = Enum<StringAlignment>(x, "TextAlignment", StringAlignment.Center);
                n.TextFormat.LineAlignment = Enum<StringAlignment>(x, "TextLineAlignment", StringAlignment.Center);
                n.ImageAlign = Enum<ImageAlign>(x, "ImageAlign", ImageAlign.Fit);
                if (x["Image"] is XmlElement xi)
                {
                    using (var ms = new MemoryStream(Convert.FromBase64String(xi.InnerText)))
                        n.Image = new Bitmap(Image.FromStream(ms));
                    if (xi.HasAttribute("Shape")) n.Image.Tag = Shape.FromId(xi.GetAttribute("Shape"));
                }
                d.AddItem(n);
                nodes.Add(n);
                created.Add(n);
            }
            foreach (XmlElement x in Children(root, "Links", "Link"))
            {
                var l = new DiagramLink(d, nodes[Int(x, "Origin")], nodes[Int(x, "Destination")], false);
                if (x.HasAttribute("Id")) l.Id = x.GetAttribute("Id");
                l.HeadShape = ArrowHead(x.GetAttribute("HeadShape"));
                l.BaseShape = ArrowHead(x.GetAttribute("BaseShape"));
                l.SegmentCount = Int(x, "SegmentCount");
                l.Dynamic = Bool(x, "Dynamic", true);
                ReadItem(x, l);
                foreach (XmlElement xl in x.GetElementsByTagName("Label")) l.AddLabel(xl.GetAttribute("Text"));
                d.AddItem(l);
                created.Add(l);
            }
            foreach (XmlElement x in Children(root, "Groups", "Group"))
            {
                Group g = d.Factory.CreateGroup(nodes[Int(x, "Main")]);
                g.AutoDeleteItems = Bool(x, "AutoDeleteItems", false);
                foreach (XmlElement xa in x.GetElementsByTagName("Attached"))
                {
                    DiagramNode a = nodes[Int(xa, "Node")];
                    a.MasterGroup = g;
                    a.AttachSide = Int(xa, "Side");
                    a.AttachOffset = new PointF(Float(xa, "OffsetX"), Float(xa, "OffsetY"));
                    g.AttachedNodes.Add(a);
                }
            }
            return created;
        }

        static Shape ArrowHead(string id) =>
            id == "Arrow" ? ArrowHeads.Arrow : id == "Triangle" ? ArrowHeads.Triangle : id == "None" || id == "" ? ArrowHeads.None : Shape.FromId(id);

        static void WriteItem(XmlElement x, DiagramItem i)
        {
            if (i.Text != null) x.SetAttribute("Text", i.Text);
            if (i.Font != DiagramItem.DefaultFont)
            {
                XmlElement f = Add(x, "Font");
                f.SetAttribute("Name", i.Font.OriginalFontName ?? i.Font.Name);
                f.SetAttribute("Size", i.Font.SizeInPoints.ToString("R", Inv));
                f.SetAttribute("Style", i.Font.Style.ToString());
            }
            WriteBrush(x, "Brush", i.Brush);
            WriteBrush(x, "TextBrush", i.TextBrush);
            if (i.Pen != null)
            {
                XmlElement p = Add(x, "Pen");
                p.SetAttribute("Color", Hex(i.Pen.Color));
                p.SetAttribute("Width", i.Pen.Width.ToString("R", Inv));
                p.SetAttribute("DashStyle", i.Pen.DashStyle.ToString());
                if (i.Pen.DashPattern != null) p.SetAttribute("DashPattern", string.Join(" ", i.Pen.DashPattern.Select(v => v.ToString("R", Inv))));
            }
        }

        static void ReadItem(XmlElement x, DiagramItem i)
        {
            if (x.HasAttribute("Text")) i.Text = x.GetAttribute("Text");
            if (x["Font"] is XmlElement f)
                i.Font = new Font(f.GetAttribute("Name"), Float(f, "Size"), Enum<FontStyle>(f, "Style", FontStyle.Regular));
            i.Brush = ReadBrush(x, "Brush");
            i.TextBrush = ReadBrush(x, "TextBrush");
            if (x["Pen"] is XmlElement p)
            {
                i.Pen = new Pen(ReadColor(p), Float(p, "Width")) { DashStyle = Enum<DashStyle>(p, "DashStyle", DashStyle.Solid) };
                if (p.HasAttribute("DashPattern"))
                    i.Pen.DashPattern = p.GetAttribute("DashPattern").Split(' ').Select(v => float.Parse(v, Inv)).ToArray();
            }
        }

        static void WriteBrush(XmlElement x, string name, Brush b)
        {
            if (b != null) Add(x, name).SetAttribute("Color", Hex(b.MainColor));
        }

        static Brush ReadBrush(XmlElement x, string name) => x[name] is XmlElement b ? new SolidBrush(ReadColor(b)) : null;

        static string Hex(Color c) => c.ToArgb().ToString("X8", Inv);
        static Color ReadColor(XmlElement x) => Color.FromArgb(int.Parse(x.GetAttribute("Color"), NumberStyles.HexNumber, Inv));

        static XmlElement Add(XmlElement parent, string name)
        {
            XmlElement e = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(e);
            return e;
        }

        static IEnumerable<XmlElement> Children(XmlElement root, string list, string item) =>
            root[list] is XmlElement l ? l.ChildNodes.OfType<XmlElement>().Where(e => e.Name == item) : Enumerable.Empty<XmlElement>();

        static void Set(XmlElement x, string name, bool value) => x.SetAttribute(name, value ? "true" : "false");
        static bool Bool(XmlElement x, string name, bool def) => x.HasAttribute(name) ? x.GetAttribute(name) == "true" : def;
        static int Int(XmlElement x, string name) => int.Parse(x.GetAttribute(name), Inv);
        static float Float(XmlElement x, string name) => x.HasAttribute(name) ? float.Parse(x.GetAttribute(name), Inv) : 0f;
        static T Enum<T>(XmlElement x, string name, T def) where T : struct =>
            System.Enum.TryParse(x.GetAttribute(name), out T v) ? v : def;

        static void SetRect(XmlElement x, RectangleF r)
        {
            x.SetAttribute("X", r.X.ToString("R", Inv)); x.SetAttribute("Y", r.Y.ToString("R", Inv));
            x.SetAttribute("Width", r.Width.ToString("R", Inv)); x.SetAttribute("Height", r.Height.ToString("R", Inv));
        }

        static RectangleF GetRect(XmlElement x) => new RectangleF(Float(x, "X"), Float(x, "Y"), Float(x, "Width"), Float(x, "Height"));
    }
}
