/*
 * Keeps a MindFusion diagram in step with a simulation model whose objects ride in node Tags.
 * LoadModel builds one node per non-system object and one link per model link, then arranges them
 * on a grid. Each node gets a locked, transparent label overlay below it, and UpdateNodeText
 * decides whether the name and type text sit on the node or on that overlay. Links are styled by
 * direction rules and numbered when diagram.Tag is true. ValidateLinks drops links that are
 * incompatible or that break a node's MaxIn or MaxOut, then refreshes each node's link
 * permissions.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MindFusion.Diagramming;
using MindFusion.Diagramming.WinForms;
using MindFusion.Diagramming.Export;
using MindFusion.Diagramming.Layout;
using MindFusion.Drawing;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.MatLib;
using System.Reflection;
using System.Drawing;
using SpreadsheetGear;
using Edsim.Properties;
using Pen = MindFusion.Drawing.Pen;
using SolidBrush = MindFusion.Drawing.SolidBrush;

namespace Sysatro.Edsim
{
 public partial class MainForm : Form
 {

  #region Model
  /// <summary>
  /// Matches by Name, not by reference, so an object with the same name is swapped into every
  /// tagged node's EventObject and LinkObject, or cleared from them when rm is true.
  /// </summary>
  void updateLinkBehavior(TObject v, bool rm=false, bool move=false)
  {
   foreach(DiagramNode node in
     diagram.Nodes.Where(n => n.Tag is TObject)) {
    TObject t = (TObject)node.Tag;
    if(t.EventObject != null && t.EventObject.Name == v.Name)
     if(rm)
      t.EventObject = null;
     else
      t.EventObject = v;
    if(t.LinkObject != null && t.LinkObject.Name == v.Name)
     if(rm)
      t.LinkObject = null;
     else
      t.LinkObject  = v;
    // Scaler and covariate symbols that point at an object of that name are cleared whether rm is
    // true or not.
    foreach(TSymbol e in t.Symbols.Values.Where(
      s => s is TParameter)) {
     TParameter p  = (TParameter)e;
     if(p.ScalerSymbol != null &&
       p.ScalerSymbol.Object.Name == v.Name)
      p.ScalerSymbol = null;
     if(p.CovarSymbol != null &&
       p.CovarSymbol.Object.Name == v.Name)
      p.CovarSymbol = null;
     }
    }
   }
  #endregion
  #region Diagram and layout
  ShapeNode CreateLabelOverlay(ShapeNode s)
  {
   ShapeNode n;
   // Overlay sits directly below the source node, with the same width and a height of one font
   // line.
   n = (ShapeNode)diagram.Factory.CreateShapeNode(
    s.Bounds.X, s.Bounds.Y+s.Bounds.Height,
    s.Bounds.Width, s.Font.GetHeight(),
    Shapes.Rectangle);
   n.Id = "";
   n.Locked      = true;
   n.Transparent = true;
   n.Font        = s.Font;
   n.EnableStyledText = s.EnableStyledText;
   n.PolygonalTextLayout   = s.PolygonalTextLayout;
   n.IgnoreLayout = true;
   // Grouping makes the overlay follow s, and AutoDeleteItems removes the overlay when s is
   // deleted.
   Group g = diagram.Factory.CreateGroup(s);
   g.AttachToSideMiddle(n, 2);
   g.AutoDeleteItems = true;
   return n;
   }
  void UpdateNodeText(ShapeNode n, bool rev=false)
  {
   if(n.Tag==null) return; //obstacles used for resource occupancy
   TObject o = (TObject)n.Tag;
   string s = "" + o.Name + "\n" + 
    o.GetType().Name + "\n";
   // Relies on the overlay from CreateLabelOverlay being the first attached node of the group, so
   // a node built without one cannot be labelled here.
   ShapeNode r = (ShapeNode)n.SubordinateGroup.AttachedNodes[0];
   // Patients, effects, nodes with an image, or a call with rev true put the text on the overlay
   // below the node; all others show it inside the node.
   if(o is BPatient || o is BEffect || n.Image!=null || rev) {
    r.Text = s;
    n.Text = "";
   } else {
    n.Text = s;
    r.Text = "";
    }
   }
  void ApplyNodeColor(ShapeNode n, int c)
  {
   if(n==null) return;
   Color nc = Color.FromArgb(c);
   // The stored int may carry any alpha, so alpha is forced to 255, e.g. 0x00FF0000 becomes opaque
   // red.
   nc = Color.FromArgb(255, nc);
   n.Brush = new SolidBrush(nc);
   n.ShadowBrush = null;
   }
  void ApplyLinkStyle(DiagramLink l)
  {
   if(l==null) return;
   int lc = Settings.Default.LinkColor;
   Color lcc = Color.FromArgb(lc);
   lcc = Color.FromArgb(255, lcc);
   l.Brush = new SolidBrush(lcc);
   l.ShadowOffsetX = 0;
   l.ShadowOffsetY = 0;
   l.ShadowBrush = null;
   }
  void setDiagramColor(int c)
  {
   Color nc = Color.FromArgb(c);
   nc = Color.FromArgb(255, nc);
   diagram.BackBrush = new SolidBrush(nc);
   }
  void InitializeLink(DiagramLink l)
  {
   l.AddLabel("");
   ApplyLinkDirectionStyle(l);
   // Uses the link count at call time as the number; linkLabelRenumber later reassigns sequential
   // numbers starting at 1.
   UpdateLinkLabel(l, diagram.Links.Count);
   UpdateNodeLinkPermissions(l.Origin as DiagramNode);
   UpdateNodeLinkPermissions(l.Destination as DiagramNode);
   }
  void UpdateLinkLabel(DiagramLink l, int n)
  {
   if((bool)diagram.Tag)
    l.Labels[0].Text = "" + n;
   else
    l.Labels[0].Text = "";
   }
  void linkLabelRenumber()
  {
   int n=1;
   foreach(DiagramLink l in diagram.Links)
    UpdateLinkLabel(l, n++);
   diagramView.Refresh();
   }
  void ApplyLinkDirectionStyle(DiagramLink l)
  {
   TObject d = (TObject)l.Destination.Tag;
   TObject o = (TObject)l.Origin.Tag;
   // Starts from the destination's direction. If it is Input, or the origin is a BTransfer in
   // Update, and the origin has no SourceType, the origin's direction is used. Example:
   // destination Input, origin Update with no SourceType, destination without SourceType gives
   // Update, drawn with triangles at both ends.
   EDirection e = d.Direction;
   if(e == EDirection.Input || 
      (o is BTransfer && o.Direction == EDirection.Update))
    if(o.SourceType==null) e = o.Direction;
   // A destination with a SourceType forces Output when the origin is not of that type or its
   // Interactant flag does not match SourceInt.
   if(d.SourceType != null) {
    if(!d.SourceType.IsAssignableFrom(o.GetType()))
     e = EDirection.Output;
    if(d.SourceInt == !o.Interactant)
     e = EDirection.Output;
    }
   // Any remaining Input is drawn the same as Output.
   if(e == EDirection.Input) e = EDirection.Output;
   switch(e) {
    case EDirection.Output:
     l.BaseShape = ArrowHeads.None;
     l.HeadShape = ArrowHeads.Triangle;
     l.Pen       = null;
     break;
    case EDirection.Update:
     l.BaseShape = ArrowHeads.Triangle;
     l.HeadShape = ArrowHeads.Triangle;
     l.Pen       = null;
     break;
    case EDirection.Scheduling:
     l.BaseShape = ArrowHeads.None;
     l.HeadShape = ArrowHeads.None;
     l.Pen       = new Pen(Color.Black);
     l.Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
     l.Pen.DashPattern = 
       new float[] { 8.0f, 2.0f };
     break;
    case EDirection.Remove:
     l.BaseShape = ArrowHeads.None;
     l.HeadShape = ArrowHeads.Arrow;
     l.Pen       = new Pen(Color.Black);
     l.Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
     l.Pen.DashPattern = 
       new float[] { 8.0f, 2.0f };
     break;
    case EDirection.Bidirectional:
     l.BaseShape = ArrowHeads.Arrow;
     l.HeadShape = ArrowHeads.Arrow;
     l.Pen       = new Pen(Color.Black);
     l.Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
     l.Pen.DashPattern = 
       new float[] { 8.0f, 2.0f };
     break;
    }
   }
  void UpdateNodeLinkPermissions(DiagramNode n)
  {
   if(n.Tag==null) return;
   TObject o = (TObject)n.Tag;
   // Zero means unlimited; with MaxOut 1 and one outgoing link, further outgoing links are
   // disabled.
   n.AllowOutgoingLinks =  (o.MaxOut==0) ||
    (n.OutgoingLinks.Count < o.MaxOut);
   n.AllowIncomingLinks =  (o.MaxIn==0) ||
    (n.IncomingLinks.Count < o.MaxIn);
   }
  void ValidateLinks(DiagramLinkCollection l)
  {
   // Iterates a clone because links are removed from diagram.Links inside the loops.
   DiagramLinkCollection c = l.Clone();
   foreach(DiagramLink l2 in c) {
    ApplyLinkDirectionStyle(l2);
    bool rm=false;
    TObject o = (TObject)l2.Origin.Tag;
    TObject d = (TObject)l2.Destination.Tag;
    if(!TModel.isCompatible(o, d))
     rm = true;
    if(rm) {
     diagram.Links.Remove(l2);
     UpdateNodeLinkPermissions(l2.Origin);
     UpdateNodeLinkPermissions(l2.Destination);
     }
    }
   // Runs after the compatibility pass, so counts already reflect those removals. With MaxOut 1
   // and two outgoing links, the first sees a count of 2 and is removed, and the second then sees
   // 1 and is kept.
   foreach(DiagramLink l2 in c) {
    bool rm=false;
    TObject o = (TObject)l2.Origin.Tag;
    TObject d = (TObject)l2.Destination.Tag;
    if(o.MaxOut!= 0 &&
     l2.Origin.OutgoingLinks.Count >o.MaxOut)
     rm = true;
    if(d.MaxIn != 0 &&
     l2.Destination.IncomingLinks.Count >d.MaxIn)
     rm = true;
    if(rm) {
     diagram.Links.Remove(l2);
     UpdateNodeLinkPermissions(l2.Origin);
     UpdateNodeLinkPermissions(l2.Destination);
     }
    }
   }
  void LoadModel(TModel m)
  {
   diagram.ClearAll();
   foreach(TObject o in m.Objects.Values) {
    TSystem s = o as TSystem;
    // System objects get no node.
    if(s!=null) continue;
    // Every node starts at the same spot; the grid layout below spreads them out.
    ShapeNode n = diagram.Factory.CreateShapeNode(5f,5f,25f,25f);
    n.Shape = getShape(o);

    // The Id is the object name so that FindNodeById can connect model links to nodes by name.
    n.Id = o.Name;
    n.Tag = o;
    n.PolygonalTextLayout = true;
    n.EnableStyledText = true;
    n.Font = new Font("Arial", 8);
    CreateLabelOverlay(n);
    UpdateNodeText(n);
    ApplyNodeColor(n, Settings.Default.ObjectColor);
    diagram.Nodes.Add(n);
    }
   foreach(Link l in m.Links) {
    ShapeNode o = (ShapeNode)diagram.FindNodeById(
       l.source.Name);
    ShapeNode d = (ShapeNode)diagram.FindNodeById(
       l.target.Name);
    DiagramLink l2= new DiagramLink(diagram, o, d);
    InitializeLink(l2);
    ApplyLinkStyle(l2);
    diagram.Links.Add(l2);
    }
   GridLayout gl = new GridLayout();
   gl.GridSize = 50;
   gl.Arrange(diagram);
   // One segment per link gives straight links after the grid arrangement.
   foreach(DiagramLink l in diagram.Links)
    l.SegmentCount = 1;
   diagram.ResizeToFitItems(0f);
   }
  /// <summary>
  /// The first matching type wins, so the order of the checks decides the shape; anything unmatched
  /// becomes Actor.
  /// </summary>
  Shape getShape(TObject o)
  {
   if(o is TPeripheral) return Shape.FromId("Peripheral");
   if(o is TSink) return Shape.FromId("Sink");
   if(o is TVirtualLinked) return Shape.FromId("VirtualLinked");
   if(o is BCompartment) return Shape.FromId("Rectangle");
   if(o is BInput) return Shape.FromId("Input");
   if(o is BOutput) return Shape.FromId("Output");
   if(o is BTransfer) return Shape.FromId("Transfer");
   if(o is BEffect) return Shape.FromId("Effect");
   if(o is BTool) return Shape.FromId("Tool");
   if(o is BPatient) return Shape.FromId("Patient");
   return Shape.FromId("Actor");
   }
#endregion Diagram and layout
  }//class
}//namespace
