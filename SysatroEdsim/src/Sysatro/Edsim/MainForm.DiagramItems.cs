/*
 * Sets up the main form's diagram editor on the MindFusion diagram and view, and supplies the
 * commands that act on its nodes. ApplyStartupSettings registers the library license, configures
 * the view and fills the add menu through AddTypeMenuItems. Later commands zoom, lay out, delete,
 * duplicate, relabel and reset nodes. Shape nodes hold their model object (a TObject) in Tag and
 * use that object's name as their Id, so renames and type changes update both, and FindNodeById
 * lookups by object name depend on that pairing. Most menu-driven features run only when their
 * StringLookup.IsSet flag is set.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Localization;

using Sysatro.Dialogs;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModWrk;

using MindFusion.Diagramming;

using Color = System.Drawing.Color;
using Image = System.Drawing.Image;
using Pen = MindFusion.Drawing.Pen;
using SolidBrush = MindFusion.Drawing.SolidBrush;
using Rectangle = System.Drawing.RectangleF;
using LicenseManager = MindFusion.Licensing.LicenseManager;
#endregion

namespace Sysatro.Edsim
{
    public partial class MainForm : System.Windows.Forms.Form {

        /// <summary>
        /// Loads the contextual menu strips (for diagram and individuals)
        /// </summary>
        private void ApplyStartupSettings()
        {
            // The license string comes from the lookup table and is registered before any shape or
            // diagram setup below.
            string kk = StringLookup.Get(16184);
            LicenseManager.AddLicense(kk);
            AddStandardShapes();
            SetBackgroundColor(global::Edsim.Properties.Settings.Default.DesktopColor);
            diagram.Tag = false;
            // Clears node effects and zeroes both shadow offsets, so nodes draw flat.
            diagram.NodeEffects.Clear();
            diagram.ShadowsStyle = 0;
            diagram.ShadowOffsetX = 0f;
            diagram.ShadowOffsetY = 0f;
            // Alt-drag keeps proportions while resizing and Shift shows the magnifier; right-click
            // edits instead of using the default button action.
            diagramView.ModifierKeyActions.Alt = ModifierKeyAction.ConstrainProportional;
            diagramView.ModifierKeyActions.Shift = ModifierKeyAction.Magnifier;
		    // Enlarges the magnifier by half in each direction, truncated by the int cast: a width
		    // of 100 becomes 150, and 75 becomes 112.
		    diagramView.MagnifierWidth = (int)(diagramView.MagnifierWidth * 1.5);
		    diagramView.MagnifierHeight = (int)(diagramView.MagnifierHeight * 1.5);
            diagramView.RightButtonActions = MouseButtonActions.Edit;
            diagramView.MouseWheel += OnCanvasMouseWheel;
            // #2: split links
            diagram.AllowSplitLinks = true;

            // Adds one submenu of creatable types for each of the seven inventory categories; the
            // lookup string supplies the category label.
            AddTypeMenuItems(StringLookup.Get(16468), Inventory.Inputs);
            AddTypeMenuItems(StringLookup.Get(16482), Inventory.Outputs);
            AddTypeMenuItems(StringLookup.Get(16498), Inventory.Compartments);
            AddTypeMenuItems(StringLookup.Get(16524), Inventory.Transfers);
            AddTypeMenuItems(StringLookup.Get(16544), Inventory.Effects);
            AddTypeMenuItems(StringLookup.Get(16560), Inventory.Tools);
            AddTypeMenuItems(StringLookup.Get(16572), Inventory.Patients);
        }

        /// <summary>
        /// Loads the diagram ribbon based upon the object inventory
        /// </summary>
        private void AddTypeMenuItems(string label, List<Type> types)
        {
            // Does nothing unless the lookup flag is set, so the add menu then keeps only its
            // existing items.
            if (StringLookup.IsSet(588))
            {
                // adding custom sub-menu with model types
                var group = (ToolStripMenuItem)addMenu.Items[StringLookup.Get(14486) + label];
                // The target submenu was found by name, as a lookup prefix plus the label, so its
                // name must match the label passed in.
                foreach (var type in types)
                {
                    // Each type is built once only to read its Description for the tooltip; any
                    // type whose construction or cast to TObject throws is skipped silently and
                    // gets no menu item.
                    try
                    {
                        // instantiate each type and make sure it is OK
                        var newObject = (TObject)Activator.CreateInstance(type); 
                        ToolStripMenuItem item = new ToolStripMenuItem(type.Name);
                        item.Name = StringLookup.Get(16590) + type.Name;
                        // The category label is kept in Tag next to the type name, and the click
                        // handler receives the item.
                        item.Tag = label;
                        item.ToolTipText = newObject.Description;
                        item.Click += OnMacroMenuClick;
                        group.DropDownItems.Add(item);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Loads the context menu strip for each object
        /// </summary>
        private void RebuildNodeMenu(List<Type> types)
        {
            // Rebuilds the node context submenu only when its lookup flag is set; otherwise the
            // menu is left unchanged.
            if (StringLookup.IsSet(592))
            {
                // adding custom sub-menu with model types
                var group = (ToolStripMenuItem)gridContextMenu.Items[StringLookup.Get(16600)];
                // Returns quietly when the context menu has no item under that name.
                if (group == null) return;
                // Clears old entries first so repeated rebuilds replace the list rather than
                // append duplicates.
                group.DropDownItems.Clear();
                foreach (var type in types)
                {
                    // As in AddTypeMenuItems, types that fail to instantiate or cast are skipped
                    // with no entry and no error.
                    try
                    {
                        // instantiate each type and make sure it is OK
                        var newObject = (TObject)Activator.CreateInstance(type); 
                        ToolStripMenuItem item = new ToolStripMenuItem(type.Name);
                        item.Name = StringLookup.Get(16630) + type.Name;
                        item.ToolTipText = newObject.Description;
                        item.Click += new System.EventHandler(OnMacroMenuClick);
                        group.DropDownItems.Add(item);
                    }
                    catch 
                    {
                    }
                }
            }
        }
        #region Pop Design Methods

        public void ZoomFit()
        {
            diagramView.ZoomToFit(); 
        }
         public void ZoomNot()
        {
            // Resets the zoom to 100, undoing ZoomFit, ZoomIn and ZoomOut.
            diagramView.ZoomFactor = 100;
        }
       public void ZoomIn()
        {
            diagramView.ZoomIn(); 
        }
       public void ZoomOut()
        {
            diagramView.ZoomOut();
        }
        public void LayoutDiagram()
        {
            // Arranges every node on a grid with cell size 50, then straightens each link to a
            // single segment and shrinks the diagram bounds to the items with no extra margin.
            var gridLayout = new MindFusion.Diagramming.Layout.GridLayout();
            gridLayout.GridSize = 50;
            gridLayout.Arrange(diagram);
            foreach (DiagramLink link in diagram.Links)
            {
                link.SegmentCount = 1;
            }
            diagram.ResizeToFitItems(0);
        }
        public void DeleteItem()
        {
            // Iterates a clone because removing items from the diagram also changes the live
            // selection collection.
            foreach (DiagramItem item in diagram.Selection.Items.Clone())
            {
                diagram.Items.Remove(item);
            }
            // The sheet and menu are refreshed once after all removals, not once per item.
            RefreshActiveSheet();
            UpdateMenuState(false);
        }
        public void ResetPop()
        {
            // Switches back to the model tab and restores the split panel before resetting values.
            mainTabs.SelectedTab = modelTab;
            ToggleSplitPanel(diagramSplit, backButton, true);
            diagram.Selection.Clear();
            // Only nodes whose Tag is a model object are touched; others, such as label nodes, are
            // skipped.
            foreach (DiagramNode node in diagram.Nodes.Where(node => node.Tag is TObject))
            {
                var obj = (TObject)node.Tag;
                foreach (var param in obj.Symbols.Values.Where(s => s is TParameter))
                {
                    // Each parameter returns to its population value and its standard deviation is
                    // set to zero.
                    param.UnitValue = param.UnitPopValue;
                    ((param as TParameter).UnitSdev) = 0;
                }
            }
        }
        private void RefreshParameterLabels(string shadowType)
        {
            // Works on the active item only; it returns early if that is not a shape whose object
            // owns a TParameter under the given key.
            ShapeNode shape = (ShapeNode)diagram.ActiveItem;
            if (shape == null) return;
            if (!(shape.Tag is TObject)) return;
            TObject obj = (TObject)(shape.Tag);
            if (!obj.Symbols.ContainsKey(shadowType)) return;
            TParameter param = obj.Symbols[shadowType] as TParameter;
            if (param == null) return;
            // n counts the numbered captions handed out: the parameter node and then each
            // covariate node in the chain.
            int n = 1;
            // parameters
            string caption;
            // Names of five or more characters are replaced by a numbered caption. For "CLEARANCE"
            // the caption is prefix+"1" and n becomes 2, so the first covariate gets 2; for "CL"
            // the name is shown as is, n stays 1, and the first covariate gets 1.
            if (param.Name.Length >= 5)
            {
                caption = StringLookup.Get(16640) + (n++).ToString();
            }
            else caption = param.Name;
            SetNodeCaption(shape, caption);
            // scaler
            if (param.ScalerSymbol != null)
            {
                TObject sobj = param.ScalerSymbol.Object;
                ShapeNode shapeScaler = (ShapeNode)diagram.FindNodeById(sobj.Name);
                if (shapeScaler != null)
                {
                    SetNodeCaption(shapeScaler, param.ScalerSymbol.Name);
                }
            }
            // covariate[s] by node
            TParameter covar = param;
            // Follows the covariate chain from node to node, and each hop is found by looking up
            // the covariate object's name as a node Id.
            while (covar != null && covar.CovarSymbol != null)
            {
                TObject cobj = covar.CovarSymbol.Object;
                ShapeNode shapeCovar = (ShapeNode)diagram.FindNodeById(cobj.Name);
                // Stops labelling the whole chain as soon as a covariate's node cannot be found.
                if (shapeCovar == null) return;
                string label = StringLookup.Get(16640) + n.ToString();
                // A covariate node that is also the scaler's object gets the scaler name appended;
                // a patient node gets the covariate symbol name instead.
                if (param.ScalerSymbol != null && param.ScalerSymbol.Object == cobj) label = label + StringLookup.Get(3516) + param.ScalerSymbol.Name;
                else if (cobj is TPatient) label = label + StringLookup.Get(16646) + covar.CovarSymbol.Name;
                SetNodeCaption(shapeCovar, label);
                // The next link is the first parameter on the covariate object that itself has a
                // covariate; the loop ends when there is none.
                covar = cobj.Symbols.Values.FirstOrDefault(s => s is TParameter && (s as TParameter).CovarSymbol != null) as TParameter;
                n++;
            }

        }

        private void SetNodeCaption(ShapeNode shape, string caption)
        {
            shape.Pen = new Pen(Color.Blue, 0.5F);
            // The caption goes on the second node attached to the shape's subordinate group, so
            // the shape must already have at least two attached nodes (made by the label-creating
            // methods).
            var label = (ShapeNode)shape.SubordinateGroup.AttachedNodes[1];
            // Wraps the caption between two lookup strings and turns both outline and text blue to
            // mark it.
            label.Text = StringLookup.Get(16652) + caption + StringLookup.Get(16662);
            ((DiagramItem)label).TextBrush = new SolidBrush(Color.Blue);
        }

        public void DuplicateItem()
        {
            var t0 = diagram.Selection.Nodes;
            string newName;
            string prefix = "";

            if (t0.Count > 0)
            {
                // Bounds are taken before pasting so the offsets below are measured from the
                // original selection.
                Rectangle b0 = diagram.Selection.GetBounds();
                diagramView.CopyToClipboard(false);
                // Several nodes are pasted below the original at 1.1 times its height and share
                // one generated prefix; a single node is pasted to the right at twice its width,
                // e.g. width 40 gives an offset of 80.
                if (t0.Count > 1)
                {
                    diagramView.PasteFromClipboard(0, b0.Height * 1.1f);
                    prefix = GenerateUniqueNodeName();
                }
                else
                {
                    diagramView.PasteFromClipboard(b0.Width * 2, 0);
                }
                var n1 = default(TObject);
                foreach (ShapeNode shape in t0)
                {
                    // The source object comes from the node found by this shape's Id; the shape
                    // then gets a fresh object of the same type, its own labels and a new name.
                    var n0 = (ShapeNode) diagram.FindNodeById(shape.Id);
                    var o0 = (TObject) n0.Tag;
                    n1 = (TObject)Activator.CreateInstance(o0.GetType());
                    CreateBottomLabel(shape);
                    CreateTopLabel(shape);
                    // A single copy gets a newly generated id; a group copy keeps each original
                    // name behind the shared prefix so names in the group stay related.
                    if (prefix == "") newName = GenerateNodeId(n1);
                    else newName = prefix + o0.Name;
                    n1.Name = newName;
                    shape.Id = newName;
                    shape.Tag = n1;
                    InitializeObject(n1);
                    // The new object is initialized first, and the source object's state is then
                    // copied over it.
                    TWorkModel.CopyObjectState(o0, n1);
                    UpdateNodeLabel(shape, false);
                    UpdateConnectionLimits(shape);
                    // A single copy is linked back to its source, but only when the model accepts
                    // a connection between the two objects.
                    if (t0.Count == 1)
                    {
                        if (TModel.isCompatible(o0, n1))
                        {
                            var link = new DiagramLink(diagram, n0, shape);
                            diagram.Links.Add(link);
                            InitializeLink(link);
                            ApplyDefaultLinkStyle(link);
                        }
                    }
                }
                // For a group copy the pasted links among the copies only need initialization and
                // the default style; no new links are created.
                if (t0.Count > 1)
                {
                    foreach (DiagramLink link in diagram.Selection.Links)
                    {
                        InitializeLink(link);
                        ApplyDefaultLinkStyle(link);
                    }
                }
                // Shows the last object handled in the loop.
                ShowObject(n1);
                DiagramItem active = diagram.ActiveItem;
                // Toggling selection off and on makes the view treat the active item as newly
                // selected.
                active.Selected = false;
                active.Selected = true;
            }
            UpdateMenuState(false);
        }

        /// <summary>
        /// Diagram nodes may show images. The shapes are then the images: They must be swapped 
        /// when going to labels. This routine performs the swap; the replaced shape is stored
        /// as the tag of the image
        /// </summary>
        #region DiagramItemMethods

        public void SetImage()
        {
            // Does nothing unless the lookup flag is set; the aux button's checked state tracks
            // whether the active node currently shows an image.
            if (StringLookup.IsSet(608))
            {
                if (diagram.ActiveItem == null) return;
                if (diagram.ActiveItem.Tag == null) return;
                Shape t0;
                ShapeNode sn0 = (ShapeNode)diagram.ActiveItem;
                TObject o0 = (TObject)sn0.Tag;
                string fileName = "";
                string initialDirectory = Application.StartupPath + StringLookup.Get(16674);
                // With the button unchecked the user picks an image file; cancelling the dialog,
                // or having the button already checked, restores the stored shape instead.
                if (!chartAuxButton.Checked)
                {
                    if (FileBox.OpenFile(ref fileName, initialDirectory, StringLookup.Get(16696), StringLookup.Get(16706)))
                    {
                        // When an image is already present its Tag still holds the original shape,
                        // so that shape is carried over and not the temporary image shape.
                        if (sn0.Image != null) t0 = (Shape)sn0.Image.Tag;
                        else t0 = sn0.Shape;
                        sn0.Image = Image.FromFile(fileName);
                        // Keeping the original shape in the image Tag lets the restore branches
                        // put it back later.
                        sn0.Image.Tag = t0;
                        sn0.ImageAlign = MindFusion.Drawing.ImageAlign.Fit;
                        sn0.Transparent = true;
                        // The node's own shape is switched to a lookup-named shape while the image
                        // is shown.
                        sn0.Shape = Shape.FromId(StringLookup.Get(16802));
                        chartAuxButton.Checked = true;
                    }
                    else
                    {
                        // The shape is restored only if an image existed; then the image is
                        // dropped and transparency turned off.
                        if (sn0.Image != null) sn0.Shape = (Shape)sn0.Image.Tag;
                        sn0.Image = null;
                        sn0.Transparent = false;
                        chartAuxButton.Checked = false;
                    }
                }
                else
                {
                    if (sn0.Image != null) sn0.Shape = (Shape)sn0.Image.Tag;
                    sn0.Image = null;
                    sn0.Transparent = false;
                    chartAuxButton.Checked = false;
                }
                // The label is refreshed in every branch so it matches the node's current look.
                UpdateNodeLabel(sn0, false);
            }
        }

        /// <summary>
        /// Switches filtering
        /// </summary>
        public void FilterType()
        {
            
            if (StringLookup.IsSet(612))
            {
                // covariateButton.Tag serves as the on/off flag: true means on and null means off,
                // with the check image to match.
                if (covariateButton.Tag == null)
                {
                    covariateButton.Tag = true;
                    covariateButton.Image = global::Edsim.Properties.Resources._checked;
                }
                else
                {
                    covariateButton.Tag = null;
                    covariateButton.Image = global::Edsim.Properties.Resources._unchecked;
                }
                ShapeNode shape = (ShapeNode)diagram.ActiveItem;
                if (shape != null)
                {
                    // Clears and reselects the active node so it is selected afresh under the new
                    // setting.
                    diagram.Selection.Clear();
                    shape.Selected = true;
                }
            }
        }

        /// <summary>
        /// Rename the name of the object to that of the textbox in the ribbon
        /// IMPORTANT: we need to update the correlation parameters in the ModelInfo structure
        /// </summary>
        private void OnNameChanged(object sender, EventArgs e)
        {
            // activeItem can be NULL since toolstripbox is separate from diagram
            if (diagram.ActiveItem == null) return;
            if (diagram.ActiveItem.Tag == null) return;
            // Empty or whitespace-only text is ignored; other text is stored as typed, untrimmed.
            if (nameBox.Text.Trim() == "") return;
            ShapeNode shape = (ShapeNode)diagram.ActiveItem;
            TObject o0 = (TObject)shape.Tag;
            string originalName = o0.Name;
            o0.Name = nameBox.Text;
            // The node Id is kept equal to the object name, since other methods find nodes by
            // object name.
            shape.Id = o0.Name;
            UpdateNodeLabel(shape, false);

            // Correlation entries are keyed by object name, so both the Corr and Porr tables have
            // the old name replaced by the new.
            modelInfo.UpdateCorrelationKey(originalName, o0.Name, modelInfo.Corr);    // update correlation index
            modelInfo.UpdateCorrelationKey(originalName, o0.Name, modelInfo.Porr);    // update correlation index

            ShowObject(o0);
        }

        /// <summary>
        /// Rename the type of the object to that of the combo box in the ribbon
        /// </summary>
        private void OnShapeTypeChanged(object sender, EventArgs e)
        {
            // activeItem can be NULL since toolstripbox is separate from diagram
            if (diagram.ActiveItem == null) return;
            if (diagram.ActiveItem.Tag == null) return;
            if (shapeTypeBox.SelectedItem == null) return;
            // The ribbon's fill selects the object's own type, which is no type change.
            if (shapeTypeBox.SelectedItem.ToString() == diagram.ActiveItem.Tag.GetType().Name) return;
            // The fill color is read before the object is replaced so SetNodeColor can reapply it
            // afterwards.
            int color = ((SolidBrush)diagram.ActiveItem.Brush).Color.ToArgb(); // get color from shape: controlled by the manager
            ShapeNode shape = (ShapeNode)diagram.ActiveItem;
            TObject o0 = (TObject)shape.Tag;
            // disconnect incoming links
            foreach (DiagramLink link in shape.IncomingLinks)
            {
                // The old object is disconnected in both directions from every neighbour before it
                // is dropped; the links themselves stay and are checked again after the swap.
                o0.Disconnect((TObject)(link.Origin).Tag);
                ((TObject)(link.Origin).Tag).Disconnect(o0);
            }
            // disconnect outgoing links
            foreach (DiagramLink link in shape.OutgoingLinks)
            {
                o0.Disconnect((TObject)(link.Destination).Tag);
                ((TObject)(link.Destination).Tag).Disconnect(o0);
            }
            string newType = shapeTypeBox.SelectedItem.ToString();
            // The full type name is built by wrapping the combo text in lookup strings; if
            // Type.GetType cannot resolve it, the type list for the old object is searched by
            // short name.
            string type = StringLookup.Get(16840) + newType + StringLookup.Get(16888);
            // The type name is built from the combo text; a name that Type.GetType cannot resolve
            // is looked up among the types the box lists.
            Type t = Type.GetType(type) ?? Inventory.TypeList(o0).Find(x => x.Name == newType);
            var n0 = (TObject)Activator.CreateInstance(t);

            n0.Name = nameBox.Text;
            shape.Tag = n0;
            // The shape is changed to suit the new object's type.
            shape.Shape = GetShapeFor(n0);

            // The old substance is copied only when the new object has none or has the
            // lookup-named substance.
            if (o0.Substance != null && (n0.Substance == null || n0.Substance.Name == StringLookup.Get(14474)))
            {
                n0.Substance = new TSubstance(o0.Substance.Name, o0.Substance.MolWeight);
            }
            InitializeObject(n0);

            // Events are carried over only when both objects have events and their first event
            // constants share a name, so the timing keeps the same meaning; each event is re-added
            // with 0 as the last argument.
            if (n0.hasEvents && o0.hasEvents)
            {
                var evt1 = (TEvtConstant) n0.Symbols.Values.FirstOrDefault(s => s is TEvtConstant);
                var evt0 = (TEvtConstant) o0.Symbols.Values.FirstOrDefault(s => s is TEvtConstant);
                if (evt1 != null && evt0 != null)
                {
                    string oldPeriod = evt0.Name;
                    string newPeriod = evt1.Name;
                    if (oldPeriod == newPeriod)
                    {
                        foreach (TEvent evt in o0.Events)
                        {
                            n0.AddUnitEvent(evt.Eval, evt.Tnul, evt.Tdur, evt.Tint, evt.Nevt, 0);
                        }
                    }
                }
            }
            // we can now copy the symbols if the types are the same
            foreach (TSymbol symbol0 in o0.Symbols.Values)
            {
                // Symbols are matched by name, and values are copied only between symbols of the
                // same runtime type.
                if (n0.Symbols.ContainsKey(symbol0.Name))
                {
                    TSymbol symbol1 = n0.Symbols[symbol0.Name];
                    // the actual type must coincide or our copy will fail
                    if (symbol0.GetType().Equals(symbol1.GetType()))
                    {
                        // Only symbols still at their default are overwritten, so values the new
                        // type set during initialization are kept.
                        if (symbol1.Value == symbol1.Vdef)
                        {
                            symbol1.Value = symbol0.Value;
                            symbol1.PopValue = symbol0.PopValue;
                            // Units are copied unless that would break a forced setting: a molar
                            // unit is skipped for symbols forced non-molar, and a non-molar unit
                            // for objects forced molar.
                            if (symbol0.Unit.IsMolar)
                            {
                                if (!symbol1.ForceNonMolar) symbol1.Unit = new TUnit(symbol0.Unit);
                            }
                            else
                            {
                                if (!symbol1.Object.ForceMolar) symbol1.Unit = new TUnit(symbol0.Unit);
                            }
                        }
                    }
                    // Variables always receive axis, color and observations, even when the value
                    // check above skipped them; old observations are cleared first.
                    if (symbol0 is TVariable && symbol1 is TVariable)
                    {
                        var var0 = symbol0 as TVariable;
                        var var1 = symbol1 as TVariable;
                        var1.Axis = var0.Axis;
                        var1.Color = var0.Color;
                        var1.Observations.Clear();
                        foreach (TObservation obs in var0.Observations) var1.AddObservation(obs.Tobs,obs.Value,false);
                    }
                }
            }

            UpdateNodeLabel(shape, false);
            // Restores the color captured before the swap.
            SetNodeColor(shape, color);               // keep color from manager
            ValidateLinks(shape.IncomingLinks);
            ValidateLinks(shape.OutgoingLinks);
            UpdateConnectionLimits(shape);
            RebindObjectReferences(n0, false, false);
            ShowObject(n0);

            // This menu entry is disabled, then enabled again only for a variable-type object with
            // no outgoing links.
            guiState.MenuState(StringLookup.Get(16906), false, false);

            if (TObject.TypeOf(n0, typeof(TVariable)) && shape.OutgoingLinks.Count == 0)
            {
                guiState.MenuState(StringLookup.Get(16906), true, false);
            }
            DoDiagramImages(shape);
        }

        /// <summary>
        /// Accepts any event and does nothing.
        /// </summary>
        private void HandleNoOp(object sender, EventArgs e)
        {
        }
        #endregion
        #endregion
    }
}
