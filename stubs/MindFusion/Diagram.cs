// Stand-in for MindFusion (the diagram model), written for this project: the item lists, the
// factory, the selection and the events. Creation events come from user actions (the view);
// removal through the collections raises the delete events; ClearAll and loading raise none.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Brush = MindFusion.Drawing.Brush;

namespace MindFusion.Diagramming
{
    public class Diagram
    {
        public Diagram()
        {
            Factory = new Factory(this);
            Selection = new Selection(this);
            Nodes.OnAdd = n => AddItem(n);
            Nodes.OnRemove = n => RemoveNode(n, true);
            Links.OnAdd = l => AddItem(l);
            Links.OnRemove = l => RemoveLink(l, true);
            Items.OnAdd = AddItem;
            Items.OnRemove = i => { if (i is DiagramNode n) RemoveNode(n, true); else RemoveLink((DiagramLink)i, true); };
        }

        RectangleF bounds = new RectangleF(0, 0, 210, 297);
        internal event EventHandler Invalidated;
        internal void Repaint() => Invalidated?.Invoke(this, EventArgs.Empty);

        public DiagramNodeCollection Nodes { get; } = new DiagramNodeCollection();
        public DiagramLinkCollection Links { get; } = new DiagramLinkCollection();
        public DiagramItemCollection Items { get; } = new DiagramItemCollection();
        public Selection Selection { get; }
        public Factory Factory { get; }
        public DiagramItem ActiveItem { get; internal set; }
        public RectangleF Bounds { get => bounds; set { bounds = value; Repaint(); } }
        public object Tag { get; set; }
        public bool AllowSelfLoops { get; set; } = true;
        public bool AllowLinksRepeat { get; set; } = true;
        public bool DynamicLinks { get; set; }
        public bool AllowSplitLinks { get; set; }
        public Brush BackBrush { get; set; } = new MindFusion.Drawing.SolidBrush(Color.White);
        public bool EnableShadowEffects { get; set; }
        public float ShadowOffsetX { get; set; }
        public float ShadowOffsetY { get; set; }
        public ShadowsStyle ShadowsStyle { get; set; }
        public float TouchThreshold { get; set; }
        public NodeEffectCollection NodeEffects { get; } = new NodeEffectCollection();

        public event EventHandler<NodeEventArgs> NodeCreated, NodeDeleted, NodeSelected, NodeDeselected, NodeClicked, NodeDoubleClicked;
        public event EventHandler<LinkValidationEventArgs> LinkCreating, LinkStartModifying;
        public event EventHandler<LinkEventArgs> LinkCreated, LinkDeleted, LinkSelected, LinkDeselected, LinkClicked, LinkModified, LinkModifyCancelled;
        public event EventHandler<DiagramEventArgs> Clicked, DoubleClicked;
        public event EventHandler SelectionChanged;

        public DiagramNode FindNodeById(object id) => Nodes.FirstOrDefault(n => Equals(n.Id, id));

        public void ClearAll()
        {
            Selection.ClearSilently();
            foreach (DiagramItem i in Items.List) i.Diagram = null;
            foreach (DiagramNode n in Nodes.List) { n.IncomingLinks.List.Clear(); n.OutgoingLinks.List.Clear(); }
            Items.List.Clear(); Nodes.List.Clear(); Links.List.Clear();
            Repaint();
        }

        public void ResizeToFitItems(float margin)
        {
            if (Items.Count == 0) return;
            RectangleF r = Items.List[0].ItemBounds;
            foreach (DiagramItem i in Items.List) r = RectangleF.Union(r, i.ItemBounds);
            r.Inflate(margin, margin);
            Bounds = r;
        }

        internal void AddItem(DiagramItem item)
        {
            if (Items.List.Contains(item)) return;
            item.Diagram = this;
            Items.List.Add(item);
            if (item is DiagramNode n) Nodes.List.Add(n);
            else if (item is DiagramLink l) { Links.List.Add(l); l.Connect(); }
            Repaint();
        }

        internal void RemoveLink(DiagramLink link, bool raise)
        {
            if (!Links.List.Contains(link)) return;
            Selection.Deselect(link, false);
            Links.List.Remove(link);
            Items.List.Remove(link);
            link.Disconnect();
            Repaint();
            if (raise) LinkDeleted?.Invoke(this, new LinkEventArgs(link));
        }

        internal void RemoveNode(DiagramNode node, bool raise)
        {
            if (!Nodes.List.Contains(node)) return;
            foreach (DiagramLink l in node.IncomingLinks.List.Concat(node.OutgoingLinks.List).ToList()) RemoveLink(l, raise);
            Selection.Deselect(node, false);
            Nodes.List.Remove(node);
            Items.List.Remove(node);
            node.MasterGroup?.AttachedNodes.List.Remove(node);
            node.MasterGroup = null;
            Repaint();
            if (raise) NodeDeleted?.Invoke(this, new NodeEventArgs(node));
            Group g = node.SubordinateGroup;
            if (g != null && g.AutoDeleteItems)
                foreach (DiagramNode a in g.AttachedNodes.List.ToList()) RemoveNode(a, raise);
        }

        internal void RaiseNodeCreated(DiagramNode n) => NodeCreated?.Invoke(this, new NodeEventArgs(n));
        internal void RaiseNodeClicked(DiagramNode n, MouseButton b) => NodeClicked?.Invoke(this, new NodeEventArgs(n) { MouseButton = b });
        internal void RaiseNodeDoubleClicked(DiagramNode n) => NodeDoubleClicked?.Invoke(this, new NodeEventArgs(n));
        internal void RaiseLinkClicked(DiagramLink l) => LinkClicked?.Invoke(this, new LinkEventArgs(l));
        internal void RaiseClicked() => Clicked?.Invoke(this, new DiagramEventArgs());
        internal void RaiseDoubleClicked() => DoubleClicked?.Invoke(this, new DiagramEventArgs());
        internal void RaiseSelection(DiagramItem item, bool selected)
        {
            if (item is DiagramNode n) (selected ? NodeSelected : NodeDeselected)?.Invoke(this, new NodeEventArgs(n));
            else if (item is DiagramLink l) (selected ? LinkSelected : LinkDeselected)?.Invoke(this, new LinkEventArgs(l));
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Creates a link drawn by the user: checks the rules, asks LinkCreating, then adds it.</summary>
        internal DiagramLink TryCreateLink(DiagramNode origin, DiagramNode destination)
        {
            if (!CanLink(origin, destination, null)) return null;
            var link = new DiagramLink(this, origin, destination, false);
            var e = new LinkValidationEventArgs(link, origin, destination);
            LinkCreating?.Invoke(this, e);
            if (e.Cancel) return null;
            AddItem(link);
            LinkCreated?.Invoke(this, new LinkEventArgs(link));
            return link;
        }

        internal bool CanLink(DiagramNode origin, DiagramNode destination, DiagramLink except)
        {
            if (origin == null || destination == null) return false;
            if (origin == destination && !AllowSelfLoops) return false;
            if (!AllowLinksRepeat && origin.OutgoingLinks.List.Any(l => l != except && l.Destination == destination)) return false;
            bool outOk = (except != null && except.Origin == origin) || origin.AllowOutgoingLinks;
            bool inOk = (except != null && except.Destination == destination) || destination.AllowIncomingLinks;
            return outOk && inOk;
        }

        internal bool StartModifying(DiagramLink link)
        {
            var e = new LinkValidationEventArgs(link, link.Origin, link.Destination);
            LinkStartModifying?.Invoke(this, e);
            return !e.Cancel;
        }

        /// <summary>Moves one end of a link to another node, or reports the modification cancelled.</summary>
        internal void EndModifying(DiagramLink link, bool originEnd, DiagramNode target)
        {
            DiagramNode o = originEnd ? target : link.Origin, d = originEnd ? link.Destination : target;
            if (target != null && CanLink(o, d, link))
            {
                link.Disconnect();
                link.Origin = o; link.Destination = d;
                link.Connect();
                Repaint();
                LinkModified?.Invoke(this, new LinkEventArgs(link));
            }
            else LinkModifyCancelled?.Invoke(this, new LinkEventArgs(link));
        }
    }

    public class Factory
    {
        readonly Diagram diagram;
        internal Factory(Diagram diagram) { this.diagram = diagram; }

        public ShapeNode CreateShapeNode(float x, float y, float width, float height) =>
            CreateShapeNode(x, y, width, height, Shapes.Rectangle);

        public ShapeNode CreateShapeNode(PointF location, SizeF size, Shape shape) =>
            CreateShapeNode(location.X, location.Y, size.Width, size.Height, shape);

        public ShapeNode CreateShapeNode(float x, float y, float width, float height, Shape shape)
        {
            var node = new ShapeNode { Bounds = new RectangleF(x, y, width, height), Shape = shape };
            diagram.AddItem(node);
            return node;
        }

        public Group CreateGroup(DiagramNode mainItem)
        {
            if (mainItem.SubordinateGroup == null) mainItem.SubordinateGroup = new Group(mainItem);
            return mainItem.SubordinateGroup;
        }
    }

    public class Selection
    {
        readonly Diagram diagram;
        internal Selection(Diagram diagram) { this.diagram = diagram; }

        public DiagramItemCollection Items { get; } = new DiagramItemCollection();
        public DiagramNodeCollection Nodes { get; } = new DiagramNodeCollection();
        public DiagramLinkCollection Links { get; } = new DiagramLinkCollection();

        public void Clear()
        {
            foreach (DiagramItem i in Items.List.ToList()) Deselect(i);
        }

        public Rectangle GetBounds()
        {
            if (Items.Count == 0) return Rectangle.Empty;
            RectangleF r = Items.List[0].ItemBounds;
            foreach (DiagramItem i in Items.List) r = RectangleF.Union(r, i.ItemBounds);
            return Rectangle.Round(r);
        }

        internal void Select(DiagramItem item)
        {
            if (item.Selected) return;
            Items.List.Add(item);
            if (item is DiagramNode n) Nodes.List.Add(n); else Links.List.Add((DiagramLink)item);
            item.SetSelected(true);
            diagram.ActiveItem = item;
            diagram.RaiseSelection(item, true);
        }

        internal void Deselect(DiagramItem item, bool raise = true)
        {
            if (!item.Selected) return;
            Items.List.Remove(item);
            if (item is DiagramNode n) Nodes.List.Remove(n); else Links.List.Remove((DiagramLink)item);
            item.SetSelected(false);
            if (diagram.ActiveItem == item) diagram.ActiveItem = Items.Count > 0 ? Items.List[Items.Count - 1] : null;
            if (raise) diagram.RaiseSelection(item, false);
        }

        internal void ClearSilently()
        {
            foreach (DiagramItem i in Items.List.ToList()) Deselect(i, false);
        }
    }

    public class NodeEffectCollection
    {
        /// <summary>
        /// This collection stores no effects, so Clear does nothing; MindFusion's
        /// NodeEffectCollection holds node effects, and its Clear removes them.
        /// </summary>
        public void Clear() { }
    }

    public enum Behavior { Modify = 0, LinkShapes = 2 }
    public enum MouseButton { Left, Right }
    public enum ShadowsStyle { None, OneLevel }
    public enum ModifierKeyAction { None, ConstrainProportional, Magnifier }
    public enum MouseButtonActions { None, Edit }

    public class ModifierKeyActions
    {
        public ModifierKeyAction Alt { get; set; }
        public ModifierKeyAction Shift { get; set; }
    }

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(DiagramNode node) { Node = node; }
        public DiagramNode Node { get; }
        public MouseButton MouseButton { get; internal set; }
    }

    public class LinkEventArgs : EventArgs
    {
        public LinkEventArgs(DiagramLink link) { Link = link; }
        public DiagramLink Link { get; }
    }

    public class LinkValidationEventArgs : EventArgs
    {
        public LinkValidationEventArgs(DiagramLink link, DiagramNode origin, DiagramNode destination)
        { Link = link; Origin = origin; Destination = destination; }
        public DiagramLink Link { get; }
        public DiagramNode Origin { get; }
        public DiagramNode Destination { get; }
        public bool Cancel { get; set; }
    }

    public class DiagramEventArgs : EventArgs { }
}
