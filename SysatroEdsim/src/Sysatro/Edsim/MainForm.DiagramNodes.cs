/*
 * Maps a model's TObject instances onto MindFusion diagram nodes and links and keeps their styling
 * and connection rules in step. LayoutModel clears the diagram, adds a node for every object
 * except TSystem ones through AddNode, connects them with AddLink, then arranges everything on a
 * grid. Each node carries its TObject in Tag and the object's name in Id, and the FindNodeById
 * lookups in AddLink, CreateObjectAt and RemoveNode depend on that. Arrow shapes come from the
 * endpoints' Direction, SourceType and Interactant, while MaxIn and MaxOut drive
 * UpdateConnectionLimits and ValidateLinks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using MindFusion.Common.WinForms;
using MindFusion.Diagramming;
using MindFusion.Diagramming.Layout;

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;

using Edsim.Properties;

namespace Sysatro.Edsim {
	public partial class MainForm : Form {

		/// <summary>
		/// Applies only to BPatient targets. It takes the last tagged non-patient node, in diagram
		/// order, whose substance has a MolWeight above 1.0, and copies that substance's name and
		/// weight into a fresh TSubstance.
		/// </summary>
		private void ApplySubstanceFromNode(TObject a) {
			if((a as BPatient)==null)return;
			DiagramNode findNode=null;
			List<DiagramNode>  filterList=diagram.Nodes.Where(
				node=>{
					if((node.Tag as TObject)==null)return false;
					if((node.Tag as BPatient)!=null)return false;
					return true;
				}
			).ToList();
			filterList = filterList.Where(
				node => {
					if ((node.Tag as TObject).Substance == null) return false;
					if ((node.Tag as TObject).Substance.MolWeight <= 1.0) return false;
					return true;
				}
			).ToList();
			findNode = filterList.LastOrDefault();
			if(findNode!=null)if(findNode.Tag!=null){
						TObject tObject=findNode.Tag as TObject;
						if(tObject!=null)
							if(tObject.Substance!=null){
								// Both types need public parameterless constructors. The fresh
								// instances expose each type's default substance, and the copy
								// happens only when both defaults carry the name compared below.
								TObject proto=(TObject)Activator.CreateInstance(a.GetType());
								TObject protoFind=(TObject)Activator.CreateInstance(tObject.GetType());
								if(proto.Substance!=null)if(proto.Substance.Name=="____"){
										if(protoFind.Substance!=null)if(protoFind.Substance.Name=="____"){
												a.Substance=new TSubstance(tObject.Substance.Name,tObject.Substance.MolWeight);
											}
									}
							}
					}
		}

		

		/// <summary>
		/// Tries Tag_001_, Tag_002_ and so on, and returns the first prefix that no tagged node's
		/// Id starts with. For example, nodes "Tag_001_a" and "Tag_002_b" make it return
		/// "Tag_003_". Label nodes have no TObject tag and are ignored.
		/// </summary>
		private string GenerateUniqueNodeName(){
			string prefix="";
			int i=0;
			DiagramNode findNode=null;
			do{
				i++;
				// The "000" format pads to three digits, and numbers past 999 simply grow, as in
				// Tag_1000_.
				prefix="Tag_"+i.ToString("000")+"_";
				
				findNode=diagram.Nodes.FirstOrDefault(
					node=>{
						if((node.Tag as TObject)==null)return false;
						string id=node.Id as string;
						if(id==null)return false;
						return id.StartsWith(prefix);
					}
				);
			}while(findNode!=null);
			return prefix;
		}

		/// <summary>
		/// Matches references by object name, not by instance. A replacement object with the same
		/// name is rebound into EventObject and LinkObject, or those are cleared when dump is set;
		/// this includes a itself if it is tagged on a node.
		/// </summary>
		private void RebindObjectReferences(TObject a, bool dump = false, bool rename=false) {
			

			if ((a as TObject) == null) return;
			foreach (DiagramNode node in diagram.Nodes.Where(node => (node.Tag as TObject) != null)) {
				TObject tObject=(TObject)node.Tag;
				if (tObject.EventObject != null) {
					if(tObject.EventObject.Name == a.Name) {
						if (dump) {
							tObject.EventObject= null;
						}else{
							tObject.EventObject = a;
						}
					}
				}
				if (tObject.LinkObject!=null) {
					if (tObject.LinkObject.Name == a.Name) {
						if (dump) {
							tObject.LinkObject = null;
						} else {
							tObject.LinkObject = a;
						}
					}
				}
				// Only TParameter symbols are examined. Scaler links to an object with a's name
				// are cleared whether or not dump is set.
				foreach (TSymbol symbol in tObject.Symbols.Values.Where(symbol=>symbol as TParameter!=null)){		//Sammenkobling af 2 parametre (fx FFratio: Q,F)
						TParameter parameter=(TParameter) symbol;
					if (parameter.ScalerSymbol != null) {
						if (parameter.ScalerSymbol.Object.Name == a.Name) {
							parameter.ScalerSymbol = null;
						}
					}
					if(parameter.CovarSymbol!=null)if(parameter.CovarSymbol.Object.Name==a.Name){
						parameter.CovarSymbol=null;			//Old subset link not valid
								// The cleared covariate link is replaced by the one held on a's
								// own FFratio parameter, when that parameter exists and has one.
								TSymbol symbol0 = a.Symbols.Values.FirstOrDefault(s => s.Name == "FFratio");
						if(symbol0!=null){
							TParameter p0=symbol0 as TParameter;
							if(p0!=null)if(p0.CovarSymbol!=null){
										parameter.CovarSymbol=p0.CovarSymbol;
								}
						}
					}	
				}
			}
		}

		/// <summary>
		/// Builds a transparent, locked label strip one font line high directly under attObj. It
		/// creates the group that has attObj as master, so it must run before CreateTopLabel, which
		/// reads that group. Because this label is attached first, UpdateNodeLabel finds it as
		/// AttachedNodes[0].
		/// </summary>
		private ShapeNode CreateBottomLabel(ShapeNode attObj) {
			if (attObj == null) return null;
			Font font = attObj.Font;
			ShapeNode node = diagram.Factory.CreateShapeNode(attObj.Bounds.X, attObj.Bounds.Y + attObj.Bounds.Height,
				attObj.Bounds.Width, font.GetHeight(), MindFusion.Diagramming.Shapes.Rectangle);
			// An empty Id keeps label nodes out of name lookups through FindNodeById.
			node.Id = "";
			node.Locked = true;
			node.Transparent = true;
			node.Font = attObj.Font;
			node.EnableStyledText = attObj.EnableStyledText;
			node.PolygonalTextLayout = attObj.PolygonalTextLayout;
			node.IgnoreLayout = true;
			MindFusion.Diagramming.Group group=diagram.Factory.CreateGroup(attObj);
			group.AttachToSideMiddle(node, 2);
			// Deleting the master node also deletes its attached labels.
			group.AutoDeleteItems = true;
			return node;
		
		}

		/// <summary>
		/// Adds a left-aligned strip half a font line high just above attObj, attached to the group
		/// made by CreateBottomLabel. UpdateNodeLabel never writes to it.
		/// </summary>
		private ShapeNode CreateTopLabel(ShapeNode attObj) {
			if (attObj == null) return null;
			Font font = attObj.Font;
			float h = font.GetHeight() / 2;
			ShapeNode node = diagram.Factory.CreateShapeNode(attObj.Bounds.X, attObj.Bounds.Y - h,
				attObj.Bounds.Width, h, MindFusion.Diagramming.Shapes.Rectangle);
			node.Id = "";
			node.Locked = true;
			node.Transparent = true;
			node.Font = attObj.Font;
			node.EnableStyledText = attObj.EnableStyledText;
			node.PolygonalTextLayout = attObj.PolygonalTextLayout;
			node.IgnoreLayout = true;
			node.TextFormat.Alignment = StringAlignment.Near;
			MindFusion.Diagramming.Group group = attObj.SubordinateGroup;
			group.AttachToSideMiddle(node, 0);
			group.AutoDeleteItems = true;
			return node;

		}

		/// <summary>
		/// Builds the caption "&gt; Name TypeName ". For BPatient and BEffect objects,
		/// image-bearing nodes, or when azzign is set, the caption goes on the bottom label and the
		/// shape is left blank. Otherwise the caption is drawn inside the shape. The node must
		/// already have its labels attached.
		/// </summary>
		private void UpdateNodeLabel(ShapeNode node, bool azzign = false) {
			if (node == null) return;
			if ((node as DiagramNode) == null) return;
			if (node.Tag == null) return;
			TObject tObject = (TObject)node.Tag;
			string name = "> " + tObject.Name+" "+tObject.GetType().Name+" ";
			ShapeNode attObj = (ShapeNode)node.SubordinateGroup.AttachedNodes[0];
			if ((tObject is BPatient || tObject is BEffect || node.Image != null) | azzign) {
				attObj.Text = name;
				node.Text = "";
			} else {
				node.Text = name;
				attObj.Text = "";
			}
		}


		/// <summary>
		/// The int is read as ARGB, but its alpha is replaced by 255. For example, 0x00FF0000 gives
		/// opaque red.
		/// </summary>
		private void SetNodeColor(ShapeNode node, int alfaSharpColor) {
			if (node == null) return;
			Color c = Color.FromArgb(alfaSharpColor);
			c = Color.FromArgb(255, c);
			node.Brush = new MindFusion.Drawing.SolidBrush(c);
			node.ShadowBrush = null;
		}

		/// <summary>
		/// Uses the same opaque treatment as SetNodeColor, with the color taken from the LinkColor
		/// setting, and zeroes the shadow offsets so links draw flat.
		/// </summary>
		private void ApplyDefaultLinkStyle(DiagramLink link) {
			if (link == null) return;
			int alfaSharpColor = Settings.Default.LinkColor;
			Color c = Color.FromArgb(alfaSharpColor); ;
			c = Color.FromArgb(255, c);
			link.Brush = new MindFusion.Drawing.SolidBrush(c);
			link.ShadowOffsetX = 0;
			link.ShadowOffsetY = 0;
			link.ShadowBrush = null;
		}

		private void SetBackgroundColor(int alfaSharpColor) {
			Color c = Color.FromArgb(alfaSharpColor);
			c = Color.FromArgb(255, c);
			diagram.BackBrush = new MindFusion.Drawing.SolidBrush(c);
		}

		/// <summary>
		/// Both endpoints are refreshed afterwards because the new link can use up a MaxIn or
		/// MaxOut allowance.
		/// </summary>
		private void InitializeLink(DiagramLink link) {
			link.AddLabel("");
			UpdateLinkArrows(link);
			UpdateConnectionLimits(link.Origin);
			UpdateConnectionLimits(link.Destination);
		}

	
		/// <summary>
		/// Picks arrow styling from the destination's direction. When the destination is a
		/// Source, or the origin is a BiDirectional BTransfer or any BEffect, an origin without a
		/// SourceType supplies the direction instead. A type mismatch or an Interactant clash then
		/// forces UniDirectional, and a Source that survives also ends as UniDirectional.
		/// </summary>
		private void UpdateLinkArrows(DiagramLink link) {
			if(link!=null){
				// Both endpoints must carry TObject tags; the styling starts from the
				// destination's direction.
				TObject destination=(TObject)link.Destination.Tag;
				TObject origin=(TObject)link.Origin.Tag;
				EDirection direction = destination.Direction;
				if(direction==EDirection.Source
					||((origin as BTransfer)!=null &&  origin.Direction==EDirection.BiDirectional)||(origin as BEffect)!=null
						) { //Ur kun for flowobjekt/transfer
					if(origin.SourceType==null)direction=origin.Direction;	//Transfer, effect osv
				}
				
				if(destination.SourceType!=null) {
					if (!destination.SourceType.IsAssignableFrom(origin.GetType())) direction = EDirection.UniDirectional;
					// SourceInt must equal origin.Interactant; a mismatch in either direction makes
					// it UniDirectional.
					if (destination.SourceInt == !origin.Interactant) direction = EDirection.UniDirectional;
				}
				// Source has no case in the switch, so it is mapped to UniDirectional here rather
				// than leaving the previous arrow shapes in place.
				if (direction == EDirection.Source) direction = EDirection.UniDirectional;
				switch (direction) {
					// Only UniDirectional and BiDirectional keep the default pen. None, Causal and
					// Interactive all use a black 8-on, 2-off dashed pen and differ only in their
					// arrowheads.
					case EDirection.UniDirectional:
						link.BaseShape = MindFusion.Diagramming.ArrowHeads.None;
						link.HeadShape = MindFusion.Diagramming.ArrowHeads.Triangle;
						link.Pen = null;
						break;
					case EDirection.BiDirectional:
						link.BaseShape = MindFusion.Diagramming.ArrowHeads.Triangle;
						link.HeadShape = MindFusion.Diagramming.ArrowHeads.Triangle;
						link.Pen = null;
						break;
					case EDirection.None:
						link.BaseShape = MindFusion.Diagramming.ArrowHeads.None;
						link.HeadShape = MindFusion.Diagramming.ArrowHeads.None;
						link.Pen = new MindFusion.Drawing.Pen(Color.Black);
						link.Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
						link.Pen.DashPattern = new float[] { 8, 2 };
						break;
					case EDirection.Causal:
						link.BaseShape = MindFusion.Diagramming.ArrowHeads.None;
						link.HeadShape = MindFusion.Diagramming.ArrowHeads.Arrow;
						link.Pen = new MindFusion.Drawing.Pen(Color.Black);
						link.Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
						link.Pen.DashPattern = new float[] { 8, 2 };
						break;
					case EDirection.Interactive:
						link.BaseShape = MindFusion.Diagramming.ArrowHeads.Arrow;
						link.HeadShape = MindFusion.Diagramming.ArrowHeads.Arrow;
						link.Pen = new MindFusion.Drawing.Pen(Color.Black);
						link.Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
						link.Pen.DashPattern = new float[] { 8, 2 };
						break;
				}
			}
		}

		/// <summary>
		/// A limit of 0 means unlimited. With MaxOut 2 and two outgoing links, AllowOutgoingLinks
		/// becomes false, which blocks new links but keeps the existing ones.
		/// </summary>
		private void UpdateConnectionLimits(DiagramNode node) {
			if (node.Tag == null) return;
			TObject tObject = (TObject)node.Tag;
			node.AllowOutgoingLinks = tObject.MaxOut == 0 ? true : node.OutgoingLinks.Count < tObject.MaxOut;
			node.AllowIncomingLinks = tObject.MaxIn == 0 ? true : node.IncomingLinks.Count < tObject.MaxIn;
		}
		private void ValidateLinks(DiagramLinkCollection links) {
			//Fjerner links som er imkompatible på grund af eventObjects
			DiagramLinkCollection links2=links.Clone();
			foreach(DiagramLink link in links2){
				UpdateLinkArrows(link);
				bool remove=false;
				TObject a = (TObject)link.Origin.Tag;
				TObject b = (TObject)link.Destination.Tag;
				// The first pass refreshes arrows and drops pairs that TModel.isCompatible
				// rejects, so the second pass counts only the links that survived it.
				if (!TModel.isCompatible(a,b)) remove = true;
				if (remove) {
					diagram.Links.Remove(link);
					UpdateConnectionLimits(link.Origin);
					UpdateConnectionLimits(link.Destination);
				}
			}
			foreach (DiagramLink link in links2) {
				bool remove = false;
				TObject a = (TObject)link.Origin.Tag;
				TObject b = (TObject)link.Destination.Tag;
				// The comparison is strictly greater because the link being checked is itself
				// counted. With MaxIn 1 and two incoming links, links are removed in clone order
				// while the count stays above the limit.
				if (a.MaxOut != 0 && link.Origin.OutgoingLinks.Count > a.MaxOut) remove = true;
				if (b.MaxIn != 0 && link.Destination.IncomingLinks.Count > b.MaxIn) remove = true;
				if (remove) {
					diagram.Links.Remove(link);
					UpdateConnectionLimits(link.Origin);
					UpdateConnectionLimits(link.Destination);
				}
			}

		}
		//Diagram ----------------------------------
		private void LayoutModel(TModel m) {
			// Rebuilds the whole diagram from the model; any nodes already on the diagram are
			// discarded.
			if (m == null) return;
			diagram.ClearAll();
			foreach (TObject obj in m.Objects.Values) {
				if(obj as TSystem != null) continue;
				AddNode(obj);
			}
			// Links are resolved by object name, so the nodes must exist first and their Ids must
			// equal those names.
			foreach (Link link in m.Links) AddLink(link.source.Name, link.target.Name);
			GridLayout tlay = new GridLayout();

			tlay.GridSize = 50f;
				tlay.Arrange(diagram);
			// One segment per link gives straight connectors after the grid arrangement, and the
			// diagram is then shrunk to its items with no margin.
			foreach (DiagramLink link in diagram.Links) link.SegmentCount = 1;
			diagram.ResizeToFitItems(0f);
		}

		private void AddNode(TObject s) {
			if (s == null) return;
			// New nodes start as 25 by 25 at (5, 5). CreateObjectAt moves them afterwards, and
			// LayoutModel arranges them on its grid.
			ShapeNode node = (ShapeNode)diagram.Factory.CreateShapeNode(5F, 5F, 25F, 25F);
			node.Shape = GetShapeFor(s);
			node.Id = s.Name;
			node.Tag = s;
			node.PolygonalTextLayout = true;
			node.EnableStyledText = true;
			node.Font = new Font("Arial", 8);
			// The bottom label must come before the top label and the caption, as explained at
			// CreateBottomLabel.
			CreateBottomLabel(node);
			CreateTopLabel(node);
			UpdateNodeLabel(node);
		
			SetNodeColor(node, Settings.Default.ObjectColor);
			diagram.Nodes.Add(node);
		}

		private void AddLink(string origin, string destination) {
			// Both names must resolve to existing nodes. The link gets its arrows, labels and
			// limits before its default color.
			ShapeNode a = (ShapeNode)diagram.FindNodeById(origin);
			ShapeNode b = (ShapeNode)diagram.FindNodeById(destination);
			DiagramLink link = new DiagramLink(diagram, a, b);
			InitializeLink(link);
			ApplyDefaultLinkStyle(link);
			diagram.Links.Add(link);
		}

		private void CreateObjectAt(string name, string className, float x, float y) {
			// If the composed name does not resolve, Type.GetType returns null and
			// Activator.CreateInstance throws.
			string type = Edsim.Classes.Get.fullName + className + Edsim.Classes.Get.nameSpace;
			Type t = Type.GetType(type);
			TObject tObject = (TObject)Activator.CreateInstance(t);
			tObject.Name = name;
			AddNode(tObject);
			DiagramNode node = diagram.FindNodeById(name);
			// Only the position changes; the default size from AddNode is kept.
			node.Bounds = new RectangleF(x, y, node.Bounds.Width, node.Bounds.Height);
		}

		private void LinkNodes(string origin, string destination) {
			AddLink(origin,destination);
		}

		private void RemoveNode(string name) {
			ShapeNode node = (ShapeNode)diagram.FindNodeById(name);
			// Label nodes are removed together with the node through the group's AutoDeleteItems.
			if (node != null) diagram.Nodes.Remove(node);
		}

		/// <summary>
		/// Checks run in order and the first match wins, so a type matching several checks gets the
		/// earliest shape. Unmatched objects fall back to Shape.Image.
		/// </summary>
		private MindFusion.Diagramming.Shape GetShapeFor(TObject s) {
			if(s==null)return null;
			if (s as TPeripheral != null)return MindFusion.Diagramming.Shape.FromId("app.clip_art_halftone.peripheral");
			if (s as TSink != null) return MindFusion.Diagramming.Shape.FromId("app.clip_art_halftone.sink");
			if (s as TVirtualLinked != null) return MindFusion.Diagramming.Shape.FromId("app.clip_art_halftone.VirtualLinked");
			if (s as BCompartment != null) return MindFusion.Diagramming.Shape.FromId("app.clip_art_halftone.pool");
			if (s as BInput != null) return MindFusion.Diagramming.Shape.FromId("app.clip_art_halftone.sourceOfflow");
			if (s as BOutput != null) return MindFusion.Diagramming.Shape.FromId("app.clip_art_halftone.tankOfflow");
			if (s as BTransfer != null) return MindFusion.Diagramming.Shape.FromId("app.clip_art_halftone.transfer");
			if (s as BEffect != null) return MindFusion.Diagramming.Shape.FromId("app.clip_art_halftone.effect");
			if (s as BTool != null) return MindFusion.Diagramming.Shape.FromId("app.clip_art_halftone.tool");
			if (s as BPatient != null) return MindFusion.Diagramming.Shape.FromId("app.clip_art_halftone.physiology");
			return MindFusion.Diagramming.Shape.Image;
		}
	}
}
