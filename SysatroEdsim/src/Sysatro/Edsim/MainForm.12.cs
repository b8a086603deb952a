/*
 * Hides fixed sets of names from the code editor's member list before it appears, adds an extra
 * item to the editor's context menu, and loads assembly references listed in a project file beside
 * the executable. The rest drives the diagram: view defaults, zoom, grid layout, the link-number
 * flag, undo, delete, duplicate, a node image toggle and renaming from the name box. Duplicate and
 * rename both keep a node's Id equal to its bound object's Name, then pass the object to
 * BindObjectToSheet.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO.Compression;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Windows.Forms;
using Microsoft.Win32;
using MindFusion.Common;
using MindFusion.Diagramming;
using MindFusion.Diagramming.Layout;
using MindFusion.Diagramming.WinForms;
using MindFusion.Diagramming.WinForms.ShapeToolBar;
using ActiproSoftware.SyntaxEditor;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;
using Microsoft.CSharp;

namespace Sysatro.Edsim
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Builds eight name arrays and hands them to RemoveListedItems, which deletes each
		/// matching key from e.Items so those entries never reach the displayed list.
		/// </summary>
		private void FilterMemberList(object sender, IntelliPromptMemberListPreFilterEventArgs e)
		{
			string[] objectMembers = new string[7]
			{
				"Equals", 
				"GetHashCode", 
				"GetType", 
				"ReferenceEquals", 
				"StaticEquals", 
				"Finalize",
				"MemberwiseClone"};
			string[] propertyGroup1 = new string[27]
			{
				"get_Application", 
				"get_Assignment", 
				"get_Binder", 
				"get_Count", 
				"get_DistributionProportion", 
				"get_Duration",
				"get_Item", 
				"set_Item", 
				"get_Location", 
				"get_Mean", 
				"get_Name", 
				"set_Name", 
				"get_Object",
				"get_Owner", 
				"get_Position", 
				"get_Probability", 
				"get_Reference", 
				"get_Resource",
				"get_Rule", 
				"get_Queue", 
				"get_RelativeCapacity", 
				"get_Routing", 
				"get_Van",
				"get_Weight", 
				"get_X", 
				"get_Y", 
				"get_Z"};
			string[] propertyGroup2 = new string[10]
			{
				"get_Arc",
				"get_Code", 
				"get_Column", 
				"get_Demand", 
				"get_Enabled", 
				"get_Expression",
				"get_Header", 
				"get_Key", 
				"get_Maximum", 
				"get_Minimum"};
			string[] propertyGroup3 = new string[2]
			{
				"get_Grid", 
				"get_Index"};
			string[] propertyGroup4 = new string[5]
			{
				"get_M2", 
				"get_Icon", 
				"get_M1", 
				"get_M3", 
				"get_M4"};
			string[] propertyGroup5 = new string[3]
			{
				"get_Allocated",
				"get_C", 
				"get_H"};
			string[] propertyGroup6 = new string[1]
			{
				"get_ResourceType"};
			string[] propertyGroup7 = new string[2]
			{
				"get_Model",
				"get_Path"};
			RemoveListedItems(e.Items, objectMembers, propertyGroup1, propertyGroup2, propertyGroup3, propertyGroup4, propertyGroup5, propertyGroup6, propertyGroup7);
		}

		/// <summary>
		/// Works the same way as FilterMemberList and differs only in which names it hides.
		/// </summary>
		private void FilterMemberListAlternate(object sender, IntelliPromptMemberListPreFilterEventArgs e)
		{
			string[] objectMembers = new string[7]
				{
					"Equals", 
					"GetHashCode", 
					"GetType", 
					"ReferenceEquals", 
					"StaticEquals", 
					"Finalize",
					"MemberwiseClone"};
				string[] propertyGroup1 = new string[27]
				{
					"get_Active", 
					"get_AllocatedResource", 
					"get_Animation", 
					"get_ArrivalTime", 
					"get_Aux1", 
					"get_CapacityAt",
					"get_CurrentDestinationNode", 
					"get_CurrentNode", 
					"get_CurrentRoute",
					"get_CurrentSourceNode", 
					"get_Data", 
					"get_DestinationNode", 
					"get_Disabled",
					"get_Exit", 
					"get_OldDest", 
					"get_OldSource", 
					"get_OldVisited", 
					"get_Origin",
					"get_Paused", 
					"get_SourceNode", 
					"get_UserCode", 
					"get_UserCode2",
					"get_UserCode3", 
					"get_UserValue", 
					"get_UserValue2", 
					"get_UserValue3", 
					"get_UserValue4"};
				string[] propertyGroup2 = new string[10]
				{
					"get_BegBlockTime", 
					"get_BegLossTime", 
					"get_BegWaitTime", 
					"get_BldVisitCnt",
					"get_CapacityDelta", 
					"get_CurrentCapacity", 
					"get_EndBlockTime",
					"get_EndLifeTimer", 
					"get_EndLossTime", 
					"get_EndWaitTime"};
				string[] propertyGroup3 = new string[12]
				{
					"get_AbandonmentNode", 
					"get_Blocked",
					"get_Busy", 
					"get_CycleEnd", 
					"get_CycleStart", 
					"get_CycleTimer",
					"get_CycleWeights", 
					"get_IcuVisitCnt", 
					"get_Idle", 
					"get_Impeded",
					"get_OperationalTime", 
					"get_Unavailable"};
				string[] propertyGroup4 = new string[2]
				{
					"get_Frequency",
					"get_VanNode"};
				string[] propertyGroup5 = new string[3]
				{
					"get_Occurred", 
					"get_Random", 
					"get_Sequence"};
				string[] propertyGroup6 = new string[1]
				{
					"get_Generator"};
				string[] propertyGroup7 = new string[2]
				{
					"get_Utilization", 
					"get_Waiting"};
				RemoveListedItems(e.Items, objectMembers, propertyGroup1, propertyGroup2, propertyGroup3, propertyGroup4, propertyGroup5, propertyGroup6, propertyGroup7);
		}

		/// <summary>
		/// Names that are not keys in items are skipped, so a name repeated across arrays, or
		/// missing from the list, does nothing; with no arrays passed, items is left unchanged.
		/// </summary>
		private void RemoveListedItems(Hashtable items, params string[][] args)
		{
			foreach (string[] names in args)
			{
				foreach (string name in names)
				{
					if (items.ContainsKey(name))
					{
						items.Remove(name);
					}
				}
			}
		}

		/// <summary>
		/// A "-" caption is the WinForms separator, so the extra item appears below a divider after
		/// the editor's default entries.
		/// </summary>
		private void OnContextMenuRequested(object sender, ContextMenuRequestEventArgs e)
		{
			ContextMenu menu = codeEditor.GetDefaultContextMenu();
			menu.MenuItems.Add(new MenuItem("-"));
			menu.MenuItems.Add(extraMenuItem);
			menu.Show(codeEditor, e.MenuLocation);
			// Turning off the default menu keeps the editor from opening its own menu in addition
			// to this one.
			codeEditor.DefaultContextMenuEnabled = false;
		}

		private void InitializeExternalReferences(ActiproSoftware.SyntaxEditor.Addons.DotNet.Dom.DotNetProjectResolver resolver)
		{
			// BaseDirectory normally ends with a separator, so the file name is appended directly.
			string projectFile = System.AppDomain.CurrentDomain.BaseDirectory + "EdsimPP.csproj";
			XDocument project = XDocument.Parse(FileLib.FileExt.ReadFile(projectFile));
			// First() throws if the project has no OutputPath element; the Include attribute of
			// the first one gives the folder, relative to BaseDirectory.
			string outputPath = System.AppDomain.CurrentDomain.BaseDirectory + project.Descendants(System.Xml.Linq.XName.Get("OutputPath")).First().Attribute(System.Xml.Linq.XName.Get("Include")).Value;
			// The text of each element under a Reference element is taken as an assembly name; for
			// example, Include "bin" and a value "Foo" give BaseDirectory + "bin/Foo.dll".
			// XName.Get without a namespace matches only elements in no namespace.
			foreach (XElement reference in project.Descendants(System.Xml.Linq.XName.Get("Reference")).Descendants())
			{
				resolver.AddExternalReference(outputPath + @"/" + reference.Value + ".dll");
			}
		}

		private void ApplyDiagramDefaults()
		{
			AddStandardShapes();
			SetDesktopColor(global::Edsim.Properties.Settings.Default.DesktopColor);
			// diagram.Tag holds the show-link-numbers flag that ShowLinkNumbers toggles, so it
			// starts off.
			diagram.Tag = false;
			diagram.NodeEffects.Clear();
			diagram.ShadowsStyle = ShadowsStyle.OneLevel;
			diagram.ShadowOffsetX = 0;
			diagram.ShadowOffsetY = 0;
			diagramView.ModifierKeyActions.Alt = ModifierKeyAction.Drag;
			diagramView.ModifierKeyActions.Shift = ModifierKeyAction.Select;
			// Enlarges the magnifier by half and truncates, so a width of 150 becomes 225 and 101
			// becomes 151.
			diagramView.MagnifierWidth =
				(int)(diagramView.MagnifierWidth * 1.5F);
			diagramView.MagnifierHeight =
				(int)(diagramView.MagnifierHeight * 1.5F);
			diagramView.RightButtonActions = MouseButtonActions.None;
			diagramView.MouseWheel += OnMouseWheelZoom;
		}

		/// <summary>
		/// Zoom to fit the visible items in the view.
		/// </summary>
		public void ZoomFit()
		{
			diagramView.ZoomToFit();
		}

		/// <summary>
		/// Reset the view to its normal size.
		/// </summary>
		public void ZoomNot()
		{
			// 100 is the zoom factor for one-to-one scale.
			diagramView.ZoomFactor = 100;
		}

		/// <summary>
		/// Zoom in at view center.
		/// </summary>
		public void ZoomIn()
		{
			diagramView.ZoomIn();
		}

		/// <summary>
		/// Zoom out at view center.
		/// </summary>
		public void ZoomOut()
		{
			diagramView.ZoomOut();
		}

		public void LayoutDiagram()
		{
			// Places nodes on a grid of 50-unit cells, then reduces each link to one straight
			// segment and shrinks the diagram bounds to the items with no margin.
			GridLayout layout = new GridLayout();
			layout.GridSize = 50;
			layout.Arrange(diagram);

			foreach (DiagramLink link in diagram.Links)
			{
				link.SegmentCount = 1;
			}

			diagram.ResizeToFitItems(0);
		}

		/// <summary>
		/// Show numbers on links or not.
		/// </summary>
		public void ShowLinkNumbers()
		{
			// The button's new state is stored in diagram.Tag before the labels are refreshed, so
			// RefreshLinkLabels sees the updated flag.
			alignRightButton.Checked = !alignRightButton.Checked;
			diagram.Tag = alignRightButton.Checked;
			RefreshLinkLabels();
		}

		/// <summary>
		/// Undo the last edit.
		/// </summary>
		public void Undo()
		{
			diagram.UndoManager.Undo();
		}

		/// <summary>
		/// Remove selected model node
		/// </summary>
		public void DeleteItem()
		{
			// Iterates a copy, so removing items cannot change the collection being enumerated.
			foreach (DiagramItem i in diagram.Selection.Items.Clone())
			{
				diagram.Items.Remove(i);
			}

            ApplySheetSpecificActions();
            UpdateMenuStates(false);
		}

		/// <summary>
		/// Make model copies
		/// </summary>
		public void DuplicateItem()
		{
			// Taken before the paste; the loop then treats each node i as a pasted copy, looking
			// up the node that still has i's old Id as its source, and giving i a new Id and
			// object.
			DiagramNodeCollection items = diagram.Selection.Nodes;
			string s;
			string lastChar = "";

			if (items.Count > 0)
			{
				RectangleF r = diagram.Selection.GetBounds();
				diagramView.CopyToClipboard(false);
				// A single node is pasted twice its width to the right (40 wide gives 80); several
				// are pasted 1.1 times the selection height below (100 high gives 110), with a
				// prefix from GetCopyPrefix.
				if (items.Count==1)
				{
					diagramView.PasteFromClipboard(r.Width*2, 0);
				}
				else
				{
					diagramView.PasteFromClipboard(0,r.Height*1.1f);
					lastChar = GetCopyPrefix();
				}

				TObject newObject = null;

				foreach (ShapeNode i in items)
				{
					ShapeNode node = diagram.FindNodeById(i.Id) as ShapeNode;
					TObject obj = node.Tag as TObject;
					// Requires the object's type to have a parameterless constructor; the new
					// object is initialized first, then the source object's state is copied onto
					// it.
					newObject = Activator.CreateInstance(obj.GetType()) as TObject;
					CreateLabelOverlay(i);
					// Single copies get a generated Id; multi-node copies keep the source name
					// behind the prefix.
					if (lastChar=="")
					{
						s = GenerateNodeId(newObject);
					}
					else
					{
						s = lastChar + obj.Name;
					}
					
					newObject.Name = s;
					// Id is kept equal to the object's Name.
					i.Id = s;
					i.Tag = newObject;

					InitializeObject(newObject);
					TWorkModel.CopyObjectState(obj, newObject);
					UpdateNodeText(i, false);
					UpdateNodeLinkPermissions(i);

					// Only a lone duplicate is linked back to its source, and only when
					// TModel.isCompatible accepts the pair.
					if (1==items.Count)
					{
						if (TModel.isCompatible(obj, newObject))
						{
							DiagramLink dl = new MindFusion.Diagramming.DiagramLink(
								diagram, node, i);
							diagram.Links.Add(dl);
							InitializeLink(dl);
							ApplyLinkStyle(dl);
						}
					}
				}

				// With several nodes, links pasted among them are initialized and styled like new
				// links.
				if (1<items.Count)
				{
                    foreach (DiagramLink link in diagram.Selection.Links)
					{
                        InitializeLink(link);
                        ApplyLinkStyle(link);
					}
				}

				// Only the object created last in the loop is bound to the sheet.
				BindObjectToSheet(newObject);

				// Assumes an active item exists after the paste; it is deselected and then
				// selected again, ending selected.
				DiagramItem item = diagram.ActiveItem;
				item.Selected = false;
				item.Selected = true;
			}

			UpdateMenuStates(false);
		}

		/// <summary>
		/// Acts as a toggle: with the button unchecked and a file chosen, it shows the image;
		/// otherwise it restores the saved shape and clears the image.
		/// </summary>
		public void SetImage()
		{
			if (diagram.ActiveItem == null)
			{
				return;
			}
			if (diagram.ActiveItem.Tag == null)
			{
				return;
			}

			ShapeNode node = (ShapeNode)diagram.ActiveItem;
			TObject obj = (TObject)node.Tag;
			Shape shape;
			string filename = "";

			string initDir = Application.StartupPath + @"\symbology";

			// Cancelling the dialog while unchecked also falls to the clearing branch.
			if ((!imageButton.Checked) && (Dialogs.FileBox.OpenFile(
				ref filename, initDir, "PNG2 files (*.png)|*.png", "png")))
			{
				// The shape to restore later travels in Image.Tag; if an image is already present,
				// its saved shape is carried over, so the rectangle below is never saved in place
				// of the original shape.
				if (node.Image != null)
				{
					shape = (Shape)node.Image.Tag;
				}
				else
				{
					shape = node.Shape;
				}

				node.Image = Image.FromFile(filename);
				node.Image.Tag = shape;
				node.ImageAlign = MindFusion.Drawing.ImageAlign.Fit;
				node.Transparent = true;
				// The image is drawn fitted inside a transparent rectangle.
				node.Shape = Shape.FromId("PredefinedShapeRectangle");

				imageButton.Checked = true;
			}
			else
			{
				if (node.Image != null)
				{
					node.Shape = (Shape)node.Image.Tag;
				}
				node.Image = null;
				node.Transparent = false;
				imageButton.Checked = false;
			}

			UpdateNodeText(node,false);
		}

		private void OnNameBoxCommitted(object sender, EventArgs e)
		{
			// Skips commits while the sender reports that it is filling the box itself;
			// true.Equals gives false for a null or non-bool value.
			if (true.Equals(ReflectionHelper.GetProperty(sender, "IsPopulatingModelTextbox")))
			{
				return;
			}

			if (diagram.ActiveItem == null)
			{
				return;
			}
			if (diagram.ActiveItem.Tag == null)
			{
				return;
			}
			// Empty or whitespace-only names are ignored, but an accepted name is stored
			// untrimmed.
			if (nameTextBox.Text.Trim() == "")
			{
				return;
			}

			ShapeNode node = (ShapeNode)diagram.ActiveItem;
			TObject obj = (TObject)node.Tag;

			obj.Name = this.nameTextBox.Text;

			// Id follows the new Name, matching what DuplicateItem does.
			node.Id = obj.Name;

			UpdateNodeText(node, false);
			BindObjectToSheet(obj);
		}

	}
}
