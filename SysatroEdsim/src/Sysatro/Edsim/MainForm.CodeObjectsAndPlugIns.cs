/*
 * Hosts the main form's build-and-run path for model code, the editor for object source files, and
 * the plug-in bridge. CodeBuild saves and compiles the macro, then RunSimulation loads the
 * compiled DLL into modelInfo.Model, subscribes to its simulator and fitter output, and runs or
 * fits it. The object file commands share iObjectMacroPath with ObjectBuild, and every open, new
 * or close first offers to save pending edits. PlugMan events arrive at the HandlePlug handlers,
 * which rebuild models, relay status and carry out comma-separated commands. Resizing computes
 * scaleFactor, which GuiScale applies to each view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ActiproSoftware.SyntaxEditor;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using Sysatro.Dialogs;
using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.OutSsg;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.NumLib.Fitting;
using EdsimSettings = Edsim.Properties.Settings;

namespace Sysatro.Edsim
{
    #region class MainForm ///////////////////////////////////////////////////////
    public partial class MainForm
    {
        #region Code ============================================================

        void CodeBuild(ProcessMode aMode)
        {
            // Collapses the Bayes side panel so the compile log in codeSplitter stays in view
            // during the build.
            ToggleSplitPanel(codeSplitter, BayesButton, false);

            if (codeEditor.Document.Text.Trim() == "") compileLog.Out("Nothing to compile");
            else
            {
                // Saves before compiling because CompileCSH is given the file path in
                // captionMacroText, so it compiles what is on disk, not what is in the editor.
                FileSaveMacro();

                if (!HasText(captionMacroText)) compileLog.Out("Please select code library before compile");
                else
                {
                    compileLog.Out(1, "Build " + captionMacroText, 2, null);

                    compileLog.Out("Compile", 0, true);

                    String tAssyPath;
                    // On failure, a non-empty tAssyPath holds the compiler's text, which is logged
                    // instead of a path.
                    if (TWorkModel.CompileCSH(captionMacroText, out tAssyPath))
                    {
                        if (aMode != ProcessMode.Build)
                        {
                            try
                            {
                                // Any exception from loading or running the model is caught here
                                // and logged as its type name plus message, so a bad model never
                                // leaves this method.
                                RunSimulation(aMode);
                            }
                            catch (Exception e)
                            {
                                String s = "BuildCode: " + e.GetType().Name;
                                s += Environment.NewLine + e.Message;
                                compileLog.Out(s);
                            }
                        }
                        else compileLog.Out(1, "Compile complete", 2, false);
                    }
                    else if (tAssyPath != "") compileLog.Out(tAssyPath);
                }
            }
        }

        void RunSimulation(ProcessMode aMode)
        {
            // WatchForEscape runs on a background thread, so it never keeps the process alive
            // after the form closes.
            Thread tThread = new Thread(WatchForEscape);
            tThread.IsBackground = true;
            tThread.Start();

            compileLog.Out("Process", 0, null);

            // The DLL sits beside the source under the same name, e.g. "C:\m\Model.CPL" becomes
            // "C:\m\Model.DLL".
            String tAssyDll = Path.ChangeExtension(captionMacroText, "DLL");

            modelInfo.Model = TWorkModel.CreateFromDLL(tAssyDll);
            modelInfo.Model.Rebuild(true);

            // This output object is local to the run; the Store=, Load= and GetFit plug-in
            // commands use the ssgOutput field instead.
            SsgOutput tOutput = new SsgOutput(modelInfo.Model, chartWorkbookView);

            compileLog.Out("Subscribe", 0, null);

            // Handlers are attached before the run starts so the first simulator and fitter output
            // reaches OnSimOutput and Fit_OutputEvent.
            modelInfo.Model.Simulator.OutputEvent += new SimOutput(OnSimOutput);
            modelInfo.Model.Fitter.OutputEvent += new FitOutput(Fit_OutputEvent);

            modelInfo.Model.Simulator.SmartXend();

            // Menus are switched to their running state here and back in the finally block, so
            // they are restored even when Run or Fit throws.
            UpdateMenuState(true);

            try
            {
                if (aMode == ProcessMode.Run)
                {
                    // The status label is shown only for fitting, which also switches to the chart
                    // tab before it begins.
                    messageStatusLabel.Visible = false;
                    tOutput.Run(SimMode.Standard, true);
                }
                else
                {
                    messageStatusLabel.Visible = true;
                    mainTabs.SelectedTab = chartTab;
                    tOutput.Fit(true);
                }
            }
            finally
            {
                compileLog.Out("Done", false);

                mainTabs.SelectedTab = chartTab;

                UpdateMenuState(false);

                // Panel2.Tag is reset to "0" on every exit from the run, whether or not it
                // succeeded.
                chartMainSplitter.Panel2.Tag = "0";
            }
        }


        #endregion

        #region Actions =========================================================

        void ReplaceAllText(String aWith)
        {
            FindReplaceOptions tOptions = new FindReplaceOptions();

            // "%Name%" has no regex metacharacters, so the regular-expression search matches the
            // placeholder literally.
            tOptions.SearchType = FindReplaceSearchType.RegularExpression;
            tOptions.FindText = "%Name%";
            tOptions.ReplaceText = aWith;

            codeEditor.Document.FindReplace.ReplaceAll(tOptions);
        }

        public void FileCloseObject()
        {
            // Cancel in ConfirmSaveObject only skips the save; the editor is cleared either way.
            ConfirmSaveObject();

            SecondSyntaxEditor.Document.Text = "";
            iObjectMacroPath = null;

            UpdateTabStates();
        }

        public void FileNewObject()
        {
            ConfirmSaveObject();
            // The template is loaded with no path, so the first save goes through Save As.
            SecondSyntaxEditor.Document.LoadFile(Application.StartupPath + "\\ObjectTemplate.CPL");

            iObjectMacroPath = null;

            UpdateTabStates();

            mainTabs.SelectedTab = documentTab;
        }

        public void FileOpenObject()
        {
            ConfirmSaveObject();

            String tPath = "";
            String tFolder = Path.GetDirectoryName(iObjectMacroPath);
            // Path.GetDirectoryName(null) returns null, so with no current object the dialog
            // starts in the bundled EdsimObjectLib.CPM folder.
            if (!HasText(tFolder)) tFolder = Application.StartupPath + "\\EdsimObjectLib.CPM";

            if (FileBox.OpenFile(ref tPath, tFolder, "CPL", "Code Files"))
            {
                SecondSyntaxEditor.Document.LoadFile(tPath);
                // Clearing Modified after loading keeps ConfirmSaveObject from prompting for an
                // untouched file.
                SecondSyntaxEditor.Document.Modified = false;
                iObjectMacroPath = Path.ChangeExtension(tPath, "CPL");

                UpdateTabStates();

                mainTabs.SelectedTab = documentTab;
            }
        }

        public void FileSaveAsObject()
        {
            String tFileName = Path.GetFileNameWithoutExtension(iObjectMacroPath);
            String tPath = Path.GetDirectoryName(iObjectMacroPath);
            if (!HasText(tPath)) tPath = Application.StartupPath + "\\EdsimObjectLib.CPM";

            if (FileBox.SaveFile(ref tFileName, tPath, "CPL", "Code Files", true))
            {
                // The chosen name is forced to the .CPL extension before saving, so later opens,
                // saves and builds all see the same file.
                iObjectMacroPath = Path.ChangeExtension(tFileName, "CPL");
                SecondSyntaxEditor.Document.SaveFile(iObjectMacroPath, LineTerminator.Crlf);
                SecondSyntaxEditor.Document.Modified = false;
            }
        }

        public void FileSaveObject()
        {
            // With no stored path this falls back to Save As; if that is cancelled,
            // iObjectMacroPath stays empty.
            if (HasText(iObjectMacroPath))
            {
                SecondSyntaxEditor.Document.SaveFile(iObjectMacroPath, LineTerminator.Crlf);
                SecondSyntaxEditor.Document.Modified = false;
            }
            else FileSaveAsObject();
        }

        public void ObjectBuild()
        {
            ToggleSplitPanel(editorSplitter, BayesButton, false);

            if (SecondSyntaxEditor.Document.Text.Trim() == "")
                objectLogger.Out("Nothing to build");
            else
            {
                FileSaveObject();

                // Checked after FileSaveObject so that a cancelled Save As stops the build with
                // this message.
                if (!HasText(iObjectMacroPath))
                    objectLogger.Out("Please select object before build");
                else
                {
                    objectLogger.Out(1, "Build " + iObjectMacroPath, 2, null);

                    objectLogger.Out("Compile");

                    String tPath = iObjectMacroPath;
                    String tAssyPath;
                    // The out text is logged after the completion line whenever it is non-empty.
                    Boolean tOK = TWorkModel.CompileCSH(tPath, out tAssyPath);

                    objectLogger.Out(1, "Compile complete", 2, null);
                    if (tAssyPath != "") objectLogger.Out(tAssyPath);
                }
            }
        }

        public void ObjectBuildLibrary()
        {
            objectLogger.Out("Base class library ...");

            // The library's sources are in Objects, where the start's library update and the
            // restore look for its ModObj.dll.
            String tPath = Application.StartupPath + "\\Objects";

            String tAssyPath;
            Boolean tOK = TWorkModel.CompileCSH(tPath, out tAssyPath);

            objectLogger.Out(1, "Compile complete", 2, null);
            if (tAssyPath != "") objectLogger.Out(tAssyPath);
            // A restart is offered only when the library compile succeeds.
            if (tOK) PromptRestart();
        }

        public void ObjectRestoreLibrary()
        {
            Program.RestoreLibrary();
            PromptRestart();
        }

        void PromptRestart()
        {
            String tMsg = "Restart System?";

            if (MessageBoxEx.Show(tMsg, "", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                // Application.Restart closes this instance and starts a new one, which reloads the
                // libraries at startup.
                Application.Restart();
            }
        }

        void ConfirmSaveScript()
        {
            if (codeEditor.Document.Modified)
            {
                String tMsg = "Save changes to code before closing?";

                // Cancel only skips the save; it does not stop whatever called this.
                if (MessageBoxEx.Show(this, tMsg, "", MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    FileSaveMacro();
                }
            }
        }

        void ConfirmSaveObject()
        {
            if (SecondSyntaxEditor.Document.Modified)
            {
                String tMsg = "Save changes to object before closing?";

                if (MessageBoxEx.Show(this, tMsg, "", MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    FileSaveObject();
                }
            }
        }

        public void BuildObjectMenu()
        {
            // The recentFilesMenu field holds the "Add Macro" menu here, and AddInventoryMenu adds
            // to it, so it must be assigned before those calls.
            recentFilesMenu = new ToolStripMenuItem("Add Macro");
            recentFilesMenu.Name = "tsMacroMenu";

            AddInventoryMenu("Inputs", Inventory.Inputs, "Driver");
            AddInventoryMenu("Outputs", Inventory.Outputs, "BackEnd");
            AddInventoryMenu("Compartments", Inventory.Compartments, "Compartment");
            AddInventoryMenu("Transfers", Inventory.Transfers, "Compartment");
            AddInventoryMenu("Effects", Inventory.Effects, "Compartment");
            AddInventoryMenu("Tools", Inventory.Tools, "Tools");
            AddInventoryMenu("Patients", Inventory.Patients, "Patient");

            // Inserted at index 0 so "Add Macro" is the first entry of the macro menu.
            macroMenu.DropDownItems.Insert(0, recentFilesMenu);
        }

        void AddInventoryMenu(String aCat, List<Type> aList, String aBack)
        {
            ToolStripMenuItem tMethodMenu = new ToolStripMenuItem(aCat);
            tMethodMenu.Name = "tsObject_" + aCat;
            recentFilesMenu.DropDownItems.Add(tMethodMenu);

            foreach (Type tType in aList)
            {
                try
                {
                    // Each type is instantiated only to read its Description for the tooltip; a
                    // type whose constructor throws or that is not a TObject is skipped by the
                    // empty catch and gets no entry.
                    TObject tObject = (TObject)Activator.CreateInstance(tType);
                    ToolStripMenuItem tTypeMenu = new ToolStripMenuItem(tType.Name);
                    tTypeMenu.Name = "tsObject_" + tType.Name;
                    // Tag carries the category's back-end name, e.g. "Compartment" for Transfers
                    // and Effects, for OnMacroMenuClick to read.
                    tTypeMenu.Tag = aBack;
                    tTypeMenu.ToolTipText = tObject.Description;

                    tTypeMenu.Click += new EventHandler(OnMacroMenuClick);
                    tMethodMenu.DropDownItems.Add(tTypeMenu);
                }
                catch { }
            }
        }

        void InitializePlugins()
        {
            plugManager = new PlugMan(mainTabs, keyboard);

            // All five handlers are attached before LoadPlugIns so events raised while plug-ins
            // load are handled.
            plugManager.Load += new LoadEventHandler(HandlePlugLoad);
            plugManager.Build += new BuildEventHandler(HandlePlugBuild);
            plugManager.Comm += new CommEventHandler(HandlePlugComm);
            plugManager.Progress += new ProgressEventHandler(HandlePlugProgress);
            plugManager.Status += new StatusEventHandler(HandlePlugStatus);
            plugManager.LoadPlugIns(null);
        }

        public void GuiScale(Boolean fromResize = false)
        {
            // A hidden form is not scaled; the next resize or call applies the factor.
            if (!Visible) return;

            Double s = 1;

            if (workbookView.ActiveWorksheet != null && diagramSplit != null)
            {
                s = (EdsimSettings.Default.ScaleInput) ? scaleFactor : 1;
                // Zoom is a whole percent, e.g. a scaleFactor of 0.875 gives (int)87.5 = 87.
                workbookView.ActiveWorksheet.WindowInfo.Zoom = (int)(s * 100);
                // The diagram panel keeps its Tag width scaled from the right edge, e.g. width
                // 1000, Tag 400, s 0.875 gives a splitter distance of 1000 - 350 = 650, never
                // below 0.
                if (fromResize) diagramSplit.SplitterDistance = Math.Max(0, diagramSplit.Width - (int)(s * (Int32)diagramSplit.Tag));
            }
            if (chartWorkbookView.ActiveWorksheet != null)
            {
                s = (EdsimSettings.Default.ScaleOutput) ? scaleFactor : 1;
                chartWorkbookView.ActiveWorksheet.WindowInfo.Zoom = (int)(s * 100);
            }
            if (diagramView != null)
            {
                s = (EdsimSettings.Default.ScaleDiagram) ? scaleFactor : 1;
                diagramView.ZoomFactor = (float)(int)(s * 100);
            }
            // Parameter controls are resized only when the track bars would be taller than 150
            // pixels, e.g. Panel2 height 500 and first track top 100 give 500 - 100 - 180 = 220,
            // so they resize.
            if (fromResize && chartMainSplitter.Panel2.Height - trackBars[0].Top - 180 > 150)
            {
                parameterGroup.Height = chartMainSplitter.Panel2.Height - parameterGroup.Top - 10;
                minCaption.Top = parameterGroup.Height - 35;
                foreach (TextBox tText in valueBoxes) tText.Top = parameterGroup.Height - 38;
                foreach (TrackBar tTrack in trackBars) tTrack.Height = chartMainSplitter.Panel2.Height - tTrack.Top - 180;
            }
            // Plug-ins are not rescaled while the input workbook has focus.
            if (plugManager != null && !workbookView.ContainsFocus)
            {
                s = (EdsimSettings.Default.ScalePlugIns) ? scaleFactor : 1;
                // The plug-in factor is the view factor times Program.ZOOM, kept between 0.1 and
                // 4.
                s = Math.Min(Math.Max(s * Program.ZOOM, 0.1), 4);
                plugManager.Resize(s);
            }
        }

        #endregion

        #region Events for plug-in language sheet =================================================================

        String HandlePlugLoad(String aData, ref TWorkModel aModel)
        {
            // The model is reset first, so empty data builds and returns the reset model without
            // extracting saved settings.
            ResetModel(false);
            if (aData == null || aData == "") return HandlePlugBuild(ref aModel, false);

            XmlDocument tXML = new XmlDocument();
            // LoadXml throws XmlException on malformed data, which leaves this handler with the
            // model already reset.
            tXML.LoadXml(aData);

            modelInfo.Model = LoadModelFromXml(tXML, false);

            return HandlePlugBuild(ref aModel, true);
        }

        /// <summary>
        /// Returns the rebuilt model and its diagram as XML (Edsim/TWorkModel, Edsim/Diagram) and hands the model back through
        /// aModel. A failed build returns null and leaves aModel untouched.
        /// </summary>
        String HandlePlugBuild(ref TWorkModel aModel, Boolean aLoad)
        {
            // Plot, sim/fit and report settings are taken from the newly loaded model before
            // ModelBuild, so the build uses them.
            if (aLoad)
            {
                modelInfo.ExtractPlotSettings();
                modelInfo.ExtractSimFitSettings();
                modelInfo.ExtractReportSettings();
            }

            if (ModelBuild(false))
            {
                aModel = modelInfo.Model;

                // The XML is built only after a successful build, so it always describes the model
                // handed back in aModel.
                XmlDocument tXML = CreateModelXml(null);
                return tXML.OuterXml;
            }
            else return null;
        }

        void HandlePlugComm(PlugEventArgs aEventArgs)
        {
            String tText = "";
            if (aEventArgs.Data != null) tText = aEventArgs.Data.ToString();

            // Plug-in commands arrive as one comma-separated string, such as
            // "Store=,plotter,command", "Create=,type,name,x,y" or "Start,\file". The fields after the keyword
            // are read by position, so a message with too few fields throws
            // IndexOutOfRangeException.
            String[] tSplit = tText.Split(new Char[] { ',' });

            if (tText == "Query")
            {
                // Query only shows the selected object; QueryRun and Simulate also run the model.
                if (modelInfo.Object != null) ShowObject(modelInfo.Object);
            }
            else if (tText == "QueryRun" || tText == "Simulate")
            {
                if (modelInfo.Object != null) ShowObject(modelInfo.Object);
                ModelRunNorm();
            }
            else if (tText.StartsWith("Store="))
            {
                String tPlotter = tSplit[1];
                String tCommand = tSplit[2];

                // Only series with no markers are stored, so marker-drawn series on the "Chart"
                // sheet are left out.
                IChart tChart = ((IChartSheet)chartWorkbookView.ActiveWorkbook.Sheets["Chart"]).Chart;
                List<ISeries> tSeries = new List<ISeries>();
                for (Int32 i = 0; i < tChart.SeriesCollection.Count; i++)
                {
                    ISeries tRange = tChart.SeriesCollection[i];
                    if (tRange.MarkerStyle == MarkerStyle.None)
                    {
                        tSeries.Add(tChart.SeriesCollection[i]);
                    }
                }

                ssgOutput.StoreECX(tPlotter, tSeries, "", tCommand, null, true);
            }
            else if (tText.StartsWith("Load="))
            {
                String tPlotter = tSplit[1];
                // The store-all flag is set by any third field, e.g. "Load=,p" gives two fields
                // and false, "Load=,p,all" gives three and true.
                Boolean tAll = !(tSplit.Length <= 2);

                ssgOutput.LoadECX(tPlotter, tAll);
            }
            else if (tText.StartsWith("Enable=") || tText.StartsWith("Lock,"))
            {
                // The message is already split on commas, so only one tab name reaches EnableTabs,
                // e.g. "Enable=,Chart,Input" enables just Chart.
                EnableTabs(tSplit[1]);
            }
            else if (tText.StartsWith("Disable=") || tText.StartsWith("UnLock,"))
            {
                ResetTabs(tSplit[1]);
            }
            else if (tText.StartsWith("Open=") || tText.StartsWith("Start,"))
            {
                try
                {
                    // The target is resolved against the startup folder and started only if the
                    // full path stays inside it, e.g. "Start,\docs\a.pdf" opens, while "\..\x.exe"
                    // resolves outside and is skipped; any failure is swallowed.
                    String tBase = Path.GetFullPath(Application.StartupPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    String tFile = Path.GetFullPath(Application.StartupPath + tSplit[1]);
                    if (tFile.StartsWith(tBase, StringComparison.OrdinalIgnoreCase))
                        System.Diagnostics.Process.Start(tFile);
                }
                catch { }
            }
            else if (tText.StartsWith("Create="))
            {
                // float.Parse uses the current culture, so coordinates must be written in its
                // number format or FormatException is thrown.
                CreateObjectAt(tSplit[1], tSplit[2], float.Parse(tSplit[3]), float.Parse(tSplit[4]));
            }
            else if (tText.StartsWith("Link="))
            {
                LinkNodes(tSplit[1], tSplit[2]);
            }
            else if (tText.StartsWith("Remove="))
            {
                RemoveNode(tSplit[1]);
            }
            else if (tText.StartsWith("GetFit"))
            {
                // A new SsgOutput replaces the field for the current model before the fit results
                // go to the "Fitting With Base Model" sheet.
                ssgOutput = new SsgOutput(modelInfo.Model, chartWorkbookView);
                ssgOutput.PostFit(chartWorkbookView.ActiveWorkbook.Worksheets["Fitting With Base Model"]);

                chartWorkbookView.ActiveWorkbook.Worksheets["Fitting With Base Model"].Select();
            }
        }

        void HandlePlugProgress(PlugEventArgs aInfo)
        {
            // Data must be a boxed Int32; any other type throws InvalidCastException.
            progressBar.Update((Int32)aInfo.Data);
        }

        /// <summary>
        /// Handles three cases: a range reports its validation error or status, a string becomes
        /// the status text, and null clears the label and stops the timer. Other data leaves the
        /// label as it was. The label text is always returned.
        /// </summary>
        String HandlePlugStatus(PlugEventArgs aEventArgs)
        {
            if (aEventArgs.Data is IRange)
            {
                IRange tRange = aEventArgs.Data as IRange;
                if (tRange.Validation.ErrorMessage != "")
                {
                    StatusLabel.Text = "Warning - Unable to connect input to model: " + tRange.Validation.ErrorMessage;

                    if (EdsimSettings.Default.ErrorDialog)
                        MessageBoxEx.Show(StatusLabel.Text);
                    StatusTimer.Start();
                }
                else
                {
                    ShowValidationStatus(tRange);
                }
            }
            else if (aEventArgs.Data is String)
            {
                StatusLabel.Text = aEventArgs.Data as String;
                // The strip is refreshed at once so the text shows before any dialog or long work
                // that follows.
                StatusLabel.GetCurrentParent().Refresh();

                if (EdsimSettings.Default.ErrorDialog)
                    MessageBoxEx.Show(StatusLabel.Text);
                StatusTimer.Start();
            }
            else
            {
                if (aEventArgs.Data == null)
                {
                    StatusTimer.Stop();
                    StatusLabel.Text = "";
                }
            }
            return StatusLabel.Text;
        }

        #endregion

        #region Events ============================================================
        void OnFormResize(object sender, EventArgs e)
        {
            // The on-screen keyboard is resized even when the scaling below is skipped.
            if (keyboard != null) keyboard.ResizeKeyboard();

            // Scaling needs both reference sizes; a zero would divide by zero.
            if (minValue == 0 || maxValue == 0) return;
            // A minimized form has no usable client area, so the factor is left unchanged.
            if (WindowState == FormWindowState.Minimized) return;

            // do Scale

            Double tScaleX = (mainTabs.ClientSize.Width) / minValue;
            Double tScaleY = (mainTabs.ClientSize.Height) / maxValue;
            // The smaller ratio keeps content inside both dimensions, e.g. 1200/1000 = 1.2 and
            // 700/800 = 0.875 give 0.875, then kept between 0.1 and 4.
            scaleFactor = Math.Min(tScaleX, tScaleY);
            scaleFactor = Math.Min(Math.Max(scaleFactor, 0.1), 4);

            GuiScale(true);
        }

        void EnableTabs(String aList)
        {
            // Locks the form to the named tabs: menus, toolbar and every tab are disabled, then
            // only tabs whose key is "tab" plus a listed name are enabled again.
            mainMenu.Enabled = false;
            mainToolStrip.Enabled = false;

            foreach (TabPage tPage in mainTabs.TabPages) tPage.Enabled = false;
            foreach (TabPage tPage in mainTabs.TabPages) guiState.TabState(tPage.Text, false, false);

            String[] tSplit = aList.Split(new Char[] { ',' });
            foreach (String tPage in tSplit)
            {
                if (mainTabs.TabPages.ContainsKey("tab" + tPage))
                {
                    guiState.TabState(tPage, true, false);
                    mainTabs.TabPages["tab" + tPage].Enabled = true;
                }
            }
            // Settings is always kept available while the form is locked.
            guiState.TabState("Settings", true, true);
        }

        void ResetTabs(String aList)
        {
            mainMenu.Enabled = true;
            mainToolStrip.Enabled = true;

            foreach (TabPage tPage in mainTabs.TabPages) tPage.Enabled = true;
            chartWorkbookView.Enabled = true;

            foreach (TabPage tPage in mainTabs.TabPages) guiState.TabState(tPage.Text, true, false);
            // After everything is re-enabled, the usual tab and menu rules are applied again.
            UpdateTabStates();
            UpdateMenuState(false);
        }

        private DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons)
        {
            return MessageBoxEx.Show(text, caption, buttons);
        }
        #endregion
    }
    #endregion
}
