// Stand-in for MindFusion (MindFusion.Diagramming.WinForms.DiagramView), written for this project:
// a control that draws a diagram plainly and edits it with the mouse: click to select, drag a
// selected node to move it, drag from an unselected node to another to draw a link (Behavior
// LinkShapes), drag a selected link's end to another node, Delete to delete the selection, drop
// a ShapeToolBar shape to create a node.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace MindFusion.Diagramming.WinForms
{
    public class DiagramView : Control
    {
        enum Drag { None, Pending, Move, Link, Modify }

        static string clipboard;
        readonly HScrollBar hbar = new HScrollBar { Dock = DockStyle.Bottom };
        readonly VScrollBar vbar = new VScrollBar { Dock = DockStyle.Right };
        Diagram diagram;
        float zoom = 100f, scrollX, scrollY;
        bool syncing;

        Drag drag;
        Point downPoint;
        PointF downDoc, curDoc;
        DiagramNode downNode;
        DiagramLink downLink, modLink;
        bool modOrigin;
        MouseButtons downButton;
        readonly Dictionary<DiagramNode, PointF> moveStart = new Dictionary<DiagramNode, PointF>();

        public DiagramView()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            Controls.Add(hbar);
            Controls.Add(vbar);
            hbar.ValueChanged += (s, e) => { if (!syncing && diagram != null) { scrollX = diagram.Bounds.X + hbar.Value / UnitScale; Invalidate(); } };
            vbar.ValueChanged += (s, e) => { if (!syncing && diagram != null) { scrollY = diagram.Bounds.Y + vbar.Value / UnitScale; Invalidate(); } };
        }

        public Diagram Diagram
        {
            get => diagram;
            set
            {
                if (diagram != null) diagram.Invalidated -= OnDiagramChanged;
                diagram = value;
                if (diagram != null) { diagram.Invalidated += OnDiagramChanged; scrollX = diagram.Bounds.X; scrollY = diagram.Bounds.Y; }
                OnDiagramChanged(this, EventArgs.Empty);
            }
        }

        public Behavior Behavior { get; set; } = Behavior.LinkShapes;
        public string LicenseKey { get; set; }
        public int MagnifierWidth { get; set; } = 150;
        public int MagnifierHeight { get; set; } = 150;
        public ModifierKeyActions ModifierKeyActions { get; } = new ModifierKeyActions();
        public MouseButtonActions RightButtonActions { get; set; }

        float UnitScale => zoom / 100f * Renderer.PixelsPerUnit;
        Size Viewport => new Size(Math.Max(1, ClientSize.Width - vbar.Width), Math.Max(1, ClientSize.Height - hbar.Height));

        // ---- model, coordinates, zoom and scroll ----

        public void SaveToXml(XmlDocument document) => DiagramXml.Save(document, diagram, diagram.Nodes.ToList());

        public void LoadFromXml(XmlDocument document)
        {
            diagram.ClearAll();
            DiagramXml.Load(document.DocumentElement, diagram, 0, 0, true);
            ScrollTo(diagram.Bounds.X, diagram.Bounds.Y);
        }

        public PointF ClientToDoc(Point point) => new PointF(point.X / UnitScale + scrollX, point.Y / UnitScale + scrollY);

        public float ScrollX { get => scrollX; set => ScrollTo(value, scrollY); }
        public float ScrollY { get => scrollY; set => ScrollTo(scrollX, value); }

        public void ScrollTo(float x, float y)
        {
            scrollX = x; scrollY = y;
            OnDiagramChanged(this, EventArgs.Empty);
        }

        public float ZoomFactor
        {
            get => zoom;
            set { zoom = Math.Max(10f, Math.Min(1000f, value)); OnDiagramChanged(this, EventArgs.Empty); }
        }

        public void ZoomIn() => ZoomFactor = zoom * 1.2f;
        public void ZoomOut() => ZoomFactor = zoom / 1.2f;

        public void ZoomToFit()
        {
            if (diagram == null) return;
            RectangleF r = diagram.Items.Count == 0 ? diagram.Bounds : diagram.Items.Select(i => i.ItemBounds).Aggregate(RectangleF.Union);
            r.Inflate(2, 2);
            Size v = Viewport;
            ZoomFactor = 100f * Math.Min(v.Width / (r.Width * Renderer.PixelsPerUnit), v.Height / (r.Height * Renderer.PixelsPerUnit));
            ScrollTo(r.X, r.Y);
        }

        void OnDiagramChanged(object sender, EventArgs e)
        {
            if (diagram != null)
            {
                syncing = true;
                RectangleF b = diagram.Bounds;
                Sync(hbar, b.Width * UnitScale, Viewport.Width, (scrollX - b.X) * UnitScale);
                Sync(vbar, b.Height * UnitScale, Viewport.Height, (scrollY - b.Y) * UnitScale);
                syncing = false;
            }
            Invalidate();
        }

        static void Sync(ScrollBar bar, float content, int view, float offset)
        {
            bar.Minimum = 0;
            bar.Maximum = Math.Max(0, (int)Math.Ceiling(content));
            bar.LargeChange = Math.Max(1, view);
            bar.SmallChange = Math.Max(1, view / 10);
            int max = Math.Max(0, bar.Maximum - bar.LargeChange + 1);
            bar.Value = Math.Max(0, Math.Min(max, (int)offset));
        }

        protected override void OnResize(EventArgs e) { base.OnResize(e); OnDiagramChanged(this, e); }

        // ---- clipboard and printing ----

        /// <summary>Copies the selected nodes and the links among them (the program's own clipboard).</summary>
        public void CopyToClipboard(bool persistent)
        {
            // The persistent argument is ignored and nothing reaches the system clipboard in this
            // stub. MindFusion copies to the Windows clipboard, where persistent keeps the data
            // after the program exits.
            if (diagram == null || diagram.Selection.Nodes.Count == 0) return;
            var doc = new XmlDocument();
            DiagramXml.Save(doc, diagram, diagram.Selection.Nodes.ToList());
            clipboard = doc.OuterXml;
        }

        /// <summary>Adds copies moved by (dx, dy) and makes them the selection (links first, nodes last).</summary>
        public void PasteFromClipboard(float dx, float dy)
        {
            if (diagram == null || clipboard == null) return;
            var doc = new XmlDocument();
            doc.LoadXml(clipboard);
            List<DiagramItem> items = DiagramXml.Load(doc.DocumentElement, diagram, dx, dy, false);
            diagram.Selection.Clear();
            foreach (DiagramItem i in items.OfType<DiagramLink>()) i.Selected = true;
            foreach (DiagramItem i in items.OfType<DiagramNode>()) i.Selected = true;
            GrowBounds(items);
        }

        /// <summary>Shows the drawing in a window (Mono's print preview needs a printer).</summary>
        public void PrintPreviewEx()
        {
            if (diagram == null) return;
            using (Bitmap bmp = Renderer.ToBitmap(diagram, true))
            using (var form = new Form { Text = "Print Preview", ClientSize = new Size(600, 800), StartPosition = FormStartPosition.CenterParent })
            {
                form.Controls.Add(new PictureBox { Dock = DockStyle.Fill, Image = bmp, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.White });
                form.ShowDialog(FindForm());
            }
        }

        // ---- drawing ----

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(SystemColors.AppWorkspace);
            if (diagram == null) return;
            GraphicsState state = g.Save();
            g.ScaleTransform(UnitScale, UnitScale);
            g.TranslateTransform(-scrollX, -scrollY);
            Renderer.Draw(g, diagram, true, true);
            if (drag == Drag.Link || drag == Drag.Modify)
            {
                DiagramNode from = drag == Drag.Link ? downNode : modOrigin ? modLink.Destination : modLink.Origin;
                RectangleF r = from.Bounds;
                using (var pen = new Pen(Color.RoyalBlue, 0f) { DashStyle = DashStyle.Dash })
                    g.DrawLine(pen, r.X + r.Width / 2, r.Y + r.Height / 2, curDoc.X, curDoc.Y);
            }
            g.Restore(state);
            base.OnPaint(e);
        }

        // ---- mouse, keyboard, drop ----

        float Tolerance => 4f / UnitScale;

        DiagramNode NodeAt(PointF p)
        {
            for (int i = diagram.Nodes.Count - 1; i >= 0; i--)
            {
                DiagramNode n = diagram.Nodes[i];
                if (!n.Bounds.Contains(p)) continue;
                if (!n.Locked) return n;
                DiagramNode main = n.MasterGroup?.MainItem;
                if (main != null && !main.Locked) return main;
            }
            return null;
        }

        DiagramLink LinkAt(PointF p)
        {
            foreach (DiagramLink l in diagram.Links.Reverse())
            {
                l.GetEnds(out PointF a, out PointF b);
                if (Distance(p, a, b) <= Tolerance) return l;
            }
            return null;
        }

        DiagramLink SelectedLinkEndAt(PointF p, out bool originEnd)
        {
            originEnd = false;
            foreach (DiagramLink l in diagram.Selection.Links)
            {
                l.GetEnds(out PointF a, out PointF b);
                if (Distance(p, a, a) <= Tolerance) { originEnd = true; return l; }
                if (Distance(p, b, b) <= Tolerance) return l;
            }
            return null;
        }

        static float Distance(PointF p, PointF a, PointF b)
        {
            float dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
            float t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
            float x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
            return (float)Math.Sqrt(x * x + y * y);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (diagram == null) return;
            downPoint = e.Location;
            downButton = e.Button;
            downDoc = curDoc = ClientToDoc(e.Location);
            modLink = e.Button == MouseButtons.Left ? SelectedLinkEndAt(downDoc, out modOrigin) : null;
            downNode = NodeAt(downDoc);
            downLink = downNode == null ? LinkAt(downDoc) : null;
            drag = Drag.Pending;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (diagram == null || drag == Drag.None) return;
            curDoc = ClientToDoc(e.Location);
            if (drag == Drag.Pending && downButton == MouseButtons.Left &&
                (Math.Abs(e.X - downPoint.X) > 3 || Math.Abs(e.Y - downPoint.Y) > 3))
                drag = StartDrag();
            if (drag == Drag.Move)
                foreach (KeyValuePair<DiagramNode, PointF> m in moveStart)
                    m.Key.Move(m.Value.X + curDoc.X - downDoc.X, m.Value.Y + curDoc.Y - downDoc.Y);
            else if (drag == Drag.Link || drag == Drag.Modify) Invalidate();
        }

        Drag StartDrag()
        {
            if (modLink != null) return diagram.StartModifying(modLink) ? Drag.Modify : Drag.None;
            // Dragging from empty space does nothing in this stub. MindFusion draws a new shape
            // node there in LinkShapes mode.
            if (downNode == null) return Drag.None;
            if (!downNode.Selected && Behavior == Behavior.LinkShapes) return Drag.Link;
            if (!downNode.Selected) { diagram.Selection.Clear(); downNode.Selected = true; }
            moveStart.Clear();
            foreach (DiagramNode n in diagram.Selection.Nodes)
                if (!n.Locked && !(n.MasterGroup != null && n.MasterGroup.MainItem.Selected))
                    moveStart[n] = n.Bounds.Location;
            return Drag.Move;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (diagram == null) return;
            PointF p = ClientToDoc(e.Location);
            Drag d = drag;
            drag = Drag.None;
            switch (d)
            {
                case Drag.Move: GrowBoundsForNodes(moveStart.Keys); break;
                case Drag.Link: { DiagramNode target = NodeAt(p); if (target != null) diagram.TryCreateLink(downNode, target); } break;
                case Drag.Modify: diagram.EndModifying(modLink, modOrigin, NodeAt(p)); break;
                case Drag.Pending: Click(e.Button); break;
            }
            Invalidate();
        }

        void Click(MouseButtons button)
        {
            if (button != MouseButtons.Left && button != MouseButtons.Right) return;
            bool right = button == MouseButtons.Right;
            DiagramItem item = (DiagramItem)downNode ?? downLink;
            if (item != null)
            {
                if (!right && (ModifierKeys & Keys.Control) != 0) item.Selected = !item.Selected;
                else if (!item.Selected || (!right && diagram.Selection.Items.Count > 1))
                {
                    diagram.Selection.Clear();
                    item.Selected = true;
                }
                if (downNode != null) diagram.RaiseNodeClicked(downNode, right ? MouseButton.Right : MouseButton.Left);
                else diagram.RaiseLinkClicked(downLink);
            }
            else
            {
                if (!right) diagram.Selection.Clear();
                diagram.RaiseClicked();
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (diagram == null || e.Button != MouseButtons.Left) return;
            PointF p = ClientToDoc(e.Location);
            DiagramNode node = NodeAt(p);
            if (node != null) diagram.RaiseNodeDoubleClicked(node);
            else if (LinkAt(p) == null) diagram.RaiseDoubleClicked();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (diagram == null || e.KeyCode != Keys.Delete) return;
            foreach (DiagramItem item in diagram.Selection.Items.ToList()) diagram.Items.Remove(item);
        }

        protected override void OnDragEnter(DragEventArgs e) { base.OnDragEnter(e); AcceptShape(e); }
        protected override void OnDragOver(DragEventArgs e) { base.OnDragOver(e); AcceptShape(e); }

        static void AcceptShape(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ShapeDragData))) e.Effect = DragDropEffects.Copy;
        }

        /// <summary>A dropped toolbar shape becomes a node whose top-left corner is the drop point.</summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            if (diagram == null || !(e.Data.GetData(typeof(ShapeDragData)) is ShapeDragData data)) return;
            PointF p = ClientToDoc(PointToClient(new Point(e.X, e.Y)));
            ShapeNode node = diagram.Factory.CreateShapeNode(p, data.Size, Shape.FromId(data.ShapeId));
            diagram.RaiseNodeCreated(node);
            GrowBounds(diagram.Items.ToList());
        }

        void GrowBounds(IEnumerable<DiagramItem> items)
        {
            RectangleF b = diagram.Bounds;
            foreach (DiagramItem i in items) b = RectangleF.Union(b, i.ItemBounds);
            if (b != diagram.Bounds) diagram.Bounds = b;
        }

        void GrowBoundsForNodes(IEnumerable<DiagramNode> nodes) =>
            GrowBounds(nodes.SelectMany(n => new DiagramItem[] { n }.Concat(n.SubordinateGroup?.AttachedNodes ?? Enumerable.Empty<DiagramNode>())));
    }

    /// <summary>What a ShapeToolBar button carries while dragged.</summary>
    internal class ShapeDragData
    {
        internal string ShapeId;
        internal SizeF Size;
    }
}
