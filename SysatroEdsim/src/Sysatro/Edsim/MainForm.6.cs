/*
 * Part of the main form that edits, saves and compiles a C# model source held in reportEditor,
 * hosts plug-ins through PlugMan events, scales the GUI to the window size and wires up the
 * spreadsheet views. documentPath links the file commands: open and save set it, close and new
 * clear it, and ObjectBuild compiles only after a save has produced a path. OnFormResize computes
 * scaleFactor, and GuiScale applies it to the workbook, chart, diagram and plug-in views. The
 * plug-in handlers rebuild the model held in modelInfo and drive tabs and charts from
 * comma-separated command strings.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;
using System.Resources;
using System.Windows.Forms;

using Microsoft.Win32;
using System.Management;

using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Drawing.Printing;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Advanced.Cells;
using SpreadsheetGear.CustomFunctions;

using MindFusion.Diagramming;

using Sysatro.Dialogs;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.FileLib;
using Sysatro.Edsim.NumLib;
using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.XmlLib;

using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.ModSim;

using Launcher;


namespace Sysatro.Edsim
{
    ///<summary>Summary description for MainForm.</summary>
    public partial class MainForm : System.Windows.Forms.Form
    {

        //############################
        //### Program object items ###
        //############################

        //### Object menu methods ###
        public void BuildObjectMenu()
        {
            //object menu header
            extraMenuItem = new System.Windows.Forms.MenuItem("&Model");

            //Add menu
            toolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem("Add");
            // The Add menu is created under this name and filled by AddObjectSubmenu, which
            // appends to this same toolStripMenuItem field, so it must be assigned before those
            // calls.
            toolStripMenuItem.Name = "miObjAdd";

            // Each call adds one named entry both to the Add drop-down and to the separate Model
            // top menu; the type list and default-name arguments are passed along but are not read
            // by AddObjectSubmenu.
            AddObjectSubmenu("Inputs", ModLib.Inventory.Inputs, "objInpDefault");
            AddObjectSubmenu("Outputs", ModLib.Inventory.Outputs, "objOutDefault");
            AddObjectSubmenu("Compartments", ModLib.Inventory.Compartments, "objCmpDefault");
            AddObjectSubmenu("Transfers", ModLib.Inventory.Transfers, "objTrnDefault");
            AddObjectSubmenu("Effects", ModLib.Inventory.Effects, "objEftDefault");
            AddObjectSubmenu("Tools", ModLib.Inventory.Tools, "objTolDefault");
            AddObjectSubmenu("Patients", ModLib.Inventory.Patients, "objPatDefault");

            // Inserting at index 0 places Add first in the graph menu.
            graphMenuItem.DropDownItems.Insert(0, toolStripMenuItem);
        }

        /// <summary>
        /// Builds two menu items with the same caption, one a ToolStripMenuItem under Add and one a
        /// classic MenuItem under extraMenuItem, naming them with the caption as suffix, e.g.
        /// "tsmObjAdd_Inputs" and "miObjAdd_Inputs".
        /// </summary>
        private void AddObjectSubmenu(string a, List<Type> types, string e)
        {
            //create tool strip menu item
            System.Windows.Forms.ToolStripMenuItem tsmNewMenuItem = new System.Windows.Forms.ToolStripMenuItem(a);
            tsmNewMenuItem.Name = "tsmObjAdd_" + a;
            toolStripMenuItem.DropDownItems.Add(tsmNewMenuItem);

            //create top menu item
            System.Windows.Forms.MenuItem mnuNewMenuItem = new System.Windows.Forms.MenuItem(a);
            mnuNewMenuItem.Name = "miObjAdd_" + a;
            extraMenuItem.MenuItems.Add(mnuNewMenuItem);
        }

        //### Object file methods ###

        public void FileCloseObject()
        {
            // The save prompt comes first so edits can be written before the editor text and path
            // are cleared.
            ConfirmSaveChanges2();
            reportEditor.Document.Text = "";
            documentPath = null;
            UpdateTabStates();
        }

        public void FileNewObject()
        {
            ConfirmSaveChanges2();

            // A new model starts from the New.cs template beside the executable; clearing
            // documentPath makes the first save go through Save As.
            reportEditor.Document.LoadFile(Application.StartupPath + "\\New.cs");
            documentPath = null;
            UpdateTabStates();

            mainTabs.SelectedTab = editorTab;
        }

        public void FileOpenObject()
        {
            ConfirmSaveChanges2();

            string sFile = "";
            // With no current document, Path.GetDirectoryName(null) returns null, so the
            // UserModels folder under the startup path is used instead.
            string sDir = Path.GetDirectoryName(documentPath);
            if (!HasText(sDir))
            {
                sDir = Application.StartupPath + "\\UserModels";
            }
            if (FileBox.OpenFile(ref sFile, //file
                sDir,
                "CSharp Files|*.cs|Text Files|*.txt|All Files|*.*",
                "cs"))
            {
                reportEditor.Document.LoadFile(sFile);
                // Loading counts as unmodified, so the save prompt only fires after real edits.
                reportEditor.Document.Modified = false;
                // The stored path always gets a .cs extension, so a model opened from a .txt file
                // is saved later as a .cs file next to it.
                documentPath = Path.ChangeExtension(sFile, "cs");

                UpdateTabStates();

                mainTabs.SelectedTab = editorTab;
            }
        }

        public void FileSaveAsObject()
        {
            // Only the bare name is offered in the dialog; the folder falls back to UserModels
            // when there is no current path.
            string sFile = Path.GetFileNameWithoutExtension(documentPath);
            string sDir = Path.GetDirectoryName(documentPath);
            if (!HasText(sDir))
            {
                sDir = Application.StartupPath + "\\UserModels";
            }
            if (FileBox.SaveFile(ref sFile, //file
                sDir, //dir
                "CSharp Files|*.cs|Text Files|*.txt|All Files|*.*", //filter
                "cs", true)) //ext
            {
                // Whatever extension the user typed is replaced by .cs before saving with Windows
                // line endings.
                documentPath = Path.ChangeExtension(sFile, "cs");
                reportEditor.Document.SaveFile(documentPath, ActiproSoftware.SyntaxEditor.LineTerminator.Windows);
                reportEditor.Document.Modified = false;
            }
        }

        public void FileSaveObject()
        {
            // With no stored path the save is routed through Save As; if that dialog is cancelled,
            // documentPath stays empty.
            if (HasText(documentPath))
            {
                reportEditor.Document.SaveFile(documentPath, ActiproSoftware.SyntaxEditor.LineTerminator.Windows);
                reportEditor.Document.Modified = false;
            }
            else
            {
                FileSaveAsObject();
            }
        }

        //### Object build methods ###

        public void ObjectBuild()
        {
            // Whitespace-only text counts as blank and nothing is saved or compiled.
            if (reportEditor.Document.Text.Trim() == "") 
            { 
                traceLogger.Out("New model is blank.");
                return;
            }
            // Saving first makes the compiler read the current editor text from disk; a cancelled
            // Save As leaves no path, caught by the next check.
            FileSaveObject();
            if (!HasText(documentPath))
            {
                traceLogger.Out("Unable to build model.  Please save model first.");
                return;//save first
            }
            traceLogger.Out(1, "Building Model: " + documentPath, 2);
            traceLogger.Out("...");

            // CompileCSH returns messages through m; the result flag is ignored here, and any text
            // in m is logged after the completion line.
            string m; ModWrk.TWorkModel.CompileCSH(documentPath, out m);

            traceLogger.Out(1, "...Model Built", 2);
            if (m!="")
                traceLogger.Out(m);
        }

        public void ObjectBuildLibrary()
        {
            traceLogger.Out("Recompiling library...");
            // The library is rebuilt from a fixed source file under the Sysatro folder beside the
            // executable.
            string filepath = Application.StartupPath + @"\Sysatro\Edsim_UserModel._cs";
            string m;
            bool success = ModWrk.TWorkModel.CompileCSH(filepath, out m);
            traceLogger.Out(1, "...Compilation complete.", 2);
            if (m != "")
                traceLogger.Out(m);

            // A restart is offered only when compilation succeeded, so a failed build keeps the
            // running session.
            if (success)
                PromptRestart();
        }

        public void ObjectRestoreLibrary()
        {
            // Deletes the library inventory through ProgramStarter, then offers a restart for the
            // change to take effect.
            ProgramStarter.DelLibInventory();
            PromptRestart();
        }

        private void PromptRestart()
        {
            string message = "Restart now?";
            // Cancel leaves the program running; OK calls Application.Restart.
            if (MessageBoxEx.Show(message, "Restart Edsim++",MessageBoxButtons.OKCancel) == DialogResult.OK)
                Application.Restart();
        }

        //### Generic object methods ##############################################

        private void ConfirmSaveChanges2()
        {
            // Choosing Cancel only skips the save; the calling command still goes on to clear,
            // replace or open over the document.
            if (reportEditor.Document.Modified)
            {
                if (MessageBoxEx.Show(this, "Current model has been modified, save changes?", "", MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    FileSaveObject();
                }
            }
        }

        //### Plugins ##################################################################################
        void InitPlugins()
        {
            // The manager receives the tab control and the virtual keyboard, and the form then
            // handles its load, build, comm, progress and status events.
            plugManager = new PlugMan(mainTabs, virtualKeyboard);
            plugManager.LoadPlugIns(null);
            plugManager.Load += new LoadEventHandler(OnPluginLoad);			
            plugManager.Build += new BuildEventHandler(OnPluginBuild);
            plugManager.Comm += new CommEventHandler(OnPluginComm);
            plugManager.Progress += new ProgressEventHandler(OnPluginProgress);
            plugManager.Status += new StatusEventHandler(OnPluginStatus);
        }

        public void GuiScale(bool fromResize = false)
        {
            // Scaling is skipped while the form is hidden.
            if (Visible == false) return;

            double k = 1;
            if (workbookView.ActiveWorksheet != null && ModelSplit != null)
            {
                // Each view has its own setting; when it is off, k stays 1 and the view is shown
                // at 100%. For example scaleFactor 0.8 gives Zoom 80.
                k = global::Edsim.Properties.Settings.Default.ScaleInput ? scaleFactor : 1;
                workbookView.ActiveWorksheet.WindowInfo.Zoom = (int)(k * 100); //scale gui

                if (fromResize)
                {
                    // Tag holds the right-panel width recorded in InitSpreadsheet, so that panel
                    // keeps a scaled width: with width 1000, Tag 300 and k 0.8, the splitter goes
                    // to 1000 - 240 = 760, never below 0.
                    ModelSplit.SplitterDistance = Math.Max(0, ModelSplit.Width - (int)(k * (int)ModelSplit.Tag));
                }
            }

            if (chartView.ActiveWorksheet != null)
            {
                k = global::Edsim.Properties.Settings.Default.ScaleOutput ? scaleFactor : 1;
                chartView.ActiveWorksheet.WindowInfo.Zoom = (int)(k * 100); //scale gui
            }

            if (diagramView != null)
            {
                k = global::Edsim.Properties.Settings.Default.ScaleDiagram ? scaleFactor : 1;
                // The factor is truncated to a whole percentage before conversion, matching the
                // worksheet zoom.
                diagramView.ZoomFactor = (float)((int)(k*100));
            }

            // The parameter controls are stretched only when the first track bar would stay taller
            // than 150 pixels; every bar gets height container height minus its top minus 180, and
            // the text boxes and minimum label follow the group box bottom.
            if (fromResize && detailsSplitContainer.Height - trackBars[0].Top - 180 > 150)
            {
                parametersGroupBox.Height = detailsSplitContainer.Height - parametersGroupBox.Top - 10;
                minimumLabel.Top = parametersGroupBox.Height - 35;
                foreach (TextBox t in valueTextBoxes)
                {
                    t.Top = parametersGroupBox.Height - 38;
                }
                foreach (TrackBar s in trackBars)
                {
                    s.Height = detailsSplitContainer.Height - s.Top - 180;
                }
            }

            // Plug-ins are not resized while the workbook view holds focus.
            if (plugManager != null && (!workbookView.ContainsFocus))
            {
                k = global::Edsim.Properties.Settings.Default.ScalePlugIns ? scaleFactor : 1;
                // The plug-in scale multiplies the GUI factor and is clamped to 0.1..4, e.g. 0.8 *
                // 1.5 = 1.2.
                k = Math.Min(Math.Max(k * ProgramStarter.PluginScale, 0.1), 4.0);
                plugManager.Resize(k);
            }
        }

        private string OnPluginLoad(string json, ref ModWrk.TWorkModel mdl)
        {
            // The current model is reset before anything is loaded.
            ResetModel(false);
            
            // An empty string means no saved model, so the current state is built without pulling
            // plot, fit or report settings.
            if (json == null || json == "")
            {
                return OnPluginBuild(ref mdl, false);
            }
            
            XmlDocument xmlCurrentModel = new XmlDocument();
            // The string is parsed as XML; LoadXml throws on malformed input and nothing here
            // catches it.
            xmlCurrentModel.LoadXml(json);
            modelInfo.Model = LoadModelFromXml(xmlCurrentModel, false);

            // Passing true makes the build first copy plot, simulation/fit and report settings
            // from the loaded model.
            return OnPluginBuild(ref mdl, true);
        }

        private string OnPluginBuild(ref ModWrk.TWorkModel trw, bool loaded=false)
        {
            //put plot options into xml model
            if (loaded)
            {
                modelInfo.ExtractPlotSettings();
                modelInfo.ExtractSimFitSettings();
                modelInfo.ExtractReportSettings();
            }

            // A failed build returns null to the plug-in and leaves trw unchanged.
            if (!ModelBuild(false)) return null;
            trw = modelInfo.Model;
            // The result is the OuterXml of the filename attribute on the sims node of the report
            // XML, i.e. text of the form filename="...".
            return BuildReportXml().SelectSingleNode("//sims/@filename").OuterXml;

        }

        private void OnPluginComm(PlugEventArgs e)
        {
            string cmd = "";
            // Commands are strings whose comma-separated fields follow the command word; a null
            // payload matches none of the branches.
            if (e.Data != null) cmd = e.Data.ToString();
            if (cmd == "Refresh OuterXml")
            {
                if (modelInfo.Object != null)
                    BindObjectToSheet(modelInfo.Object);
            }
            else if (cmd == "Redraw Views")
            {
                if (modelInfo.Object != null)
                    BindObjectToSheet(modelInfo.Object);
                // Redraw also reruns the model after rebinding the object to its sheet.
                ModelRunNorm();
            }

            else if (cmd.StartsWith("store lteam"))
            {
                string[] stuff = cmd.Split(',');
                // Expected form: "store lteam,path,title"; fewer fields make the index throw.
                string filepath = stuff[1];

                //the series that we want to write out
                string title = stuff[2];

                //all the series in the chart
                IChart chart = ((IChartSheet)chartView.ActiveWorkbook.Sheets["Chart"]).Chart;
                ISeriesCollection series = chart.SeriesCollection;


                //copy all series but error bars
                List<ISeries> serieslist = new List<ISeries>();
                for(int i = 0; i < series.Count; i++)
                {
                    ISeries serie = series[i];
                    // Only series without markers are kept, which excludes the marker-drawn
                    // error-bar series.
                    if(serie.MarkerStyle == MarkerStyle.None)
                    {
                        //don't store error bars
                        serieslist.Add(chart.SeriesCollection[i]);
                        
                    }
                }

                //write them out
                output.StoreECX(filepath, serieslist, "", title, null, true);
            }
            else if (cmd.StartsWith("read lteam"))
            {
                string[] stuff = cmd.Split(',');
                string path = stuff[1];
                // Any third field, whatever its value, sets the open flag for LoadECX.
                bool open = stuff.Length > 2 ? true : false;
                output.LoadECX(path,open);
            }
            else if (cmd.StartsWith("ChangeTab"))
            {
                string tabname = cmd.Split(',')[1];
                // Locks the GUI to the named tab until a readTab command restores it.
                ActivateTabSection(tabname);
            }
            else if (cmd.StartsWith("readTab"))
            {
                string tabname = cmd.Split(',')[1];
                RestoreTabSections(tabname);
            }
            else if (cmd.StartsWith("exec"))
            {
                try
                {
                // The target is resolved relative to the startup folder, and the process starts
                // only when the full path begins with that folder plus a separator; any exception,
                // such as a missing field or file, is swallowed.
                string baseDir = Path.GetFullPath(Application.StartupPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string target = Path.GetFullPath(Application.StartupPath + cmd.Split(',')[1]);
                if (target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                {
                    Process p = new Process();
                    p.StartInfo.FileName = target;
                    p.Start();
                }
                }
                catch
                {
                }
            }
        }

        //// Progress
        void OnPluginProgress(PlugEventArgs e)
        {
            // The payload must be an int; any other type makes the cast throw.
            progressBar.Update((int)e.Data);
        }

        //// Status
        string OnPluginStatus(PlugEventArgs e)
        {
            // A cell payload shows its validation error or, with none, the normal validation
            // status; a string is shown as a message; null clears the label and stops blinking;
            // any other type leaves the label as it is.
            if (e.Data is IRange)
            {
                IRange cell = e.Data as IRange;
                if (cell.Validation.ErrorMessage != "")
                {
                    messageStatusLabel.Text = "Invalid Entry in Cell: " + cell.Validation.ErrorMessage;
                    if (global::Edsim.Properties.Settings.Default.ErrorDialog)
                    {
                        MessageBoxEx.Show(messageStatusLabel.Text);
                    }
                    // The optional dialog follows the ErrorDialog setting, while blinking always
                    // starts.
                    blinkTimer.Start();
                }
                else
                {
                    ShowValidationStatus(cell);
                }
            }
            else if (e.Data is string)
            {
                messageStatusLabel.Text = e.Data as string;
                if (global::Edsim.Properties.Settings.Default.ErrorDialog)
                {
                    MessageBoxEx.Show(messageStatusLabel.Text);
                }
                blinkTimer.Start();
            }
            else if (e.Data == null)
            {
                blinkTimer.Stop();
                messageStatusLabel.Text = "";
            }
            // The label text is returned so the plug-in sees what is displayed.
            return messageStatusLabel.Text;
        }

        private void OnFormResize(object sender, EventArgs e)
        {
            if (virtualKeyboard != null) 
                virtualKeyboard.ResizeKeyboard();

            // minimumValue and maximumValue act as the reference width and height, and scaling is
            // skipped while either is zero, which also avoids dividing by zero.
            if (minimumValue == 0.0 || maximumValue == 0.0)
                return;
            if (WindowState == FormWindowState.Minimized)
                return;
            double wr;
            double hr;
            wr = mainTabs.ClientSize.Width / minimumValue;
            hr = mainTabs.ClientSize.Height / maximumValue;
            // The smaller ratio wins so the layout fits both ways: a 1200x800 client against 1000
            // and 1000 gives min(1.2, 0.8) = 0.8, then clamped to 0.1..4.
            scaleFactor = Math.Min(wr, hr);
            scaleFactor = Math.Min(Math.Max(scaleFactor, 0.1), 4.0);

            GuiScale(true);
        }

        private void ActivateTabSection(string tabname)
        {
            // Menus, toolbar and every tab page are disabled and every tab state set off, then
            // only the page keyed "tpg" plus the name is enabled, with the Input state turned back
            // on.
            mainMenu.Enabled = false; mainToolStrip.Enabled = false;
            foreach (TabPage tab in mainTabs.TabPages) tab.Enabled = false;
            foreach (TabPage tab in mainTabs.TabPages) guiState.TabState(tab.Text, false, false);
            guiState.TabState(tabname, true, false);
            mainTabs.TabPages["tpg" + tabname].Enabled = true;
            guiState.TabState("Input", true, true);
        }
        private void RestoreTabSections(string tabname)
        {
            // Re-enables everything turned off by ActivateTabSection, including the chart view,
            // then recomputes tab and menu states.
            mainMenu.Enabled = true; mainToolStrip.Enabled = true;
            foreach (TabPage tab in mainTabs.TabPages) tab.Enabled = true;
            this.chartView.Enabled = true;
            foreach (TabPage tab in mainTabs.TabPages) guiState.TabState(tab.Text, true, false);
            UpdateTabStates();
            UpdateMenuStates(false);
        }

        private DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons)
        {
            return MessageBoxEx.Show(text, caption, buttons);
        }

        private void InitSpreadsheet()
        {
            // The command manager must exist before the Copy and Paste handlers run.
            commandManager = new EdsimCommandManager(workbookView.ActiveWorkbookSet);
            CreateCellContextMenu();
            workbookView.BackgroundCalculation = false;
            chartView.BackgroundCalculation = false;
            workbookView.ActiveWorkbookSet.Add(MainForm.GetUnit.Singleton(modelInfo));
            ModelSplit.Panel2Collapsed = true;
            // Recorded after collapsing the panel: the right panel width, which GuiScale keeps
            // when the form resizes.
            ModelSplit.Tag = ModelSplit.Width - ModelSplit.SplitterDistance;
            UpdateToggleIcon(ModelSplit, ModelSaveButton);
            // The column scroll bar covers columns 0..22; OnRangeSelectionChanged clamps its value
            // to this maximum.
            columnScrollBar.Maximum = 22;
            ResetCheckBoxes();
            ResetWorksheet();
        }

        private void CreateCellContextMenu()
        {
            contextMenu2 = new ContextMenuStrip();
            contextMenu2.Items.Add("Cut", null, new EventHandler(OnCut));
            contextMenu2.Items.Add("Copy", null, new EventHandler(OnCopy));
            contextMenu2.Items.Add("Paste", null, new EventHandler(OnPaste));
            contextMenu2.Items.Add(new ToolStripSeparator());
            contextMenu2.Items.Add("Clear", null, new EventHandler(OnClear));
            workbookView.ContextMenuStrip = contextMenu2;
            contextMenu2.ShowImageMargin = false;
        }

        public void MiniCharts()
        {
            boldButton.Checked = !boldButton.Checked;
            if (!boldButton.Checked)
            {
                ClearDiagramImages();
                return;
            }
            UpdateDiagramImages();
        }

        public void ShowProps()
        {
            ToggleSplitPanel(ModelSplit, ModelSaveButton, null);
        }

        public virtual void OnCut(object sender, EventArgs e)
        {
            // Copy must run before Clear, otherwise the clipboard would get emptied cells.
            OnCopy(sender, e);
            OnClear(sender, e);
        }

        public virtual void OnCopy(object sender, EventArgs e)
        {
            CommandRange.Copy copy = new CommandRange.Copy(workbookView.RangeSelection);
            commandManager.Execute(copy);
        }

        public virtual void OnPaste(object sender, EventArgs e)
        {
            // Pastes values only, so formats and formulas from the source are not taken over.
            CommandRange.PasteSpecial paste = new CommandRange.PasteSpecial(workbookView.RangeSelection, PasteType.Values, PasteOperation.None, false, false);
            commandManager.Execute(paste);
        }

        public virtual void OnClear(object sender, EventArgs e)
        {
            workbookView.RangeSelection.ClearContents();
        }

        private void ValidateModelBeforeTabChange(object sender, TabControlCancelEventArgs e)
        {
            // Switching tabs is refused while the model fails to build.
            if (!ModelBuild(true))
                e.Cancel = true;
        }

        private void OnTabSelected(object sender, TabControlEventArgs e)
        {
            UpdateMenuStates(false);
            if (e.TabPage == modelTab)
            {
                BindObjectToSheet(modelInfo.Object);
                if (!ModelSplit.Panel2Collapsed)
                    workbookView.Select();
            }
            else
            {
                // Leaving the model tab runs the sheet action for the current object.
                ExecuteSheetAction(modelInfo.Object, true);
            }
        }

        private void OnShowError(object a, SpreadsheetGear.Windows.Forms.ShowErrorEventArgs e)
        {
            // Marking the error handled keeps the view from showing its own error display.
            e.Handled = true;
        }

        private void OnColumnScroll(object a, System.Windows.Forms.ScrollEventArgs e)
        {
            // Moves the active cell by the difference between scroll value and current column,
            // e.g. column 3 and value 7 gives offset 4, landing on column 7 in the same row.
            workbookView.ActiveCell.Offset(0, e.NewValue - workbookView.ActiveCell.Column).Activate();
        }

        private void OnScrollPositionChanged(object sender, SpreadsheetGear.Windows.Forms.ScrollPositionChangedEventArgs e)
        {
            if (virtualKeyboard != null)
                virtualKeyboard.PositionKeyboard(workbookView);
        }

        private void OnRangeSelectionChanged(object sender, SpreadsheetGear.Windows.Forms.RangeSelectionChangedEventArgs e)
        {
            if (virtualKeyboard != null)
                virtualKeyboard.PositionKeyboard(workbookView);

            // The number format of the first selected cell is kept in lastPath.
            lastPath = e.RangeSelection.Cells[0, 0].NumberFormat;
            // Clamped so a selection right of column 22 cannot push the value past Maximum, which
            // would throw.
            columnScrollBar.Value = Math.Min(e.RangeSelection.Column, columnScrollBar.Maximum);
        }

        private void OnRangeSelectionChanging(object sender, SpreadsheetGear.Windows.Forms.RangeSelectionChangingEventArgs e)
        {
            // While HasStatusText reports true, the selection is held and the cell is put back
            // into edit mode, so the entry must be corrected before moving on.
            if(HasStatusText())
            {
                workbookView.BeginEdit();
                e.Cancel = true;
                return;
            }

            Navigation.ValidateRangeChange(sender, e, fieldList);

        }

        private void OnActiveTabChanging(object a, SpreadsheetGear.Windows.Forms.ActiveTabChangingEventArgs e)
        {
            if (HasStatusText())
            {
                workbookView.BeginEdit();
                e.Cancel = true;
                return;
            }

            // Before the sheet changes, the sheet action runs and the object is refreshed from the
            // sheet being left.
            ExecuteSheetAction(modelInfo.Object, true);

            RefreshObject(modelInfo.Object);
        }

        private void OnActiveTabChanged(object a, SpreadsheetGear.Windows.Forms.ActiveTabChangedEventArgs e)
        {
            if (virtualKeyboard != null)
                virtualKeyboard.HideKeyboard();

            // The new sheet is bound, scrolled back, rescaled and then navigated to its target, in
            // that order.
            BindObjectToSheet(modelInfo.Object);

            ResetScrollPosition();

            GuiScale(false);
            NavigateToSheetTarget();
        }

        private void OnActiveTabLayoutChanged(object sender, SpreadsheetGear.Windows.Forms.ActiveTabChangedEventArgs e)
        {
            UpdateMenuStates(false);
            GuiScale(false);
        }

        private void OnSheetNavigationKey(object a, System.Windows.Forms.KeyEventArgs e)
        {
            // Ctrl+Left steps one sheet back and Ctrl+Right one forward; the mask test also
            // accepts these keys with Shift or Alt held.
            if (e.KeyCode == Keys.Left && (e.Modifiers & Keys.Control) == Keys.Control)
            {
                Navigation.NavigateSheet(a, e, -1);
            }
            else if (e.KeyCode == Keys.Right && (e.Modifiers & Keys.Control) == Keys.Control)
            {
                Navigation.NavigateSheet(a, e, 1);
            }
        }
    }
}
