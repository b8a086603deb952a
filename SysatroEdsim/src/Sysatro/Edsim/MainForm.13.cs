/*
 * Handles the diagram editor's node, link, mouse and menu events and keeps each node's model
 * object in step with the diagram. Every modelled node carries a TObject in its Tag. The handlers
 * keep that object's connections, the name and type controls, menu states and the sheet binding
 * consistent with what is drawn. Creating a node picks an object class from the shape id, gives it
 * a unique id, may copy a substance from a selected neighbour, then initializes it. Replacing a
 * node's type disconnects the old object, builds a new one by reflection, carries over events and
 * matching symbols, and revalidates the links. InitializeObject rebuilds the work model both
 * before and after the object's Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Edsim.Properties;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using MindFusion.Diagramming;
using MindFusion.Diagramming.Export.Wmf;
using MindFusion.Diagramming.Export.Pdf;
using MindFusion.Diagramming.Export.Visio;

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModObj;
using SDColor = System.Drawing.Color;

namespace Sysatro.Edsim
{
    public partial class MainForm : Form
    {
        #region Buttons and Menus
        //----[EVENT CATCHER]----------------------------------------
        private void ReplaceNodeType(Object sender, EventArgs e)
        {
            // Senders with a non-null OwnerItem are ignored. The handler also needs a tagged
            // active item and a chosen type name.
            if(ReflectionHelper.GetProperty(sender, "OwnerItem") != null) return;
            if(diagram.ActiveItem == null) return;
            if(diagram.ActiveItem.Tag == null) return;
            if(typeComboBox2.SelectedItem == null) return;

            // The casts assume the active item is a ShapeNode whose tag is a TObject.
            ShapeNode n = (ShapeNode)diagram.ActiveItem;
            TObject o = (TObject)(n.Tag);
            // Connections are broken in both directions for every incoming and outgoing link, so
            // neighbours keep no reference to the old object. The diagram links stay and are
            // revalidated once the new object is in place.
            foreach (DiagramLink link in n.IncomingLinks)
            {
                o.Disconnect((TObject)(link.Origin.Tag));
                ((TObject)(link.Origin.Tag)).Disconnect(o);
            }
            foreach (DiagramLink link in n.OutgoingLinks)
            {
                o.Disconnect((TObject)(link.Destination.Tag));
                ((TObject)(link.Destination.Tag)).Disconnect(o);
            }
            string t = typeComboBox2.SelectedItem.ToString();
            // The class is resolved by name: a selected text "Foo" becomes
            // Sysatro.Edsim.ModObj.TFoo in assembly Edsim.
            string qq = "Sysatro.Edsim.ModObj.T" + t + ", Edsim";
            Type q = Type.GetType(qq);
            TObject d = (TObject)Activator.CreateInstance(q);
            // The new object takes its name from the name box rather than from the old object.
            d.Name = nameTextBox.Text;
            n.Tag = d;
            n.Shape = GetShapeForObject(d);
            // A fresh TSubstance is built with the same name and molecular weight, so the two
            // objects do not share one instance.
            if (o.Substance != null) d.Substance = new TSubstance(o.Substance.Name, o.Substance.MolWeight);
            InitializeObject(d);

            // Events carry over only when both objects have events and their first TEvtConstant
            // symbols have the same name. Each copied event is re-added with 0.0 as its final
            // argument.
            if ((d.hasEvents == true) && (o.hasEvents == true))
            {
                TEvtConstant e0 = (TEvtConstant)d.Symbols.Values.FirstOrDefault(v => v is TEvtConstant);
                TEvtConstant e1 = (TEvtConstant)o.Symbols.Values.FirstOrDefault(v => v is TEvtConstant);
                if ((e0 != null) && (e1 != null))
                {
                    string eName0 = e0.Name;
                    string eName1 = e1.Name;
                    if (eName0 == eName1)
                    {                                   
                        foreach (TEvent evt in o.Events)                                 
                            d.AddUnitEvent(evt.Eval, evt.Tnul, evt.Tdur, evt.Tint, evt.Nevt, 0.0);
                    }
                }
            }

            // For each old symbol whose name also exists on the new object, Value and PopValue
            // copy only when the classes match exactly. Observed and Axis copy whenever both
            // symbols are TVariable.
            foreach (TSymbol s in o.Symbols.Values) // Property transfer
            {
                if ((d.Symbols.ContainsKey(s.Name) == true))
                {
                    if (s.GetType().Equals(d.Symbols[s.Name].GetType()))
                    {
                        d.Symbols[s.Name].Value = s.Value;
                        d.Symbols[s.Name].PopValue = s.PopValue;
                    }
                    if ((s is TVariable) && (d.Symbols[s.Name] is TVariable))
                    {
                        ((TVariable)d.Symbols[s.Name]).Observed = ((TVariable)s).Observed;
                        ((TVariable)d.Symbols[s.Name]).Axis = ((TVariable)s).Axis;
                    }
                }
            }
            // Display, links, permissions and sheet are refreshed for the new object. Delete is
            // switched off, and Proliferate is enabled only for a BTransfer with no outgoing
            // links.
            UpdateNodeText(n, false);
            ApplyNodeColor(n, Settings.Default.ObjectColor);
            ValidateLinks(n.IncomingLinks);
            ValidateLinks(n.OutgoingLinks);
            UpdateNodeLinkPermissions(n);
            EnableObject(d, false, false);
            BindObjectToSheet(d);
            guiState.MenuState("Delete", false, false);
            if ((TObject.TypeOf(d, typeof(BTransfer)) == true) && (n.OutgoingLinks.Count == 0)) guiState.MenuState("Proliferate", true, false);
        }
        //----[EVENT CATCHER]----------------------------------------
        private void NoOpHandler(Object sender, EventArgs e)
        {
        }
        //----[EVENT CATCHER]----------------------------------------
        private void OnNodeCreated(object sender, NodeEventArgs e)
        {
            Sysatro.Edsim.ModLib.TObject c;
            ShapeNode n = (ShapeNode)e.Node;
            n.PolygonalTextLayout = true;
            n.EnableStyledText = true;
            n.Font = new System.Drawing.Font("Tahoma",8);
            // The bounds are shifted by half their size, so the node is centred on the drop point.
            // Bounds at (100,50) with size 20x10 move to (90,45).
            System.Drawing.RectangleF r = n.GetBounds();
            n.Move(r.X - r.Width / 2, r.Y - r.Height / 2);
            CreateLabelOverlay(n);
            // The shape id chooses the model class. The new node's tag is still unset here, so it
            // never counts itself in the TObject node counts below.
            switch (n.Shape.Id)
            {
                case "Elimination":
                    c = new TElimination();
                    break;
                case "Transport":
                    c = new TTransport();
                    break;
                case "Sigmoid":
                    c = new TSigmoid();
                    break;
                case "Patient":
                    c = new TPatient();
                    break;
                case "Reference":
                    c = new TReference();
                    // Reference nodes are widened by 20 percent and keep their height.
                    n.Resize(r.Width * 1.2f, r.Height);
                    break;
                case "Injection":
                    c = new TInjection();
                    // Only the first modelled node, if it is an Injection, gets a default unit
                    // event.
                    if (diagram.Nodes.Count(obj => obj.Tag is TObject) == 0) c.AddUnitEvent(100, 0, 0, 8, 10, 0);
                    break;
                default:
                    // An unknown shape becomes TCompartment in an empty model and TPeripheral once
                    // any TObject node exists.
                    if (diagram.Nodes.Count(obj => obj.Tag is TObject) > 0) c = new TPeripheral();
                    else c = new TCompartment();
                    break;
            }
            // The generated id serves as both the object's name and the node's Id. The substance
            // is copied before Init runs.
            string m = GenerateNodeId(c);
            c.Name = m;
            CopySubstanceFromNeighbor(c);
            e.Node.Id = m;
            e.Node.Tag = c;
            n.Shape = GetShapeForObject(c);
            InitializeObject(c);
            UpdateNodeText(n, false);
            ApplyNodeColor(n, Settings.Default.ObjectColor);
            UpdateMenuStates(false);
            // Clearing the selection first leaves the new node as the only selected item.
            diagram.Selection.Clear();
            e.Node.Selected = true;
        }
        //----[EVENT CATCHER]----------------------------------------
        private void OnNodeUnselected(object sender, NodeEventArgs e)
        {
            // When a node holding a TObject loses selection, its object is re-enabled. The
            // modelled node nearest the end of the node collection is then selected.
            if(e.Node.Tag is Sysatro.Edsim.ModLib.TObject)
            {
                TObject o = (TObject)e.Node.Tag;
                EnableObject(o, true, true);
                foreach (DiagramNode i in diagram.Nodes.Reverse())
                    if (i.Tag is TObject) { i.Selected = true; break; }
            }
        }
        //----[EVENT CATCHER]----------------------------------------
        private void OnNodeSelected(object sender, NodeEventArgs e)
        {
            if(e.Node.Tag != null)
            {
                TObject o = (TObject)e.Node.Tag;
                // The type box lists the names of the types that Inventory.TypeList returns for
                // this object.
                List<Type> l = Inventory.TypeList(o);
                typeComboBox2.Items.Clear();
                foreach (Type t in l) typeComboBox2.Items.Add(t.Name);

                // Tag is 1 only while these controls are filled in code and null otherwise. This
                // marks the change as programmatic.
                nameTextBox.Tag = 1;
                nameTextBox.Text = o.Name;
                nameTextBox.Tag = null;

                typeComboBox2.Tag = 1;
                typeComboBox2.SelectedItem = o.GetType().Name;
                typeComboBox2.Tag = null; 
                
                ShapeNode n = (ShapeNode)e.Node;
                // The image button reflects whether the node currently shows an image.
                imageButton.Checked = !(n.Image == null);

                RefreshObject(o);
                BindObjectToSheet(o);
                guiState.MenuState("CopyUX", true, false);
                guiState.MenuState("PasteUX", true, false);
                guiState.MenuState("GraphNode", true, false);
                guiState.MenuState("Observe", false, false);
                if ((TObject.TypeOf(o,typeof(BTransfer)) == true) && (e.Node.OutgoingLinks.Count == 0)) guiState.MenuState("Proliferate", true, false);
            }
            guiState.MenuState("LockUX", true, false);
            guiState.MenuState("UnlockUX", true, false);
            // Focus moves to the workbook view only while the sheet panel is shown.
            if (ModelSplit.Panel2Collapsed == false) ActiveControl=workbookView;
        }
        //----[EVENT CATCHER]----------------------------------------
        private void OnNodeDeselected(object sender, NodeEventArgs e)
        {
            nameTextBox.Text = "";
            typeComboBox2.Items.Clear();
            guiState.MenuState("CopyUX", false, false);
            guiState.MenuState("PasteUX", false, false);
            guiState.MenuState("Observe",false, false);
            guiState.MenuState("GraphNode",false, false);
            guiState.MenuState("Proliferate",	false, false);
            imageButton.Checked = false;
            // The worksheet is reset only for tagged nodes. The controls and menus above are
            // cleared for any node.
            if (e.Node.Tag != null)
            {
                TObject o = (TObject)e.Node.Tag;
                ResetWorksheet();
            }
        }
            //----[EVENT CATCHER]----------------------------------------
        private void OnNodeMouseUp(object sender, NodeEventArgs e)
        {
            // A right mouse button release opens the context menu at the cursor.
            if(e.MouseButton == MouseButtons.Right)
                contextMenu.Show(System.Windows.Forms.Cursor.Position);
        }
        //----[EVENT CATCHER]----------------------------------------
        private void OnEditObjectRequested(object sender, NodeEventArgs e)
        {
            // Double-editing binds the model-level object from modelInfo, not the clicked node's
            // object.
            ToggleSplitPanel(ModelSplit, ModelSaveButton, null);
            if (ModelSplit.Panel2Collapsed == false) this.ActiveControl=workbookView;
            RefreshObject(modelInfo.Object);
            BindObjectToSheet(modelInfo.Object);
        }
            //----[EVENT CATCHER]----------------------------------------
        private void OnDiagramEventNoop(object sender, DiagramEventArgs e)
        {
        }
        //----[EVENT CATCHER]----------------------------------------
        private void OnDiagramClicked(object sender, DiagramEventArgs e)
        {
            ToggleSplitPanel(ModelSplit, ModelSaveButton, null);
            if (ModelSplit.Panel2Collapsed == false) this.ActiveControl=workbookView;
        }
        //----[EVENT CATCHER]----------------------------------------
        private void OnLinkEventNoop(object sender, LinkEventArgs e)
        {
        }
        //----[EVENT CATCHER]----------------------------------------
        private void OnLinkValidating(object sender, LinkValidationEventArgs e)
        {
            Sysatro.Edsim.ModLib.TObject o, d;

            // Validation applies only between two tagged nodes. A link is refused when one already
            // runs from destination to origin, or when TModel.isCompatible rejects the pair. For
            // example, if I01→U01 exists, U01→I01 is cancelled.
            if ((e.Origin.Tag != null) && (e.Destination.Tag != null))
            {
                o = (TObject)e.Origin.Tag;
                d = (TObject)e.Destination.Tag;
                if (e.Origin.IncomingLinks.Any(l => l.Origin == e.Destination)) e.Cancel = true;

                if (TModel.isCompatible(o, d) == false) e.Cancel = true;
            }
        }
        //----[EVENT CATCHER]----------------------------------------
        private void OnLinkCreated(object sender, LinkEventArgs e)
        {
            // A new link is first initialized and then styled.
            InitializeLink(e.Link);
            ApplyLinkStyle(e.Link);
        }
        //----[EVENT CATCHER]----------------------------------------
        private void OnLinkDeleted(object sender, LinkEventArgs e)
        {
            // Each end disconnects from the other only when its own tag is set. Afterwards both
            // ends' link permissions and the equations are rebuilt.
            if(e.Link.Origin.Tag != null) ((TObject)e.Link.Origin.Tag).Disconnect((TObject)e.Link.Destination.Tag);
            if(e.Link.Destination.Tag != null) ((TObject)e.Link.Destination.Tag).Disconnect((TObject)e.Link.Origin.Tag);
            UpdateNodeLinkPermissions(e.Link.Origin);
            UpdateNodeLinkPermissions(e.Link.Destination);
            UpdateEquations();
        }
        //----[EVENT CATCHER]----------------------------------------
        private void OnLinkSelected(object sender, LinkEventArgs e)
        {
            guiState.MenuState("CutUX", true, false);
        }
        //----[EVENT CATCHER]----------------------------------------
        private void OnLinkDeselected(object sender, LinkEventArgs e)
        {
            guiState.MenuState("CutUX", false, false);
        }
        //----[EVENT CATCHER]----------------------------------------
        private void OnMouseWheelZoom(object sender, MouseEventArgs e)
        {
            // A positive wheel delta zooms in, and any other delta, zero included, zooms out.
            if(e.Delta > 0) diagramView.ZoomIn(); else diagramView.ZoomOut();
        }

        #endregion
        #region Object Layout

        //==============[PRIVATE]=================================================
        private void InitializeObject(TObject o)
        {
            // The work model is rebuilt before and after Init. An exception from Init is
            // discarded, so the object is kept in whatever state Init left it.
            BuildWorkModel();
            try
            {
                o.Init();
            }
            catch
            {
            }
            BuildWorkModel();
        }

        //==============[PRIVATE]=================================================
        private string GenerateNodeId(TObject c)
        {
            // The prefix letter comes from the first matching base class in this order, defaulting
            // to U.
            string id = "U";
            if(c is BCompartment) id = "U";
            else if(c is BInput) id = "I";
            else if(c is BOutput) id = "X";
            else if(c is BTransfer) id = "J";
            else if(c is BEffect) id = "W";
            else if(c is BTool) id = "G";
            else if(c is BPatient) id = "P";

            // The counter climbs from 1 until the id is unused and is padded to two digits. With
            // U01 and U02 present, this returns U03; past 99 it yields U100.
            int i = 1;
            bool loop = true;
            string s="";
            while(loop)
            {
                s = id + (i++).ToString("00");
                loop = !(diagram.FindNodeById(s) == null);
            }
            return s;
        }
        //==============[PRIVATE]=================================================
        private void CopySubstanceFromNeighbor(TObject c)
        {
            DiagramNode n = null;
            // The source is the last selected node that holds a TObject whose Inactive status bit
            // is clear.
            List<DiagramNode> l = diagram.Nodes
                .Where(obj => obj.Selected && (obj.Tag is TObject))
                .ToList();
            l = l.Where(obj => (((TObject)obj.Tag).Status & TStatus.Inactive) == 0).ToList();
            n = l.LastOrDefault();

            if (n != null && ((DiagramNode)n).Tag != null)
            {
                TObject o = ((DiagramNode)n).Tag as TObject;
                if ((o != null) && (o.Substance != null))
                {
                    // Fresh instances expose each class's default substance. The copy happens only
                    // when the new class defaults to "U" and the neighbour's class defaults to
                    // "I". The neighbour's current name and weight are used.
                    TObject cTest = (TObject)Activator.CreateInstance(c.GetType());
                    TObject oTest = (TObject)Activator.CreateInstance(o.GetType());
                    if ((cTest.Substance != null) && (cTest.Substance.Name == "U") && (oTest.Substance != null) && (oTest.Substance.Name == "I"))
                        c.Substance = new TSubstance(o.Substance.Name, o.Substance.MolWeight);
                }
            }
        }
        //==============[PRIVATE]=================================================
        private string EvalMacroID()
        {
            // Finds the smallest counter for which no node Id starts with "M", four digits and a
            // dot. With M0001.* ids present, it returns "M0002.", keeping the trailing dot.
            int i = 0;
            string prefix = "";
            DiagramNode o = null;
            do
            {
                i++;
                prefix = "M" + i.ToString("0000") + ".";
                o = diagram.Nodes.FirstOrDefault(
                    p => p.Id != null && p.Id.ToString().StartsWith(prefix));
            }
            while(o != null);
            return prefix;
        }
        #endregion
    }

}
