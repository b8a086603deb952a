using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using global::Sysatro.Edsim.ModLib;
using global::Sysatro.Edsim.ModObj;
using MindFusion.Diagramming;

namespace Sysatro.Edsim
{
    /// <summary>
    /// Model project for all MDiMain related events.
    /// </summary>
    public partial class MainForm : Form
    {

        /// <summary>
        ///  Drag And Drop node to plan object handler.
        /// </summary>
        private void CreateObjectNode(object sender /*Diagram*/,
                                  NodeEventArgs e)
        {
            String id;
            ShapeNode di;                            // DI - diagram Item
            TObject  no;                             // NO - new object

            di = (ShapeNode)e.Node;                  // type cast
            di.PolygonalTextLayout = true;        // line per row
            di.EnableStyledText    = true;           // allow format
            di.Font                = new System.Drawing.Font("Arial", 8);
            RectangleF si = di.GetBounds();
            // The node is centred on the drop point: the bounds start at the drop position, so the
            // top-left moves back by half the size, e.g. a 25x25 node dropped at (100,100) ends
            // with its corner at (87.5,87.5).
            di.Move(si.X - si.Width / 2F, si.Y - si.Height / 2F);
            CreateBottomLabel(di);
            CreateTopLabel(di);
                switch (di.Shape.Id)              // map node to object
            {
            default:
                // Any shape without a known id becomes a compartment; once a BCompartment node
                // exists, further ones become peripherals, so only the first such drop yields a
                // TCompartment.
                if (diagram.Nodes.Count(nd => nd.Tag is BCompartment) > 0) {
                    no = new TPeripheral();         // peripheral node is think to create
                } else no = new TCompartment();     // compartment new node available
                    break;
            case "InheritanceIcon":                 // distinction by id/name
                no = new TElimination();
                    break;
            case "LocatorIcon":
                no = new TTransport();
                    break;
            case "RegulatorIcon":
                no = new TSigmoid();
                    break;
            case "CompartmentIcon":
                no = new TPatient();                    // thus Patient attributes
                    break;
                case "UnknownIcon":
                    no = new TReference();
                    // widen shape
                    di.Resize(si.Width * 1.2f, si.Height);
                    break;
            case "DeviceIcon":
                no = new TInjection();
                    // Only the first input node in the model gets a default unit event; later
                    // injections start without one.
                    if (diagram.Nodes.Count(nd => nd.Tag is TInput) == 0) {
                        no.AddUnitEvent(100, 0, 0, 8, 10, 0); // thus one event with D=8
                    }                               // at the first input in the model
                    break;
                }

                // The identity is built after the object type is fixed, because its prefix depends
                // on the object's base class.
                id = GenerateNodeId(no);            // build default identity for view
               no.Name     = id;
                ApplySubstanceFromNode(no);

                // The view id and the model name share one value so the node and its object can be
                // found by either.
                e.Node.Id             = id;             // set node identity - view
                e.Node.Tag            = no;             // cross reference model object
                // The shape is replaced to match the object type, so the dropped icon is only a
                // choice of kind.
                di.Shape              = GetShapeFor(no);
                // Initialization rebuilds the model from the diagram, so the Tag must already be
                // set for the new object to be part of it.
                InitializeObject     (no);
                UpdateNodeLabel      (di, false);
                SetNodeColor         (di, global::Edsim.Properties.Settings.Default.ObjectColor);
            UpdateMenuState(false);
            // Clearing the selection before selecting the new node makes it the only selected
            // node.
            diagram  .Selection.Clear();                                     // deselect 
            e.Node   .Selected = true;                                       // ... (new) node
        }


        /// <summary>
        /// Remove the model object of a deleted node and select the last remaining object node.
        /// </summary>
        private void DeleteObjectNode(object sender /*Plan*/,
                    NodeEventArgs e)
        {
            if (e.Node.Tag is TObject) {
                TObject o = (TObject) e.Node.Tag;
                // References to the deleted object are rebound before another node is selected,
                // since selecting raises the property display for the remaining object.
                RebindObjectReferences(o, true, true);
                // Walks from the newest node so the most recently added object node is selected;
                // non-object nodes are skipped and nothing is selected if none remains.
                foreach (DiagramNode tnode in diagram.Nodes.Reverse()) {
                    if (tnode.Tag is TObject) {
                        tnode.Selected = true; break;
                    }
                }
                // The name is removed from both correlation tables so no stale key points to the
                // deleted object.
                modelInfo.DeleteCorrelationKey(o.Name, modelInfo.Corr);  // keep symbole table 
                modelInfo.DeleteCorrelationKey(o.Name, modelInfo.Porr);
            }
        }


        /// <summary>
        /// Show the properties of the selected node object and mark the compatible link targets.
        /// </summary>
        private void ShowNodeProperties(object sender /*Plan*/,
                    NodeEventArgs e)
        {
        if ((e.Node.Tag != null)) {
                TObject o = (TObject) e.Node.Tag;
                // Only parameters with a scaler or covariate symbol are offered as buttons, at
                // most the first three.
                var parameters = new List<TSymbol>(o.Symbols.Values.Where(s => s is TParameter &&
                    ((s as TParameter).ScalerSymbol != null || (s as TParameter).CovarSymbol != null)).ToList());
                firstSymbolButton.Text = secondSymbolButton.Text = rulerToggleButton.Text = "";
                firstSymbolButton.Tag = secondSymbolButton.Tag = rulerToggleButton.Tag = "";
                if (parameters.Count > 0) {
firstSymbolButton.Tag  = parameters[0].Name;
                    // Names shorter than three characters are shown as they are; longer ones get a
                    // generic caption, and the first reads "Shift" when it is the only parameter
                    // and "Slope" otherwise.
                    firstSymbolButton.Text = parameters[0].Name.Length < 3 ? parameters[0].Name :
                        (parameters.Count == 1 ? "Shift"    : "Slope" );
                } if (parameters.Count > 1) {
                    secondSymbolButton.Tag  = parameters[1].Name;
                    secondSymbolButton.Text = parameters[1].Name.Length < 3 ? parameters[1].Name : "Offset";
                } if (parameters.Count > 2) {
                    rulerToggleButton.Tag  = parameters[2].Name;
                    rulerToggleButton.Text = parameters[2].Name.Length < 3 ? parameters[2].Name : "Value";
                } firstSymbolButton.Visible = firstSymbolButton.Text != "";
  secondSymbolButton.Visible = secondSymbolButton.Text != "";
   rulerToggleButton.Visible = rulerToggleButton.Text != "";

                List<Type> types = Inventory.TypeList(o);       // actual  check
                shapeTypeBox.Items.Clear();                  // clear list
                // While covariateButton has no Tag, only types whose name starts with "Loc" are
                // listed.
                foreach (Type type in types) { if (covariateButton.Tag != null ||
                    type.Name.StartsWith("Loc")) shapeTypeBox.Items.Add(type.Name);
                }
                // The Tag is set around the assignment to mark the change as programmatic; it is
                // cleared right after so user edits are handled normally again.
                nameBox.Tag= 1;                   // set label true
                nameBox.Text  = o.Name;              // Get current Identity
                nameBox.Tag= null;                   // reset  label

                // Same guard as for the name box, so selecting the current type is not treated as
                // a type change.
                shapeTypeBox.Tag = 1;                     // set selected type
                shapeTypeBox.SelectedItem = o.GetType().Name;  // thus match name
                shapeTypeBox.Tag = null;                 // reset

                ShapeNode n   = (ShapeNode)e.Node;
                chartAuxButton.Checked = n.Image != null;
            ApplyObjectChanges(o);
            ShowObject(o);
            guiState.MenuState("DiagramFirstRun"  , true , false);
            guiState.MenuState("DiagramRunModel"    , true  , false);
            guiState.MenuState("DiagramEditSequelae", true  , false);
            guiState.MenuState("BtToolrDeleteNode", false   , false);
 // The delete button is enabled only for a transport node without outgoing links.
 if (TObject.TypeOf(o, new[] {typeof (TTransport)}) &&
                0 == e.Node.OutgoingLinks.Count) {
                guiState.MenuState("BtToolrDeleteNode", true, false);
            }
            MarkNodesWithoutLink(e.Node);

            // Nodes that are compatible and not yet linked in either direction are outlined red as
            // link targets.
            if (e.Node.AllowOutgoingLinks) { var tnodes = from
                tnode in diagram.Nodes where tnode.Tag is TObject && tnode != e.Node && tnode.AllowIncomingLinks select tnode;
                foreach (DiagramNode tnode in tnodes) { var u =(TObject)tnode.Tag;
                    if (TModel.isCompatible(o, u)) {
                        if (n.OutgoingLinks.FirstOrDefault(p => (TObject)p.Destination.Tag == u) == null
                        && n.IncomingLinks.FirstOrDefault(p => (TObject)p.Origin     .Tag == u) == null)
                            tnode.Pen = new MindFusion.Drawing.Pen(Color.Red, 0.5f);  
                    }
                }
            }
        }
       // The export menus are enabled even when the node has no object.
       guiState.MenuState("DiagramExportCsv" , true, false);
       guiState.MenuState("DiagramExportSheet", true, false);
       if (!diagramSplit.Panel2Collapsed)
           ActiveControl = workbookView ;
        }


        /// <summary>
        /// Reset the property pane when an object node is deselected.
        /// </summary>
        private void ClearNodeSelection(object sender /*Plan*/,
                      NodeEventArgs e)
        {
                nameBox.Text = "";                   // reset edited pane
                shapeTypeBox.Items.Clear();
                guiState.MenuState("DiagramFirstRun"    ,   false, false);
                guiState.MenuState("DiagramExportCsv"   ,   false, false);
                guiState.MenuState("DiagramExportSheet" ,   false, false);
                guiState.MenuState("DiagramRunModel"    ,   false, false);
                guiState.MenuState("DiagramEditSequelae",   false, false);
   chartAuxButton.Checked = false;
                firstSymbolButton.Visible = secondSymbolButton.Visible = false;
  firstSymbolButton.Checked = secondSymbolButton.Checked = false;

                // Sheets and marks are reset only for object nodes.
                if (e.Node.Tag != null) {
                    TObject o = (TObject) e.Node.Tag;
                    ClearAllSheets();
                    MarkNodesWithoutLink(null);
                }
        }


        /// <summary>
        /// Show the node menu matching the object kind on a right click.
        /// </summary>
        private void ShowNodeContextMenu(object sender /*Plan*/,
                      NodeEventArgs e)
        {
            if (e.MouseButton == MouseButton.Right) {
                if      (e.Node.Tag is TCompartment) RebuildNodeMenu(Inventory.Compartments);
                else if (e.Node.Tag is BInput)       RebuildNodeMenu(Inventory.Inputs);
                else if (e.Node.Tag is BOutput)      RebuildNodeMenu(Inventory.Outputs);
                else if (e.Node.Tag is BTransfer)    RebuildNodeMenu(Inventory.Transfers);
                else if (e.Node.Tag is BEffect)      RebuildNodeMenu(Inventory.Effects);
                else if (e.Node.Tag is BTool)        RebuildNodeMenu(Inventory.Tools);
                else if (e.Node.Tag is BPatient)     RebuildNodeMenu(Inventory.Patients);
                // The menu opens at the cursor even when no object kind matched, showing its
                // previous contents.
                gridContextMenu.Show(System.Windows.Forms.Cursor.Position);
            }
        }


        /// <summary>
        /// Show the add menu on a right click on the canvas.
        /// </summary>
        private void ShowCanvasContextMenu(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right) {
                addMenu.Show(System.Windows.Forms.Cursor.Position);
            }
        }


        /// <summary>
        /// Toggle the grid pane and show the current model object.
        /// </summary>
        private void OnModelRefreshed(object sender, NodeEventArgs e)
        {
            ToggleSplitPanel(diagramSplit, backButton, null);
            if (!diagramSplit.Panel2Collapsed)
                ActiveControl = workbookView;
            ApplyObjectChanges(modelInfo.Object);
            ShowObject(modelInfo.Object);
        }


        private void OnDiagramEvent(object sender, DiagramEventArgs e)
        {
        }


        /// <summary>
        /// Toggle the grid pane back from the diagram.
        /// </summary>
        private void ReturnToEditor(object sender, DiagramEventArgs e)
        {
            ToggleSplitPanel(diagramSplit, backButton, null);
            if (!diagramSplit.Panel2Collapsed)
                ActiveControl = workbookView;
        }


        private void OnLinkChanged(object sender, LinkEventArgs e)
        {
        }


        /// <summary>
        /// Refuse a link that reverses an existing one or joins incompatible objects.
        /// </summary>
        private void OnLinkCreating(object sender, LinkValidationEventArgs e)
        {
            if (e.Origin.Tag != null && e.Destination.Tag != null) {
                TObject o = (TObject) e.Origin.Tag;
                TObject u = (TObject) e.Destination.Tag;
                // A link is refused when the destination already links to the origin, so two nodes
                // are never joined both ways.
                if (e.Origin.IncomingLinks.Any(l => l.Origin == e.Destination)) e.Cancel = true;
                // Incompatible pairs are refused as well; either rule alone cancels the link.
                if (!TModel.isCompatible(o, u)) e.Cancel = true;
            }
        }


        /// <summary>
        /// Set up a newly created link.
        /// </summary>
        private void OnLinkCreated(object sender, LinkEventArgs e)
        {
            InitializeLink(e.Link);
            ApplyDefaultLinkStyle(e.Link);
        }


        /// <summary>
        /// Disconnect the model objects of a removed link.
        /// </summary>
        private void DisconnectLinkedObjects(object sender, LinkEventArgs e)
        {
            // Each side is disconnected only if it has an object; the other side may be passed as
            // null.
            if (e.Link.Origin.Tag != null)
                ((TObject) e.Link.Origin.Tag).Disconnect((TObject) e.Link.Destination.Tag);
            if (e.Link.Destination.Tag != null)
                ((TObject) e.Link.Destination.Tag).Disconnect((TObject) e.Link.Origin.Tag);
            // Limits are refreshed on both ends after the objects are disconnected so counts match
            // the model.
            UpdateConnectionLimits(e.Link.Origin);
            UpdateConnectionLimits(e.Link.Destination);
        }


        private void OnLinkSelected(object sender, LinkEventArgs e)
        {
            guiState.MenuState("DiagramExportCsv", true, false);
        }


        private void DisableLinkMenu(object sender, LinkEventArgs e)
        {
            guiState.MenuState("DiagramExportCsv", false, false);
        }


        /// <summary>
        /// Make a validated link static and reopen the connection points of its nodes.
        /// </summary>
        private void OnLinkValidated(object sender,
                    MindFusion.Diagramming.LinkValidationEventArgs e)
        {
        // A validated link is made static, and both nodes accept further links again.
        e.Link.Dynamic = false;
           if (e.Link.Origin != null)      e.Link.Origin     .AllowOutgoingLinks = true;
           if (e.Link.Destination != null) e.Link.Destination.AllowIncomingLinks = true;
        }


        private void OnLinkMoved(object sender, LinkEventArgs e)
        {
            if (e.Link.Origin != null)      UpdateConnectionLimits(e.Link.Origin);
            if (e.Link.Destination != null) UpdateConnectionLimits(e.Link.Destination);
        }


        private void OnLinkReattached(object sender, LinkEventArgs e)
        {
            if (e.Link.Origin != null)      UpdateConnectionLimits(e.Link.Origin);
            if (e.Link.Destination != null) UpdateConnectionLimits(e.Link.Destination);
        }


        /// <summary>
        /// Zoom the diagram view by the mouse wheel.
        /// </summary>
        private void OnCanvasMouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Delta > 0) diagramView.ZoomIn(); else diagramView.ZoomOut();
        }


        /// <summary>
        /// Place a shape chosen from the menu and select its type in the type list.
        /// </summary>
        private void PlaceShapeFromMenu(string typeName, string shapeName)
        {
            if (shapeName != null)
                CreateShapeAtMenu(Localization.StringLookup.iCLF7NRJcZ(17202) + shapeName);
            int index = shapeTypeBox.Items.IndexOf(typeName);
            // The type is selected only if it is in the list for the current node.
            if (index >= 0) shapeTypeBox.SelectedIndex = index;
        }


        /// <summary>
        /// Create a node of the given shape at the position of the add menu.
        /// </summary>
        private void CreateShapeAtMenu(string id)
        {
            // The menu is hidden first; its top-left corner still gives the position of the new
            // node in document units.
            addMenu.Hide();

            Shape        shape  = Shape.FromId(id);
            SizeF        s      = new SizeF (25, 25);                          // default drag size
            PointF       p      = diagramView.ClientToDoc(diagramView.PointToClient(new Point(addMenu.Left, addMenu.Top)));

            ShapeNode    node   = diagram.Factory.CreateShapeNode(p, s, shape);       // new node
  // The handler is called directly because a node made by the factory here does not come through
  // the drop event.
  CreateObjectNode(diagram, new NodeEventArgs (node));           // shape node to diagram plan element
        }         


        /// <summary>
        /// Clear all node marks and mark the compatible, not yet linked targets of the given node.
        /// </summary>
        private void MarkNodesWithoutLink(DiagramNode node)
        {
            foreach (DiagramNode n in diagram.Nodes) {
                // All marks are cleared first; with a null node only this reset runs.
                n.Pen = null;
                if (n.SubordinateGroup != null && n.SubordinateGroup.AttachedNodes.Count > 1) {
                    // The second attached node of a group holds the decoration text, which is
                    // cleared as well.
                    ShapeNode  dec = (ShapeNode) n.SubordinateGroup.AttachedNodes[1];
                    dec.Text       = null;
                }
            }

            if (node != null) {   if (node.AllowOutgoingLinks) { var tnodes = from
                    tnode in diagram.Nodes where tnode.Tag is TObject && tnode != node && tnode.AllowIncomingLinks select tnode;
                    foreach (DiagramNode tnode in tnodes) {
                        var o = (TObject) node .Tag;
                        var u = (TObject) tnode.Tag;

                        if (TModel.isCompatible(o, u)) {
                            if (node.OutgoingLinks.FirstOrDefault(p => (TObject) p.Destination.Tag == u) == null
                            && node.IncomingLinks.FirstOrDefault(p => (TObject) p.Origin     .Tag == u) == null)
                                tnode.Pen = new MindFusion.Drawing.Pen(System.Drawing.Color.Red, 0.5f);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Initialize the object parameters, rebuilding the model before and after.
        /// </summary>
        private void InitializeObject(TObject o)
        {
            // The model is built before Init so the object sees its neighbours, and again
            // afterwards to take its new parameters.
            BuildModelFromDiagram();
            // A failing Init is ignored so the node is still placed.
            try         {  o.Init();                } catch
            {
            }
            BuildModelFromDiagram();
        }


        /// <summary>
        /// Build a default identity for the view component of the specified object driven by the model. Details not part of the model.  
        /// </summary>
        private string GenerateNodeId(TObject o)
        {
    // Objects that match no base class get the compartment prefix.
    string           s ="Bed";
              if (o is BCompartment)   s ="Bed" ;
              else if (o is BInput)    s ="Gen" ;
              else if (o is BOutput)   s ="Out" ;
              else if (o is BTransfer) s ="Loc" ;
              else if (o is BEffect)   s ="Inh" ;
              else if (o is BTool)     s ="Sen" ;
              else if (o is BPatient)  s ="SM4";
            int      n =1; string nodeid = "";
            // Numbers count up from 1 until the id is free, e.g. "Bed1", then "Bed2" if "Bed1" is
            // taken; gaps left by deleted nodes are reused.
            do {     nodeid = s +(n++).ToString("0")   ;  // plan unique node identity
            } while (diagram.FindNodeById(nodeid) != null);   return nodeid;
        }


    }
}
