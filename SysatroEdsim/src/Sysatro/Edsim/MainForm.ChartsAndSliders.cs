/*
 * Connects the chart workbook view and five rows of slider and output controls to the shared
 * `modelInfo` state. Chart commands edit the chart sheet named "Chart", save or load it by file
 * extension, or copy it to the clipboard. Slider handlers write control contents into
 * `modelInfo.ReportSet` through `ApplySliders`/`ApplyOutputs`, then rebuild the controls from that
 * list through `RefreshSliders`/`RefreshOutputs`, usually followed by `ModelRun`. Rows are matched
 * across twelve parallel control arrays by the index stored in each control's `Tag`, so
 * `InitSliderControls` must run before any handler fires. `RebindControlProperty` lets the refresh
 * code set control values without re-entering the handlers. `ResetModel` replaces every part of
 * `modelInfo` with a fresh instance.
 */
using System.Windows.Forms;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.ModSim;

namespace Sysatro.Edsim
{
    public partial class MainForm : Form
    {       
        private readonly ToolTip labelTip = new ToolTip();

        #region Chart functions

        /// <summary>
        /// Opens the chart explorer as a modal dialog over the chart workbook set with every
        /// category enabled, so edits apply directly to the shown chart before the method
        /// continues.
        /// </summary>
        public void ChartEdit()
        {
            SpreadsheetGear.Windows.Forms.ChartExplorer chart =
                new SpreadsheetGear.Windows.Forms.ChartExplorer(
                    chartWorkbookView.ActiveWorkbookSet, 
	                SpreadsheetGear.Windows.Forms.ChartExplorerCategoryFlags.All);
            chart.ShowDialog();
            
            // The chart is re-read from the "Chart" sheet after the dialog closes. That sheet
            // must exist, or the indexer fails.
            SpreadsheetGear.Charts.IChart chart2 =
                ((SpreadsheetGear.IChartSheet)chartWorkbookView.ActiveWorkbook.Sheets["Chart"]).Chart;
        }

        /// <summary>
        /// The chosen file's extension selects the writer. Only `.ecx` and `.csv` ask the user to
        /// pick chart series (with a full name and unit) from the "Chart" sheet. `.r` and `.pas`
        /// ignore the series, which stay null. An extension outside the four cases saves nothing.
        /// </summary>
        public void ChartStore()
        {
            string fileName = "";
            if (Dialogs.FileBox.SaveFile(
                ref fileName,
                System.Windows.Forms.Application.StartupPath + @"\..\Docs",
                @"ecx",
                @"Excel, Comma Separated Values, R Script or Xml Passport Files (*.ecx,*.csv,*.r,*.pas)|*.ecx; *.csv; *.r; *.pas",
                false))
            {
                // Get series FullName and UnitName
                List<SpreadsheetGear.Charts.ISeries> Series = null;
                string FullName = "", UnitN = "";

                // Lower-casing lets "Plot.CSV" match ".csv" here and in the switch below.
                string lwTmp = Path.GetExtension(fileName).ToLower();
                if ((lwTmp == ".ecx") || (lwTmp == ".csv"))
                {
                    SpreadsheetGear.Charts.IChart chart =
                        ((SpreadsheetGear.IChartSheet)chartWorkbookView.ActiveWorkbook.Sheets["Chart"]).Chart;
                    Series = SeriesForm.SelectSeries(chart, out FullName, out UnitN);
                }

                // Save
                switch (Path.GetExtension(fileName).ToLower())
                {
                    case ".ecx": ssgOutput.StoreECX(fileName, Series, FullName, UnitN); break;
                    case ".csv": ssgOutput.StoreCSV(fileName, Series, FullName, UnitN); break;
                    case ".r": ssgOutput.StoreR(fileName); break;
                    // A `.pas` target is not written by `ssgOutput`; the diagram is inserted into
                    // that workbook instead.
                    case ".pas": InsertDiagramIntoWorkbook(fileName); break;
                }
            }
        }

        /// <summary>
        /// Mirrors `ChartStore`: after the open dialog succeeds, the lower-cased extension picks
        /// the loader, and any other extension loads nothing.
        /// </summary>
        public void ChartLoad()
        {
            string fileName = "";
            if (Dialogs.FileBox.OpenFile(
                ref fileName,
                System.Windows.Forms.Application.StartupPath + @"\..\Docs",
                @"ecx",
                @"Excel, Comma Separated Values or Log file (*.ecx,*.csv,*.exp)|*.ecx; *.csv; *.exp"))
            {
                switch (Path.GetExtension(fileName).ToLower())
                {
                    case ".ecx": ssgOutput.LoadECX(fileName, false); break;
                    case ".csv": ssgOutput.LoadCSV(fileName); break;
                    case ".exp": ssgOutput.LoadEXP(fileName); break;
                }
            }
        }

        /// <summary>
        /// Renders the chart on the "Chart" sheet to a raster image. `PadBitmap` is given -4 for
        /// all four edges before the bitmap is placed on the clipboard.
        /// </summary>
        public void ChartCopyBitmap()
        {
            SpreadsheetGear.Charts.IChart chart =
                ((SpreadsheetGear.IChartSheet)chartWorkbookView.ActiveWorkbook.Sheets["Chart"]).Chart;

            SpreadsheetGear.Drawing.Image image = new SpreadsheetGear.Drawing.Image(chart);
            System.Drawing.Bitmap bitmap = image.GetBitmap();

            // Crop
            bitmap = PadBitmap(bitmap, -4, -4, -4, -4);
            
            // Copy image
            System.Windows.Forms.Clipboard.SetImage(bitmap);
        }

        /// <summary>
        /// Copies the chart as a vector picture. The metafile is written to a new temporary file,
        /// read back with `Image.FromFile` (which keeps that file open while the image lives), and
        /// put on the clipboard as an enhanced metafile through this form's window handle.
        /// </summary>
        public void ChartCopyPicture()
        {
            string tempFile = Path.GetTempFileName();
            SpreadsheetGear.Charts.IChart chart = 
                ((SpreadsheetGear.IChartSheet)chartWorkbookView.ActiveWorkbook.Sheets["Chart"]).Chart;
            SpreadsheetGear.Drawing.Image image = new SpreadsheetGear.Drawing.Image(chart);
            ClipboardMetafileHelper.CreateMetafile(image, tempFile);
            System.Drawing.Image metafile = System.Drawing.Image.FromFile(tempFile);
            ClipboardMetafileHelper.PutEnhMetafileOnClipboard(this.Handle, metafile);
        }

        /// <summary>
        /// Treats the int as packed 32-bit ARGB. For example, 0xFF0000FF becomes opaque blue, which
        /// is then converted to the SpreadsheetGear color type.
        /// </summary>
        private SpreadsheetGear.Drawing.Color ConvertColor(int aValue)
        {
            // Colors
            System.Drawing.Color systemDrawingColor = System.Drawing.Color.FromArgb(aValue);
            return SpreadsheetGear.Drawing.Color.GetSpreadsheetGearColor(systemDrawingColor);
        }
        #endregion Chart functions

        #region Slider functions
        /// <summary>
        /// Starts with the slider panel collapsed and the toggle button matching that state. It
        /// then groups the five rows of designer controls into parallel arrays, so index i always
        /// refers to the same row in every array.
        /// </summary>
        private void InitSliderControls()
        {
            chartMainSplitter.Panel2Collapsed = true;
            UpdateToggleButton(chartMainSplitter, auxToggleButton);

            comboBoxes    = new ComboBox[] { sliderSymbolBox1, sliderSymbolBox2, sliderSymbolBox3, sliderSymbolBox4, sliderSymbolBox5 };
            inputBoxes    = new TextBox[] { valueBox1, valueBox2, valueBox3, valueBox4, valueBox5 };
            valueBoxes    = new TextBox[] { minBox1, minBox2, minBox3, minBox4, minBox5 };
            labelBoxes    = new TextBox[] { maxBox1, maxBox2, maxBox3, maxBox4, maxBox5 };
            checkBoxes    = new CheckBox[] { logCheckBox1, logCheckBox2, logCheckBox3, logCheckBox4, logCheckBox5 };
            trackBars     = new TrackBar[] { sliderTrack1, sliderTrack2, sliderTrack3, sliderTrack4, sliderTrack5 };
            captionLabels = new Label[] { paramUnitLabel1, paramUnitLabel2, paramUnitLabel3, paramUnitLabel4, paramUnitLabel5 };
            unitLabels    = new Label[] { eventLabel1, eventLabel2, eventLabel3, eventLabel4, eventLabel5 };
            numericBoxes  = new NumericUpDown[] { eventUpDown1, eventUpDown2, eventUpDown3, eventUpDown4, eventUpDown5 };
            choiceCombos  = new ComboBox[] { resultSymbolBox1, resultSymbolBox2, resultSymbolBox3, resultSymbolBox4, resultSymbolBox5 };
            formulaBoxes  = new TextBox[] { resultValueBox1, resultValueBox2, resultValueBox3, resultValueBox4, resultValueBox5 };
            hintLabels    = new Label[] { resultUnitLabel1, resultUnitLabel2, resultUnitLabel3, resultUnitLabel4, resultUnitLabel5 };

            // Storing the row index in each control's `Tag` lets one handler serve all five rows
            // by casting `Tag` back to an int. Every loop in this code likewise assumes exactly
            // five rows.
            for (int i = 0; i < 5; i++)
            {
                // Set tags to index
                comboBoxes[i].Tag = i;
                trackBars[i].Tag = i;
                checkBoxes[i].Tag = i;
                inputBoxes[i].Tag = i;
                valueBoxes[i].Tag = i;
                labelBoxes[i].Tag = i;
                captionLabels[i].Tag = i;
                unitLabels[i].Tag = i;
                numericBoxes[i].Tag = i;
                choiceCombos[i].Tag = i;
                formulaBoxes[i].Tag = i;
                hintLabels[i].Tag = i;
            }

            // Initialize controls
            enabledFlags = new bool[trackBars.Length];
        }

        /// <summary>
        /// Does nothing while `chartMainSplitter.Tag` is set. Otherwise it toggles the slider panel
        /// and runs the model only when the panel ends up visible, so the shown values are current.
        /// </summary>
        public void ShowSliders()
        {
            if (chartMainSplitter.Tag != null) return;
            ToggleSplitPanel(chartMainSplitter, auxToggleButton, null);

            if (!chartMainSplitter.Panel2Collapsed)
            {
                ModelRun();
            }
        }

        /// <summary>
        /// Settings are applied and then extracted before any control is filled. Symbol lists are
        /// filled before the slider and output rows write symbol names into those same combo boxes.
        /// </summary>
        public void UpdateSliders()
        {
            // Update hidden tab pages
            modelInfo.ApplyReportSettings();
            modelInfo.ExtractReportSettings();
            RefreshSymbolLists();
            RefreshSliders();
            RefreshOutputs();  
        }

        // Slider output event handler
        private void OnOutputSymbolChanged(object sender, EventArgs e)
        {
            // Update the report settings symbols
            ApplyOutputs();

            // Update the model and the slider, outputs lists
            if (modelInfo.Object != null)
            {
                // Skipped when no object is selected; `ModelRun` below still runs either way.
                ShowObject(modelInfo.Object);
            }

            // Update the editor display
            ModelRun();
        }

        // Slider symbol event handler
        private void OnSliderSymbolChanged(object sender, EventArgs e)
        {
            // Get slider index
            int index = (int)((Control)sender).Tag;
            // The "<symbol>" marker tells `ApplySliders` to set only the symbol for this row and
            // read no event or values from the boxes. `RefreshSliders` then overwrites the marker
            // with the slider's value.
            inputBoxes[index].Text = "<symbol>";

            // Change active slider, update report settings symbols and refresh sliders
            ApplySliders(true);
            RefreshSliders();
        }

        // Slider event number handler
        private void OnSliderEventChanged(object sender, EventArgs e)
        {
            // Get slider index
            int index = (int)((Control)sender).Tag;
            // The "<event>" marker makes `ApplySliders` read the event number but skip value, min,
            // max and log for this row. The model is not rerun here.
            inputBoxes[index].Text = "<event>";

            ApplySliders(true);
            RefreshSliders();
        }

        // Slider log scale handler
        private void OnLogCheckChanged(object sender, EventArgs e)
        {
            // All five rows are re-read, not only the toggled one, because `ApplySliders` always
            // rebuilds the whole slider list.
            ApplySliders(true);
            RefreshSliders();
        }

        // Slider key event handler
        private void OnSliderTextKeyDown(object sender, KeyEventArgs e)
        {
            // Get slider index
            int index = (int)((Control)sender).Tag;

            // Enter pressed
            if (e.KeyCode == Keys.Return)
            {
                // Enter is swallowed and turned into Tab so focus leaves the box. That fires
                // `OnSliderTextLeave`, which commits the edit. Any other key marks the row as
                // edited.
                e.Handled = true;
                e.SuppressKeyPress = true;
                SendKeys.Send("{Tab}");
            }

            // Other keys
            else enabledFlags[index] = true;
        }

        // Slider text leave event handler
        private void OnSliderTextLeave(object sender, EventArgs e)
        {
            // Get slider index
            int index = (int)((Control)sender).Tag;
            // Leaving a box without typing does nothing, so focus changes alone never rerun the
            // model. The flag is cleared before the work so one edit commits once.
            if (!enabledFlags[index]) return;
            enabledFlags[index] = false;

            // Update report settings
            ApplySliders(((Control)sender).Name.StartsWith("sdDef"));
            // The validate argument above is true only when the sender's `Name` starts with
            // "sdDef". Rebuilding from the validated sliders normalizes the typed text; for
            // example, "1.50" comes back as 1.5, formatted with the form's culture.
            RefreshSliders();

            // Update the model, and solve again
            if (modelInfo.Object != null) ShowObject(modelInfo.Object);
            // Runs after the report settings and displayed object have been updated, so the solve
            // uses the new slider values.
            ModelRun();
        }

        // Slider mouse up
        private void OnSliderTrackMouseUp(object sender, MouseEventArgs e)
        {
            // Get slider index
            int index = (int)((Control)sender).Tag;
            // A drag commits only on release, and only if `OnSliderTrackScroll` marked the row. A
            // click that did not change the value is ignored.
            if (!enabledFlags[index]) return;
            enabledFlags[index] = false;

            // Update model
            if (modelInfo.Object != null) ShowObject(modelInfo.Object);

            // Update text
            RefreshSliders();

            // Resolve model
            ModelRun();
        }

        // Slider changed event handler
        private void OnSliderTrackScroll(object sender, EventArgs e)
        {
            // Get slider index
            int index = (int)((Control)sender).Tag;
            // Row i maps to `Sliders[i]` because `RefreshSliders` fills rows in list order. This
            // handler is attached to the track bar's `ValueChanged` event.
            TSlider slider = modelInfo.ReportSet.Sliders[index];

            // Update report settings
            slider.Percent = trackBars[index].Value;

            // Update the slider
            inputBoxes[index].Text = MathExt.Round(slider.Value, 10).ToString(culture);
            // Only the text box is updated while dragging. The flag defers the model update and
            // rerun to `OnSliderTrackMouseUp`.
            enabledFlags[index] = true;
        }

        /// <summary>
        /// Blanks and disables every slider row without firing its handlers. The event-number
        /// controls are hidden, and their range is pinned to 1..1, which forces the value to 1.
        /// </summary>
        private void ResetSliderControls()
        {           
            for (int i = 0; i < 5; i++)
            {
                RebindControlProperty(comboBoxes[i], "SelectedValueChanged", this.OnSliderSymbolChanged, "Text", "");
                RebindControlProperty(numericBoxes[i], "ValueChanged", this.OnSliderEventChanged, "Value", decimal.One);
                RebindControlProperty(checkBoxes[i], "CheckedChanged", this.OnLogCheckChanged, "Checked", false);
                RebindControlProperty(trackBars[i], "ValueChanged", this.OnSliderTrackScroll, "Value", 0);

                inputBoxes[i].Text = valueBoxes[i].Text = labelBoxes[i].Text = captionLabels[i].Text = "";
                inputBoxes[i].Enabled = valueBoxes[i].Enabled = labelBoxes[i].Enabled =
                    checkBoxes[i].Enabled = trackBars[i].Enabled = false;
                numericBoxes[i].Minimum = numericBoxes[i].Maximum = decimal.One;
                unitLabels[i].Visible = numericBoxes[i].Visible = false;
                this.labelTip.SetToolTip(captionLabels[i], null);
            }
        }

        /// <summary>
        /// Clears all five output rows, their unit labels and tooltips, again without firing the
        /// selection handler.
        /// </summary>
        private void ResetOutputControls()
        {
            for (int i = 0; i < 5; i++)
            {
                RebindControlProperty(choiceCombos[i], "SelectedValueChanged", this.OnOutputSymbolChanged, "Text", "");
                formulaBoxes[i].Text = hintLabels[i].Text = "";
                this.labelTip.SetToolTip(hintLabels[i], null);
            }
        }

        /// <summary>
        /// Rebuilds the slider list from the rows and drops any row whose symbol text finds no
        /// symbol. The list is therefore compacted: with rows 0 and 2 filled, it holds two sliders,
        /// and `RefreshSliders` shows them in rows 0 and 1.
        /// </summary>
        private void ApplySliders(bool validate = true)
        {
            modelInfo.ReportSet.Sliders.Clear();
            for (int i = 0; i < 5; i++)
            {
                TSymbol symbol = modelInfo.Model.FindSymbol<TSymbol>(comboBoxes[i].Text, false);
                if (symbol != null)
                {
                    TSlider slider = new TSlider();
                    slider.Symbol = symbol;
                    if (inputBoxes[i].Text != "<symbol>")
                    {
                        // The event box is one-based while `Evt` is zero-based, so a box showing 3
                        // gives `Evt` 2.
                        slider.Evt = (int)numericBoxes[i].Value - 1;
                        if (inputBoxes[i].Text != "<event>")
                        {
                            double value = 0d;
                            // A failed parse, including empty text, leaves 0 in value, `Min` or
                            // `Max`, since `TryParse` sets its out argument to 0 on failure.
                            double.TryParse(inputBoxes[i].Text, numberStyles, culture, out value);
                            double.TryParse(valueBoxes[i].Text, numberStyles, culture, out slider.Min);
                            double.TryParse(labelBoxes[i].Text, numberStyles, culture, out slider.Max);
                            slider.Value = value;
                            slider.Log = checkBoxes[i].Checked;
                        }
                    }
                    // Validation runs only after all fields are set; the flag is passed through to
                    // `TSlider.Validate`.
                    slider.Validate(validate);
                    modelInfo.ReportSet.Sliders.Add(slider);
                }
            }
        }

        /// <summary>
        /// Same rule as `ApplySliders`: rows whose symbol is not found are dropped, and the
        /// remaining outputs keep their row order.
        /// </summary>
        private void ApplyOutputs()
        {
            TWorkModel wm = modelInfo.Model;
            modelInfo.ReportSet.Outputs.Clear();
            for (int i = 0; i < 5; i++)
            {
                TSymbol symbol = wm.FindSymbol<TSymbol>(choiceCombos[i].Text, false);
                if (symbol != null)
                {
                    TOutval output = new TOutval();
                    output.Symbol = symbol;
                    modelInfo.ReportSet.Outputs.Add(output);
                }
            }
        }

        /// <summary>
        /// Clears every row first, so rows beyond the slider count stay blank and disabled. It then
        /// fills one row per slider, in list order.
        /// </summary>
        private void RefreshSliders()
        {
            // Reset sliders
            ResetSliderControls();

            // Refresh slider text
            int i = 0;
            // The event maximum is set before the event value below, because `NumericUpDown`
            // rejects a value above its maximum and the reset left it at 1. `Math.Max` keeps the
            // maximum at 1 or more when the object has no events.
            foreach (TSlider slider in modelInfo.ReportSet.Sliders)
            {
                // Refresh bar bounds
                numericBoxes[i].Maximum = Math.Max(1, slider.Symbol.Object.Events.Count);

                // Change values without triggering the event handlers
                RebindControlProperty(comboBoxes[i], "SelectedValueChanged", this.OnSliderSymbolChanged, "Text", slider.Symbol.FullName);
                // Converts the zero-based `Evt` back to the box's one-based numbering. The cast to
                // decimal matters because the reflected property setter needs the exact property
                // type.
                RebindControlProperty(numericBoxes[i], "ValueChanged", this.OnSliderEventChanged, "Value", (decimal)(slider.Evt + 1));
                RebindControlProperty(checkBoxes[i], "CheckedChanged", this.OnLogCheckChanged, "Checked", slider.Log);
                RebindControlProperty(trackBars[i], "ValueChanged", this.OnSliderTrackScroll, "Value", slider.Percent);

                // Rounding to 10 decimals keeps floating-point noise out of the box text.
                inputBoxes[i].Text = MathExt.Round(slider.Value, 10).ToString(culture);
                valueBoxes[i].Text = slider.Min.ToString(culture);
                labelBoxes[i].Text = slider.Max.ToString(culture);
                captionLabels[i].Text = slider.Symbol.Unit.Name;
                this.labelTip.SetToolTip(captionLabels[i], captionLabels[i].Text);
                // The unit label and event box appear only for `TEvtConstant` symbols. Other rows
                // keep them hidden from the reset.
                unitLabels[i].Visible = slider.Symbol is TEvtConstant;
                numericBoxes[i].Visible = slider.Symbol is TEvtConstant;
                inputBoxes[i].Enabled = valueBoxes[i].Enabled = labelBoxes[i].Enabled = 
                    checkBoxes[i].Enabled = trackBars[i].Enabled = true;
                i++;
            }
        }

        /// <summary>
        /// Like `RefreshSliders`, it resets every row and then fills one row per output, showing
        /// the symbol's unit value rounded to 10 decimals and its unit name.
        /// </summary>
        private void RefreshOutputs()
        {
            ResetOutputControls();

            // Refresh outputs text
            int i = 0;
            foreach (TOutval output in modelInfo.ReportSet.Outputs)
            {
                // Change value without triggering the event handler
                RebindControlProperty(choiceCombos[i], "SelectedValueChanged", this.OnOutputSymbolChanged, "Text", output.Symbol.FullName);

                formulaBoxes[i].Text = MathExt.Round(output.Symbol.UnitValue, 10).ToString(culture);
                hintLabels[i].Text = output.Symbol.Unit.Name;
                this.labelTip.SetToolTip(hintLabels[i], hintLabels[i].Text);
                i++;
            }
        }

        /// <summary>
        /// Slider combos offer writable symbols that are neither `TVariable` nor `TOptConstant`.
        /// Output combos offer read-only symbols or variables. Both exclude symbols whose object is
        /// a `TSystem` and sort by full name, and the two lists never share a symbol.
        /// </summary>
        private void RefreshSymbolLists()
        {
            // Refresh items of constant symbols
            List<TSymbol> symbols = modelInfo.Model.Symbols.Values
                .Where(symbol => !symbol.ReadOnly && !(symbol is TVariable) && !(symbol is TOptConstant) && !(symbol.Object is TSystem))
                .OrderBy(symbol => symbol.FullName).ToList();
            FillComboBoxes(comboBoxes, symbols);

            // Refresh items of numeric symbols
            symbols = modelInfo.Model.Symbols.Values
                .Where(symbol => (symbol.ReadOnly || symbol is TVariable) && !(symbol.Object is TSystem))
                .OrderBy(symbol => symbol.FullName).ToList();
            FillComboBoxes(choiceCombos, symbols);
        }

        /// <summary>
        /// Each combo gets the same items: a blank first entry, which gives the row empty text,
        /// followed by the symbol full names. `BeginUpdate`/`EndUpdate` suspend repainting while
        /// the items are replaced.
        /// </summary>
        private void FillComboBoxes(ComboBox[] boxes, List<TSymbol> symbols)
        {
            foreach (ComboBox box in boxes)
            {
                box.BeginUpdate();
                box.Items.Clear();
                box.Items.Add("");
                box.Items.AddRange(symbols.Select(symbol => symbol.FullName).ToArray());
                box.EndUpdate();
            }
        }

        /// <summary>
        /// Sets a control property by reflection with the handler detached, then reattaches it. For
        /// example, `RebindControlProperty(trackBars[2], "ValueChanged", OnSliderTrackScroll,
        /// "Value", 40)` moves the bar without calling the handler. Removing a delegate that was
        /// never added is a no-op, and an unknown event or property name yields null and fails.
        /// </summary>
        private void RebindControlProperty(object sender, string evtName, EventHandler evtHandler, string propName, object value)
        {
            // Field holding the event handler
            System.Reflection.EventInfo eventInfo = sender.GetType().GetEvent(evtName);

            // Call the event remove to avoid triggering the event
            eventInfo.RemoveEventHandler(sender, evtHandler);

            // Change the property
            System.Reflection.PropertyInfo propInfo = sender.GetType().GetProperty(propName);
            // The value must already have the property's type, such as decimal for
            // `NumericUpDown.Value`; `SetValue` does no conversion beyond the given culture
            // argument.
            propInfo.SetValue(sender, value, System.Reflection.BindingFlags.Default, null, null, culture);

            // Call add to restore the event            
            eventInfo.AddEventHandler(sender, evtHandler);
        }
        #endregion Slider functions
   
        #region Store/Load functions
        /// <summary>
        /// Replaces every part of `modelInfo` with a new empty instance, clears the diagram and
        /// note boxes, collapses the split panels, and selects the "Guide" worksheet. Passing false
        /// skips switching to the model tab. The object is nulled first, so handlers that check
        /// `modelInfo.Object` skip it.
        /// </summary>
        private void ResetModel(bool active = true)
        {
            if (active) mainTabs.SelectedTab = modelTab;
            modelInfo.Object = null;
            modelInfo.Model = new TWorkModel();
            modelInfo.SystemInfo = new TSystem();
            modelInfo.PlotSet = new TPlotSet();
            modelInfo.ReportSet = new TReportSet();
            modelInfo.FitSet = new FitSet();
            modelInfo.SimSet = new SimSet();
            modelInfo.Corr = new Dictionary<Tuple<string, string>, TCorrelation>();
            modelInfo.Porr = new Dictionary<Tuple<string, string>, TCorrelation>();
            captionTitle = null;
            diagram.ClearAll();
            diagramView.Visible = true;
            SetBackgroundColor(global::Edsim.Properties.Settings.Default.DesktopColor);
            errorTextBox.Text = "";            
            codeNotesBox.Text = "";            
            secondNotesBox.Text = "";  
            ConfigureCheckBoxes();
            ToggleSplitPanel(diagramSplit, backButton, true);
            ToggleSplitPanel(mainSplitter, BayesButton, true);
            workbookView.ActiveWorkbook.Worksheets["Guide"].Select();
        }
        #endregion Store/Load functions
    }
}
