/*
 * Serves the main form's model, export and script workflows: it packs the diagram and its bound
 * model into one EXPORT document and reads such a document back, builds a small fitting model from
 * an observation file, and renders the diagram to WMF, PNG, PDF, Visio or a spreadsheet workbook.
 * Diagram nodes are tied to model objects through their Tag, keyed by the node Id, so saving and
 * loading detach and rebind those tags. The script half edits a C# model source in the code editor
 * and tracks it in currentFilePath. Save, compile, load and run follow a fixed order: the source
 * is saved as .csh, compiled to a .dll beside it, loaded as a TWorkModel and then simulated or
 * fitted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using MindFusion.Diagramming.Export;
using MindFusion.Diagramming;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.NumLib;
using Sysatro.Edsim.FileLib;
using Sysatro.Edsim.OutSsg;
using Sysatro.Edsim.NumLib.Fitting;
using System.Xml;
using System.Drawing.Imaging;
using Sysatro.Dialogs;
using System.Media;
using Sysatro.Edsim.PluLib;
using ActiproSoftware.SyntaxEditor;

using Edsim.Properties;

namespace Sysatro.Edsim
{
    public partial class MainForm : Form
    {
		/// <summary>
		/// Tags are cleared only while the diagram is written, then each node with a non-empty Id
		/// is bound again to the model object under that Id. The result has an EXPORT root holding
		/// the model XML followed by the diagram XML, which is the MODEL/DIAGRAM layout that
		/// LoadModelFromXml reads back.
		/// </summary>
		private System.Xml.XmlDocument BuildReportXml()
		{
            // Empty model in Diagram
            foreach (DiagramNode Node in diagram.Nodes)
                Node.Tag = null;

            XmlDocument Doc = new XmlDocument();
            diagramView.SaveToXml(Doc);

            // Rebind Objects using new XMLIDs
            var dnodes = from dn in diagram.Nodes where HasNonEmptyId(dn) select dn;
            foreach (DiagramNode node in dnodes)
                node.Tag = modelInfo.Model.Objects[node.Id.ToString()];

            // Insert into Topography directory
            XmlNode N2 = Doc.DocumentElement;

            Doc = new XmlDocument();
            XmlNode N1 = Doc.CreateElement("EXPORT");
            Doc.AppendChild(N1);

            // The diagram element belongs to the first document, so it is deep-copied into the new
            // one before it can be appended.
            N2 = Doc.ImportNode(N2, true);

            XmlDocumentFragment F = Doc.CreateDocumentFragment();
            // Reset and ApplyReportSettings change the live model before its XML is taken, so
            // building a report also changes the current model state.
            modelInfo.Model.Reset();
            modelInfo.ApplyReportSettings();
            modelInfo.Model.AppXML = plugManager.AppXML;
            F.InnerXml = modelInfo.Model.GetXML(); // Symbols in XML format

            N1.AppendChild(F);
            N1.AppendChild(N2);

            // Insert header
            XmlDeclaration DX = Doc.CreateXmlDeclaration("1.0", "utf-8", null);
            // The XML declaration has to sit ahead of the EXPORT root, so it is inserted before N1
            // rather than appended.
            Doc.InsertBefore(DX, N1);

            return Doc;
		}

		private TWorkModel LoadModelFile(string aPath, bool noraise=false)
		{
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(aPath);
            // noraise is passed through unchanged, so a caller can load the file and keep the
            // diagram view hidden.
            return LoadModelFromXml(xmlDoc, noraise);
		}

		private TWorkModel LoadModelFromXml(XmlDocument xmlDoc, bool noraise = false)
		{
			 XmlNode EOM = xmlDoc.SelectSingleNode("./EXPORT/MODEL");
			 XmlNode GEO = xmlDoc.SelectSingleNode("./EXPORT/DIAGRAM");

			// The DIAGRAM element is moved into a fresh document so that it becomes the root
			// element when LoadFromXml reads it.
			xmlDoc = new XmlDocument();
			GEO = xmlDoc.ImportNode(GEO, true);
			xmlDoc.AppendChild(GEO);
            // The view stays hidden through the load and is shown again below only when noraise is
            // false.
            diagramView.Visible = false;
			diagramView.LoadFromXml(xmlDoc);

			TWorkModel wm = null;
			try
			{
				wm = TWorkModel.CreateFromXMLString(EOM.OuterXml);
			}
			catch (Exception e)
			{
				// When the model XML can't be parsed, the form is reset, the message is logged at
				// level 2, the chart split panel is closed and null is returned.
				ResetModel(true);
				logger.Out(e.Message, 2);
                ToggleSplitPanel(ChartSplit, BayesToolButton, false);
				return null;
			}

            // Nodes to drop are gathered first and removed after the loop, because removing them
            // from diagram.Nodes while it is being enumerated would throw.
            List<DiagramNode> DeleteNodes = new List<DiagramNode>();

            // Rebind Objects using new XMLIDs
            foreach (DiagramNode node in diagram.Nodes)
            {
                // Nodes with a null Id are left alone. An empty Id keeps the node without a model
                // binding. Any other Id that the model doesn't contain gets the node deleted.
                if (node.Id != null)
                {
                    string key = node.Id.ToString();
                    if (wm.Objects.ContainsKey(key))
                        node.Tag = wm.Objects[key];
                    else if (key!="") // Not in Model => no bind => Delete (legacy)
                        DeleteNodes.Add(node);
                }
            }

            foreach (DiagramNode node in DeleteNodes)
                diagram.Nodes.Remove(node);

            if (!noraise)
                diagramView.Visible = true;

			// Update XML
			plugManager.AppXML = wm.AppXML;
            diagram.Selection.Clear();
            modelInfo.Object = null; // No selection

			return wm;
		}

		private TWorkModel BuildModelFromObservations(string path)
		{
			TWorkModel wm = null;
			TPolyExp PolyExp;

			// The model holds a single PolyExp object with k10 and V1 marked for fitting and one
			// observation event, and the file's points are added as observations of its C value.
			wm = new TWorkModel();
			PolyExp = new TPolyExp();
			wm.AddObject("PolyExp1", PolyExp);
			PolyExp.AutoInit.Value = 0;
			PolyExp.Nc.Value = 1;
			PolyExp.Roa.Option = "NoCC";
			PolyExp.k10.Fitted = true;
			PolyExp.V1.Fitted = true;
			PolyExp.AddEvent(100, 0, 0, 1.0, 1, 0); // Observe 100  

			string[] lines = File.ReadAllLines(path);

			int Index = 0;
			if (Int32.TryParse(lines[0], out Index))
				Index = Math.Min(Index, lines.Length-1);

			for (int i=0;i<Index;i++)
			{
				// Each data line holds at least two space-separated numbers, parsed with the
				// current culture. Lines with fewer tokens, lines that fail to parse and lines
				// whose second value is 0 are skipped.
				string[] toks = lines[i+1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (toks.Length >= 2)
				{
					double cp =0;
					double dp = 0;
					if (Double.TryParse(toks[0], out cp) 
						&& Double.TryParse(toks[1], out dp) 
						&& dp!=0)
					{
						PolyExp.C.AddObservation(cp, dp, true);
					}
                }
			}

			// Build runs only after every observation has been attached.
			wm.Build(true);
			return wm;
		}
		
		private void ExportMetafile(string path, bool white=true)
		{
			// The diagram bounds and the scroll position are saved here, because
			// ResizeToFitItems(0) shrinks the diagram to its items with no margin for the export.
			// Both are restored afterwards.
			RectangleF r = diagram.Bounds;
			RectangleF S = new RectangleF(r.Location, diagram.Bounds.Size);
			float scrollX = diagramView.ScrollX;
			float scrollY = diagramView.ScrollY;
			diagram.ResizeToFitItems(0);
			WmfExporter exp = new WmfExporter();
			// With white set, the background is left out. Shadows, effects and the background
			// image are never exported.
			exp.RenderOptions.EnableBackground = !white;
			exp.RenderOptions.EnableBackgroundImage = false;
			exp.RenderOptions.EnableShadows = false;
			exp.RenderOptions.EnableEffects = false;
			exp.Export(diagram, path);
			diagram.Bounds = new RectangleF(S.Location, S.Size);
			diagramView.ScrollTo(scrollX, scrollY);
		}

		private Bitmap ExportBitmap(string path, bool white=true, double scale=1.0, bool noSave=false)
		{
			Bitmap retVal = null;

			// The bitmap is made by exporting a temporary WMF with the same name as the target and
			// rasterizing it.
			string tempPath=Path.ChangeExtension(path, ".wmf");
			ExportMetafile(tempPath, white);

			// FileShare.Delete lets the finally block delete the temporary file, and that happens
			// even when rendering fails.
			FileStream fs = new FileStream(tempPath, FileMode.Open, FileAccess.Read, FileShare.Read|FileShare.Delete);

			try 
			{
				Metafile mf = new Metafile(fs);

				// Sizes are scaled and then truncated to int. For example, an 800x600 metafile at
				// scale 0.5 gives a 400x300 bitmap.
				Bitmap b1 = new Bitmap((int)(mf.Width*scale), (int)(mf.Height*scale));
				Graphics g = Graphics.FromImage(b1);
				g.DrawImage(mf, 0, 0, (int)(mf.Width*scale), (int)(mf.Height*scale));

				retVal = b1;

                // With noSave set, the bitmap is only returned and no PNG is written to path.
                if (!noSave)
				    b1.Save(path, System.Drawing.Imaging.ImageFormat.Png);
			}
			finally
			{
				fs.Close();
				File.Delete(tempPath);
			}

			return retVal;
		}

		private void ExportPdf(string path)
		{
			// Get model size
			RectangleF r = diagram.Bounds;
			RectangleF S = new RectangleF(r.Location, diagram.Bounds.Size);
			float x = diagramView.ScrollX;
			float y = diagramView.ScrollY;
			diagram.ResizeToFitItems(0);

			PdfExporter exp = new PdfExporter();
			// FitToPage scales the shrunken diagram to the PDF page, and the bounds and scroll are
			// restored afterwards as in ExportMetafile.
			exp.AutoScale = MindFusion.Diagramming.AutoScale.FitToPage;
			exp.Export(diagram, path);

			diagram.Bounds = new RectangleF(S.Location, S.Size);
			diagramView.ScrollTo(x, y);
		}

		private void ExportVisio(string path)
		{
			// Get model size
			RectangleF r = diagram.Bounds;
			RectangleF S = new RectangleF(r.Location, diagram.Bounds.Size);
			float x = diagramView.ScrollX;
			float y = diagramView.ScrollY;
			diagram.ResizeToFitItems(0);

			VisioExporter exp = new VisioExporter();
			// The Visio template is read from the application's startup folder.
			exp.TemplatePath = Application.StartupPath + @"\MindfusionTemplate.vdx";
			exp.Export(diagram, path);

			diagram.Bounds = new RectangleF(S.Location, S.Size);
			diagramView.ScrollTo(x, y);

			if (Settings.Default.StartVisio)
			{
				// Opening the exported file is optional, and any failure to start it is ignored,
				// so the export itself still counts as done.
				try
				{
					Process.Start(path);
				}
				catch
				{
				}
			}
		}

		private void ExportToWorkbook(string aPath)
		{
			// The WM_TOPOGRAPHY sheet must exist in the chart view's workbook. The diagram picture
			// is placed on that sheet.
			SpreadsheetGear.IWorksheet worksheet = chartView.ActiveWorkbook.Worksheets["WM_TOPOGRAPHY"];

			// Get model image as WMF (not else) for safe exact scaling to cells
			string tempPath = Path.ChangeExtension(aPath, ".png");
			// The metafile goes to a temporary file named after aPath, is loaded for its size,
			// inserted as a picture and then deleted in the finally block.
			ExportMetafile(tempPath, true);

			FileStream fs = new FileStream(tempPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);

			try
			{
				Metafile mf = new Metafile(fs);

				double cyMetafile = mf.Height;
				double cxMetafile = mf.Width;

				// Fit to your template here	-------------
				double left = worksheet.WindowInfo.ColumnToPoints(0 + 1);
				// The target area runs from column 1 to column 13 and from row 3 to row 32,
				// counted in points.
				double top = worksheet.WindowInfo.RowToPoints(2 + 1);
				double right = worksheet.WindowInfo.ColumnToPoints(12 + 1);
				double bottom = worksheet.WindowInfo.RowToPoints(31 + 1);
				double scale1 = (right - left) / (cxMetafile);
				double scale2 = (bottom - top) / cyMetafile;
				// The scale that keeps the aspect ratio and fits the area is chosen. For example,
				// in a 600x400 area a 1200x600 metafile gets scale1 = 0.5 and its height of 300
				// fits, giving 600x300. A 600x600 metafile gets scale1 = 1, its height of 600
				// doesn't fit, so scale2 = 2/3 gives 400x400.
				if (scale1 * cyMetafile < bottom - top)
				{
					cyMetafile = cyMetafile * scale1;
					cxMetafile = cxMetafile * scale1;
				}
				else
				{
					cxMetafile = cxMetafile * scale2;
					cyMetafile = cyMetafile * scale2;
				}
				// End template	-------------------

				worksheet.Shapes.AddPicture(tempPath, left, top, cxMetafile, cyMetafile);
				// The topography sheet is hidden before saving and REPORT is made visible only
				// after saving, so these changes land in the saved file and in the open workbook
				// differently.
				worksheet.Visible = SpreadsheetGear.SheetVisibility.Hidden;

				// Only .xlsx and .xls are written. Any other extension saves nothing, but the
				// picture is still added and removed.
				switch (System.IO.Path.GetExtension(aPath).ToLower())
				{
					case ".xlsx":
						this.chartView.ActiveWorkbook.SaveAs(aPath, SpreadsheetGear.FileFormat.OpenXMLWorkbook);
						break;
					case ".xls":
						this.chartView.ActiveWorkbook.SaveAs(aPath, SpreadsheetGear.FileFormat.Excel8);
						break;
				}

				this.chartView.ActiveWorkbook.Worksheets["REPORT"].Visible = SpreadsheetGear.SheetVisibility.Visible;
			}
			finally
			{
				fs.Close();
                File.Delete(tempPath);
			}

			// Release picture from picture cache
			this.chartView.ActiveWorkbook.Worksheets["WM_TOPOGRAPHY"].Shapes[0].Delete();

            if (Settings.Default.StartExcel)
            {
                try
                {
                    Process.Start(aPath);
                }
                catch
                {
                }
            }
		}

		private Bitmap AddBitmapMargins(Bitmap bmp, int left, int top, int right, int bottom)
		{
			// The new bitmap is larger by the margins on each side. For example, 100x50 with
			// margins 10, 5, 10, 5 gives 120x60, and the source is drawn at offset (10, 5).
			Bitmap padded = new Bitmap(bmp.Width + left + right, bmp.Height + top + bottom);

			Graphics g = Graphics.FromImage(padded);

			g.DrawImage(bmp, left, top);
			return padded;
		}

        public void FileCloseMacro()
        {
            // Unsaved edits are offered for saving first. Choosing Cancel discards them.
            ConfirmSaveChanges();
            codeEditor.Document.Text = "";
            currentFilePath = null;
            UpdateTabStates();
        }

        public void FileNewMacro()
        {
            ConfirmSaveChanges();
            // A new script starts from the default.csh template in the Runtime folder and has no
            // file path until it is saved.
            codeEditor.Document.LoadFile(Application.StartupPath + @"\Runtime\default.csh");
            currentFilePath = null;
            UpdateTabStates();
            mainTabs.SelectedTab = macroTab;
        }

        public void FileOpenMacro() // Load from file
        {
            ConfirmSaveChanges();
            string path = "";
            // With no current file, GetDirectoryName yields nothing usable and the dialog falls
            // back to the Models folder.
            string dn = Path.GetDirectoryName(currentFilePath);
            if (!HasText(dn))
                dn = Application.StartupPath + @"\Models";

            if (FileBox.OpenFile(ref path, dn, "EdSim++ Model Files", "All source files (*.csh, *.xml, *.dll)|*.csh;*.xml;*.dll|EdSim++ script files (*.csh)|*.csh|EdSim++ runtime model (*.xml)|*.xml|EdSim++ compiled model (*.dll)|*.dll"))
            {
                // A .dll or .xml model is turned back into script text with GetCSH, so the editor
                // always holds C# source.
                switch (System.IO.Path.GetExtension(path).ToLower())
                {
                    case ".csh":
                        codeEditor.Document.LoadFile(path);
                        break;
                    case ".dll":
                        codeEditor.Document.Text = TWorkModel.CreateFromDLL(path).GetCSH();
                        break;
                    case ".xml":
                        codeEditor.Document.Text = TWorkModel.CreateFromXML(path).GetCSH();
                        break;
                }

                SetModelName(System.IO.Path.GetFileNameWithoutExtension(path));
                // Modified is cleared after SetModelName, because the class rename edits the
                // document.
                codeEditor.Document.Modified = false;
                // The path is switched to .csh, so later saves write the script beside the opened
                // file instead of overwriting a .dll or .xml.
                currentFilePath = System.IO.Path.ChangeExtension(path, ".csh");
                UpdateTabStates();
                mainTabs.SelectedTab = macroTab;
            }
        }

        public void FileSaveAsMacro()
        {
            string fileTitle = Path.GetFileNameWithoutExtension(currentFilePath); // Filetitle for saveaswindow
            string dn = Path.GetDirectoryName(currentFilePath); // Folder path for saveaswindow
            if (!HasText(dn))
                dn = Application.StartupPath + @"\Models";

            if (FileBox.SaveFile(ref fileTitle, dn, "EdSim++ Model Files (*.csh, *.dll, *.xml)", "EdSim++ model script files (*.csh)|*.csh|EdSim++ compiled model (*.dll)|*.dll|EdSim++ runtime model (*.xml)|*.xml", true)) // Save model script
            {
                string moduleName = System.IO.Path.GetFileNameWithoutExtension(fileTitle);
                
                // The file name becomes the model's class name, so it must be a valid identifier.
                // Otherwise nothing is saved.
                if (!ReflectionHelper.IsValidIdentifier(moduleName))
                {
                    string message = String.Format(LocalizationHelper.GetResourceString("STR_EdsimModelNameError"), moduleName);
                    MessageBoxEx.Show(message, LocalizationHelper.GetResourceString("STR_EdsimModelNameErrorTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                SetModelName(moduleName);
                
                currentFilePath = System.IO.Path.ChangeExtension(fileTitle, ".csh");
                // The script is always saved as .csh, whichever extension was chosen.
                codeEditor.Document.SaveFile(currentFilePath, LineTerminator.Newline);
                codeEditor.Document.Modified = false;

                // If extension=dll save without xml
                switch (System.IO.Path.GetExtension(fileTitle).ToLower())
                {
                    case ".xml": // Save script model as xml
                    case ".dll": // Save script model as dll
                        {
                            string text;
                            // For .xml and .dll, the saved script is compiled, the resulting DLL
                            // with the same base name is loaded, and its XML is written next to
                            // it. If compiling fails, the errors are logged and no XML is written,
                            // but the .csh stays saved.
                            if (!TWorkModel.CompileCSH(currentFilePath, out text))
                            {
                                errorLogger.Out(text);
                                break;
                            }

                            TWorkModel wm = TWorkModel.CreateFromDLL(System.IO.Path.ChangeExtension(fileTitle, ".dll"));
                            FileExt.WriteFile(System.IO.Path.ChangeExtension(fileTitle, ".xml"), wm.GetXML());
                            break;
                        }
                    default: // Save runtime model as script
                        break;
                }
            }
        }
                        
        public void InsertObject(string typeName, string objName, string description)
        {
            InputBox.Show("Reference", String.Format(Resources.actionbuildobject, typeName), ref objName);
   
            // The type name gets a T prefix. For example, typeName PolyExp and name P1 insert a
            // field "public volatile TPolyExp P1;" and an empty method "TPolyExp P1Init()" at the
            // editor selection.
            string text = "// Import " + typeName + System.Environment.NewLine + 
                "public volatile T" + typeName + " " + objName + ";" + System.Environment.NewLine + 
                "public T" + typeName + " " + objName + "Init() // " + description + System.Environment.NewLine +
                "{"+ System.Environment.NewLine + "}"+ System.Environment.NewLine;
            codeEditor.SelectedView.SelectedText = text;
        }

        public void FileSaveMacro()
        {
            // A script that has no path yet goes through Save As, which may end without a path if
            // the dialog is cancelled or the name is rejected.
            if (HasText(currentFilePath))
            {
                codeEditor.Document.SaveFile(currentFilePath, LineTerminator.Newline);
                codeEditor.Document.Modified = false;
            }
            else
                FileSaveAsMacro();
        }

        public void MacroBuild()
        {
            RunMacro(ProcessMode.Build);
        }
        
        public void MacroRun()
        {
            RunMacro(ProcessMode.Run);
        }

        public void MacroFit()
        {
            RunMacro(ProcessMode.Fit);
        }

        public void MacroModel()
        {
            // The current text is saved, compiled, and its DLL loaded into the diagram through
            // LoadModel. Each failure is logged and stops the process.
            FileSaveMacro();

            if (!HasText(this.currentFilePath))
            {
                errorLogger.Out(LocalizationHelper.GetResourceString("STR_EdsimFileSaveBeforeImport"));
                return;
            }
            
            string text;
            if (!TWorkModel.CompileCSH(this.currentFilePath, out text))
            {
                errorLogger.Out(text);
                return;
            }

            TWorkModel wm = TWorkModel.CreateFromDLL(System.IO.Path.ChangeExtension(currentFilePath, ".dll"));
            LoadModel(wm);

            UpdateMenuStates(false);
            mainTabs.SelectedTab = modelTab;
        }

        private void SetModelName(string aName)
        {
            FindReplaceOptions opt = new FindReplaceOptions();
            opt.SearchType = FindReplaceSearchType.RegularExpression;
            // Every "class name" match in the document is replaced, including any in comments or
            // strings.
            opt.FindText = "class (\\w+)";
            opt.ReplaceText = "class " + aName;
            codeEditor.Document.FindReplace.ReplaceAll(opt);
        }

        private void ConfirmSaveChanges()
        {
            if (codeEditor.Document.Modified
                && MessageBoxEx.Show(this, "Save changes?", "", MessageBoxButtons.OKCancel) == DialogResult.OK)
                FileSaveMacro();
        }

        private void RunMacro(ProcessMode aMode)
        {
            // Blank source is rejected before any save or compile.
            if(codeEditor.Document.Text.Trim() == "")
            {
                errorLogger.Out(LocalizationHelper.GetResourceString("STR_EdsimModelSourceEmpty"));
                return;
            }

            FileSaveMacro();

            if (!HasText(this.currentFilePath))
            {
                errorLogger.Out(LocalizationHelper.GetResourceString("STR_EdsimModelNotSaved"));
                return;
            }
            
            errorLogger.Out(1, "Compiling model: " + currentFilePath, 2);
            errorLogger.Out(LocalizationHelper.GetResourceString("STR_EdsimModelCompiling"), 0, true);

            string text = "";
            // Build stops after reporting a successful compile. Run and Fit go on to ProcessModel,
            // and any exception from it is logged rather than passed up. A failed compile with
            // empty output logs nothing.
            if (TWorkModel.CompileCSH(this.currentFilePath, out text))
            {
                if (aMode != ProcessMode.Build)
                {
                    // Run or Fit
                    try
                    {
                        ProcessModel(aMode);
                    }
                    catch (Exception e)
                    {
                        String outtext = "An argument exception has occurred : " + e.GetType().Name;
                        outtext = outtext + Environment.NewLine + e.Message;
                        errorLogger.Out(outtext);
                    }
                }
                else
                {
                    errorLogger.Out(1, LocalizationHelper.GetResourceString("STR_EdsimModelCompiled"), 2, false);
                    return;
                }
            }
            else
            {
                if (text!="")
                    errorLogger.Out(text);
            }
        }

        private void ProcessModel(ProcessMode aMode)
        {
            errorLogger.Out(LocalizationHelper.GetResourceString("STR_EdsimSimulationLoading"), 0);

            string path = System.IO.Path.ChangeExtension(currentFilePath, ".dll");
            // The compiled DLL replaces the form's current model and is rebuilt before the output
            // wrapper binds it to the chart view.
            modelInfo.Model = TWorkModel.CreateFromDLL(path);
            
            modelInfo.Model.Rebuild(true);
            SsgOutput app = new SsgOutput(modelInfo.Model, chartView);
 
            errorLogger.Out(LocalizationHelper.GetResourceString("STR_EdsimSimulationInitialize"), 0);
            // Attach direct for errorhandling
			modelInfo.Model.Simulator.OutputEvent += new SimOutput(OnSimulatorOutput);
            modelInfo.Model.Simulator.MonitorEvent += new Monitor(OnSimulatorMonitor);
            modelInfo.Model.Fitter.OutputEvent += new FitOutput(OnFitterOutput);
            modelInfo.Model.Simulator.SmartXend();
            UpdateMenuStates(true);

            try
            {
                // Run hides the second status label. Fit shows it and switches to the results tab
                // before fitting starts.
                if (aMode == ProcessMode.Run)
                {
                    statusLabel2.Visible = false;
                    app.Run(SimMode.simProcess, true);
                }
                else // .Fit
                {
                    statusLabel2.Visible = true;
                    mainTabs.SelectedTab = resultsTab;
                    app.Fit(true);
                }
            }
            finally
            {
                // The finally block restores the menus and the results tab even when the run
                // throws. The exception then reaches RunMacro's catch.
                errorLogger.Out(LocalizationHelper.GetResourceString("STR_EdsimSimulationUnloading"), false);
                mainTabs.SelectedTab = resultsTab;
                UpdateMenuStates(false);
                detailsSplitContainer.Tag = "Run / Fit";
            }
        }
    }
}
