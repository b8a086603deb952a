/*
 * Drives the results chart and the slider and output panels of the main form. The chart's visible
 * time window is held by a scroll bar on a 0 to 10000 scale. RefreshPlotControls fills the step
 * dropdown, UpdateScrollRange turns the chosen step into the bar's window size, and ApplyAxisScale
 * maps the bar position onto the category axis, whose full range GetAxisBounds reads from the
 * sliders worksheet. Five slider rows and five output combos are kept in parallel control arrays
 * whose Tag is the row index. Edits go back into the model's slider and output lists through
 * RebuildSliders and RebuildOutputs, LoadSliderRows redraws the rows from the list, and most edits
 * end in a model run, gated by per-row change flags. Chart menu actions store, load, edit and copy
 * the chart.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Windows.Forms;

using Sysatro.Dialogs;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.MatLib;

namespace Sysatro.Edsim
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Shared tooltip that shows the full text of slider unit labels and output unit labels;
		/// rows being cleared set their tip back to null.
		/// </summary>
		private readonly ToolTip sliderTip = new ToolTip();

		void CollapseSliderPanel()
		{
			// --- collapse panel, disable time range controls

			this.resultsSplitContainer.Panel2Collapsed = true;
			// The toggle button icon is kept in step with the collapsed state; the time controls
			// are disabled because there is no visible window to scroll.
			UpdateToggleIcon(this.resultsSplitContainer, this.rerunButton);
			this.cboChartTime.Enabled = this.resultsScrollBar.Enabled = false;
		}

		void RefreshPlotControls()
		{
			// --- get time range from the chart, populate chart time step dropdown

			IChart chart = ((IChartSheet)this.chartView.ActiveWorkbook.Sheets[ws_CHART]).Chart;

			// --- rebind events

			SetValueSilently(this.cboChartTime, "SelectedIndexChanged", new EventHandler(this.UpdateScrollRange), "Text", "1000");

			// --- set max range, time units dropdown

			if (this.modelInfo.PlotSet.Xvar == null || this.modelInfo.PlotSet.Xvar.Name == TModel.symTS)
			{
				// The time window controls are enabled only when the x variable is absent or is
				// TModel.symTS and the chart has at least one series, which GetAxisBounds needs
				// because it reads series 0.
				if (chart.SeriesCollection.Count > 0)
				{
					this.cboChartTime.Items.Clear();

					// A unit factor of 1 gets the long list of window sizes; any other factor
					// offers only the single entry "156".
					if (this.modelInfo.PlotSet.Xvar == null || this.modelInfo.PlotSet.Xvar.Unit.Factor == 1)
					{
						this.cboChartTime.Items.AddRange(new object[] { "50", "60", "100", "500", "720", "1000", "2000", "2160", "5000", "8760", "10000", "20000", "30000" });
					}
					else
					{
						this.cboChartTime.Items.AddRange(new object[] { "156" });
					}

					this.cboChartTime.Enabled = this.resultsScrollBar.Enabled = true;
					// Applies the default "1000" window straight away, so the bar size and axis
					// zoom match the new dropdown contents.
					this.UpdateScrollRange(null, null);
					return;
				}
			}

			// Any other x variable or an empty chart leaves the time window controls disabled.
			this.cboChartTime.Enabled = this.resultsScrollBar.Enabled = false;
		}

		void OnSliderPanelResize(object sender, EventArgs e)
		{
			// Stretches the scroll bar to the panel's right edge, keeping a 10 pixel margin.
			this.resultsScrollBar.Width = this.resultsSplitContainer.Panel2.Width - this.resultsScrollBar.Left - 10;
		}

		public void ShowPager()
		{
			// --- toggle view

			ToggleSplitPanel(this.resultsSplitContainer, this.rerunButton, null);
		}

		void OnAxisRangeRequested(object sender, EventArgs e)
		{
			// Reapplies the zoom at the current scroll position. Unlike UpdateScrollRange, this
			// keeps the position and the window size.
			this.GetAxisBounds(out double m, out double n);
			this.ApplyAxisScale(m, n);
		}

		void UpdateScrollRange(object sender, EventArgs e)
		{
			// m and n are the first and last x values of series 0.
			double m, n;

			// --- get time range from the chart

			this.GetAxisBounds(out m, out n);

			// --- set slider zoom increment

			double factor = m == 0 ? 1 : 24;

			// The window is moved back to the start of the range before its size changes.
			this.resultsScrollBar.Value = 0;

			if (double.TryParse(this.cboChartTime.Text, out double p) && p > 0 && n != m)
			{
				// The window size is expressed on the bar's 0 to 10000 scale. For example, with m
				// = 0, n = 8760 and a step of 1000, the factor is 1 and LargeChange = 1000 / 8760
				// * 10000 = 1141. When m is not zero the step is first divided by 24.
				this.resultsScrollBar.LargeChange = (int)(p / factor / (n - m) * 10000);
			}
			else
			{
				// A step that does not parse, a step of zero or less, or an empty range makes the
				// window span the whole bar.
				this.resultsScrollBar.LargeChange = resultsScrollBar.Maximum;
			}

			// The arrow buttons move by a whole window, the same as a page click.
			this.resultsScrollBar.SmallChange = this.resultsScrollBar.LargeChange;

			// --- set zoom

			this.ApplyAxisScale(m, n);
		}

		void OnStepTextChanged(object sender, EventArgs e)
		{
			this.UpdateScrollRange(sender, e);
		}

		void OnStepKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				e.Handled = true;
				e.SuppressKeyPress = true;
				SendKeys.Send("{TAB}");
			}
		}

		/// <summary>
		/// Reads the x range reference of series 0 (the part after '!', split at ':') and returns
		/// the values of its first and last cells. The cells are read from the ws_SLIDERS
		/// worksheet. Both bounds go through MathExt.Convert with 1 as its last argument. Also
		/// returns the category axis.
		/// </summary>
		IAxis GetAxisBounds(out double min, out double max)
		{
			// --- get min/max time from chart

			IWorksheet ws = this.chartView.ActiveWorkbook.Worksheets[ws_SLIDERS];
			IChart chart = ((IChartSheet)this.chartView.ActiveWorkbook.Sheets[ws_CHART]).Chart;
			IAxis axis = chart.Axes[AxisType.Category];
			ISeries series = chart.SeriesCollection[0];
			string smin = series.XValues.ToString().Split('!')[1];

			string srng = smin.Split(':')[0];
			string time = smin.Split(':')[1];
			// With a range such as A2:A200, srng is "A2" and time is "A200".
			min = MathExt.Convert<double>(ws.Range[srng].Value, null, 1);
			max = MathExt.Convert<double>(ws.Range[time].Value, null, 1);
			return axis;
		}

		void ApplyAxisScale(double min, double max)
		{
			// --- set chart zoom

			IChart chart = ((IChartSheet)this.chartView.ActiveWorkbook.Sheets[ws_CHART]).Chart;
			IAxis axis = chart.Axes[AxisType.Category];

			// Maps the bar position onto the axis range. For example, min 0, max 8760, Value 0 and
			// LargeChange 1141 give newmin 0 and newmax 999.5.
			double newmin = min + this.resultsScrollBar.Value * (max - min) / 10000;
			double newmax = min + (this.resultsScrollBar.Value + this.resultsScrollBar.LargeChange) * (max - min) / 10000;

			// The raw bounds are set before MinorUnit is read, so the snapping below uses the
			// axis's unit after the zoom.
			axis.MinimumScale = newmin;
			axis.MaximumScale = newmax;
			// Snaps both bounds to the nearest multiple of MinorUnit. For example, 999.5 with a
			// minor unit of 100 becomes 1000.
			newmin = axis.MinorUnit * Math.Round(newmin / axis.MinorUnit, 0);
			newmax = axis.MinorUnit * Math.Round(newmax / axis.MinorUnit, 0);
			axis.MinimumScale = newmin;
			axis.MaximumScale = newmax;
		}

		public void ChartEdit()
		{
			// --- show explorer window

			ChartExplorer explorer = new ChartExplorer(this.chartView.ActiveWorkbookSet, ChartExplorerCategoryFlags.All);
			// Modal explorer over the whole active workbook set, covering every explorer category.
			explorer.ShowDialog();
		}

		/// <summary>
		/// Runs only when the chart sheet holds a chart and the extractor returns a list of series
		/// along with the chart title and x-axis name.
		/// </summary>
		public void ChartStore()
		{
			// --- store chart data

			if (((IChartSheet)this.chartView.ActiveWorkbook.Sheets[ws_CHART]).Chart is IChart chart && ChartDataExtractor.SeriesExtractor.GetSeriesData(chart, out string title, out string xaxis) is List<ISeries> series)
			{
				// --- create dialog text

				string filename = "";
				string folder   = Application.StartupPath + @"\Results";
				string filter   = "Excel CSV File (*.csv)|*.csv|Microcal Origin File (*.ogw)|*.ogw";

				if (FileBox.SaveFile(ref filename, folder, "Chart File", filter, false))
				{
					// The format is chosen by extension, ignoring case; any other extension saves
					// nothing.
					switch (Path.GetExtension(filename).ToLower())
					{
						case ".csv":
							ChartFileIO.StoreCSV(filename, series, title, xaxis);
							break;

						case ".ogw":
							// The Origin worksheet format is written by StoreECX, with null for
							// its last two arguments.
							ChartFileIO.StoreECX(filename, series, title, xaxis, null, null);
							break;
					}
				}
			}
		}

		public void ChartLoad()
		{
			// --- load a file

			string filename = "";
			string folder   = Application.StartupPath + @"\Results";
			string filter   = "CSV Files (*.csv)|*.CSV|Origin Worksheet (*.ogw)|*.OGW|Microcal Exports (*.exp)|*.exp";

			if (FileBox.OpenFile(ref filename, folder, "Chart Files", filter))
			{
				// Extensions are compared in lower case, so the upper-case patterns in the filter
				// still match; an unknown extension loads nothing.
				switch (Path.GetExtension(filename).ToLower())
				{
					case ".csv": ChartFileIO.LoadCSV(filename); break;
					case ".ogw": ChartFileIO.LoadECX(filename, false); break;
					case ".exp": ChartFileIO.LoadEXP(filename); break;
				}
			}
		}

		public void ChartCopyBitmap()
		{
			// --- copy chart to clipboard

			IChart chart = ((IChartSheet)this.chartView.ActiveWorkbook.Sheets[ws_CHART]).Chart;
			SpreadsheetGear.Drawing.Image img = new SpreadsheetGear.Drawing.Image(chart);
			// The rendered chart bitmap goes through AddBitmapMargins with -4 on each side before
			// it is put on the clipboard.
			Bitmap bm    = AddBitmapMargins(img.GetBitmap(), -4, -4, -4, -4);

			Clipboard.SetImage(bm);
		}

		public void ChartCopyPicture()
		{
			// --- copy chart to clipboard

			string tmp   = Path.GetTempFileName();
			IChart chart = ((IChartSheet)this.chartView.ActiveWorkbook.Sheets[ws_CHART]).Chart;
			SpreadsheetGear.Drawing.Image img = new SpreadsheetGear.Drawing.Image(chart);

			// The chart is written as a metafile to a temporary file, which is then read back as a
			// Metafile for the clipboard call.
			ClipboardMetafileHelper.CreateMetafile(img, tmp);

			using (System.Drawing.Imaging.Metafile mf = new System.Drawing.Imaging.Metafile(tmp))
			{
				// The Metafile object is disposed once the clipboard call returns; the form handle
				// is passed as the clipboard owner window.
				ClipboardMetafileHelper.PutEnhMetafileOnClipboard(this.Handle, mf);
			}
		}

		SpreadsheetGear.Drawing.Color ToSpreadsheetColor(int argb)
		{
			// --- convert .NET color to SpreadsheetGear color

			System.Drawing.Color newColor = System.Drawing.Color.FromArgb(argb);
			// The int is read as a packed ARGB value by Color.FromArgb.
			return (SpreadsheetGear.Drawing.Color)SpreadsheetGear.Drawing.Color.GetSpreadsheetGearColor(newColor);
		}

		#region --- slider tab ---

		void InitSliderControls()
		{
			// --- collapse panel

			this.detailsSplitContainer.Panel2Collapsed = true;
			// The details panel starts collapsed, with its toggle icon updated to match.
			UpdateToggleIcon(this.detailsSplitContainer, this.exportButton);

			// --- create control lists

			this.VariableCombos   = new ComboBox[] { this.unitComboBox, this.sourceComboBox, this.distributionComboBox, this.scopeComboBox, this.typeComboBox };
			// Each array holds one control per row, in row order, so index i in every array
			// belongs to slider or output row i.
			this.textBoxes        = new TextBox[] { this.initialTextBox, this.defaultTextBox, this.formulaTextBox, this.sixthTextBox, this.thirdTextBox };
			this.valueTextBoxes   = new TextBox[] { this.unitsTextBox, this.minimumTextBox, this.suffixTextBox, this.fifthTextBox, this.secondTextBox };
			this.inputTextBoxes   = new TextBox[] { this.descriptionTextBox, this.maximumTextBox, this.prefixTextBox, this.fourthTextBox, this.firstTextBox };
			this.checkBoxes       = new CheckBox[] { this.logCheckBox, this.autoCheckBox, this.repeatCheckBox, this.visibleCheckBox, this.selectedCheckBox };
			this.trackBars        = new TrackBar[] { this.stepTrackBar, this.gainTrackBar, this.sliderTrackBar, this.upperTrackBar, this.lowerTrackBar };
			this.labels           = new Label[] { this.stepLabel, this.unitsLabel, this.footerLabel, this.subtitleLabel, this.titleLabel };
			this.unitLabels       = new Label[] { this.eventLabel, this.depthLabel, this.heightLabel, this.widthLabel, this.marginLabel };
			this.numericUpDowns   = new NumericUpDown[] { this.precisionUpDown, this.depthUpDown, this.marginUpDown, this.spacingUpDown, this.decimalsUpDown };
			this.OutputCombos     = new ComboBox[] { this.levelComboBox, this.groupComboBox, this.categoryComboBox, this.kindComboBox, this.modeComboBox };
			this.OutputValueBoxes = new TextBox[] { this.noteTextBox, this.sampleTextBox, this.dateTextBox, this.weightTextBox, this.valueTextBox };
			this.OutputUnitLabels = new Label[] { this.noteLabel, this.dateLabel, this.weightLabel, this.valueLabel, this.countLabel };

			// Tag holds the row index, so every shared handler can find its row from the sender
			// alone.
			for (int i = 0; i < 5; i++)
			{
				this.VariableCombos[i].Tag   = i;
				this.trackBars[i].Tag        = i;
				this.checkBoxes[i].Tag       = i;
				this.textBoxes[i].Tag        = i;
				this.valueTextBoxes[i].Tag   = i;
				this.inputTextBoxes[i].Tag   = i;
				this.labels[i].Tag           = i;
				this.unitLabels[i].Tag       = i;
				this.numericUpDowns[i].Tag   = i;
				this.OutputCombos[i].Tag     = i;
				this.OutputValueBoxes[i].Tag = i;
				this.OutputUnitLabels[i].Tag = i;
			}

			// One change flag per row. Key presses and trackbar scrolls set it, and text leave and
			// mouse-up clear it after rerunning the model.
			this.flags = new bool[this.trackBars.Length];
		}

		public void ShowSliders()
		{
			// A non-null Tag on the container blocks the toggle entirely.
			if (this.detailsSplitContainer.Tag != null)
			{
				return;
			}

			// --- display sliders window

			ToggleSplitPanel(this.detailsSplitContainer, this.exportButton, null);

			// --- view results

			if (!this.detailsSplitContainer.Panel2Collapsed)
			{
				// The model runs only when the toggle has just opened the panel, not when it has
				// closed it.
				this.ModelRun();
			}
		}

		public void UpdateSliders()
		{
			// --- update sliders and outputs panel with values from model

			this.modelInfo.ApplyReportSettings();
			// Report settings are applied to the model before being extracted again, and the
			// combos are filled before the rows, so each row's symbol text can match a combo
			// entry.
			this.modelInfo.ExtractReportSettings();
			PopulateCombos();
			this.LoadSliderRows();
			UpdateOutputs();
		}

		void OnModelChanged(object sender, EventArgs e)
		{
			// Output combos call this handler when their selection changes. The output list is
			// rebuilt before the model runs, so the run sees the new choices.
			this.RebuildOutputs();

			if (this.modelInfo.Object != null)
			{
				BindObjectToSheet(this.modelInfo.Object);
			}

			// --- run model

			this.ModelRun();
		}

		void OnSliderSymbolChanged(object sender, EventArgs e)
		{
			int i = (int)((Control)sender).Tag;

			// A new symbol resets the row's value text to ZEROREPLACE before the list is rebuilt
			// from the controls; rebuilding then reloading redraws every row from the list.
			this.textBoxes[i].Text = ZEROREPLACE;
			this.RebuildSliders(true);
			this.LoadSliderRows();
		}

		void OnEventNumberChanged(object sender, EventArgs e)
		{
			int i = (int)((Control)sender).Tag;

			// A new event number resets the value text to ER_MIN, then rebuilds the list with
			// validation.
			this.textBoxes[i].Text = ER_MIN;
			this.RebuildSliders(true);
			this.LoadSliderRows();
		}

		void OnLogToggled(object sender, EventArgs e)
		{
			// --- check for good settings

			this.RebuildSliders(true);
			this.LoadSliderRows();
		}

		void OnSliderTextKeyDown(object sender, KeyEventArgs e)
		{
			int i = (int)((Control)sender).Tag;

			if (e.KeyCode == Keys.Return)
			{
				e.Handled = true;
				e.SuppressKeyPress = true;
				SendKeys.Send("{TAB}");
			}
			else
			{
				// Any other key marks the row as edited, so leaving the box will rebuild the list
				// and rerun the model.
				this.flags[i] = true;
			}
		}

		void OnSliderTextLeave(object sender, EventArgs e)
		{
			int i = (int)((Control)sender).Tag;

			// Leaving a box that was not edited does nothing, so tabbing through rows starts no
			// runs.
			if (!this.flags[i])
			{
				return;
			}

			this.flags[i] = false;

			// Validation in RebuildSliders is turned on only for boxes whose name starts with
			// "txtSlM".
			bool isRange = ((Control)sender).Name.StartsWith("txtSlM");

			this.RebuildSliders(isRange);
			this.LoadSliderRows();

			if (this.modelInfo.Object != null)
			{
				BindObjectToSheet(this.modelInfo.Object);
			}

			this.ModelRun();
		}

		void OnSliderMouseUp(object sender, MouseEventArgs e)
		{
			// The row's flag is set by OnSliderScroll, so releasing the mouse reruns the model
			// only after a scroll.
			int i = (int)((Control)sender).Tag;

			// --- update event timing on a button up

			if (!this.flags[i])
			{
				return;
			}

			this.flags[i] = false;

			if (this.modelInfo.Object != null)
			{
				BindObjectToSheet(this.modelInfo.Object);
			}

			// No rebuild is needed here, because OnSliderScroll has already written the new
			// percent into the model's slider object.
			this.LoadSliderRows();
			this.ModelRun();
		}

		void OnSliderScroll(object sender, EventArgs e)
		{
			int i = (int)((Control)sender).Tag;
			// Row i must have a slider at index i in the list. LoadSliderRows enables a row only
			// when the list has an entry at that index.
			TSlider ws = this.modelInfo.ReportSet.Sliders[i];

			// Setting Percent changes the slider's Value, which is shown rounded through
			// MathExt.Round with 10.
			ws.Percent = this.trackBars[i].Value;
			this.textBoxes[i].Text = MathExt.Round(ws.Value, 10).ToString(Culture);
			this.flags[i] = true;
		}

		void ClearSliderRows()
		{
			// --- initialize controls to be nil, disable

			for (int i = 0; i < 5; i++)
			{
				// Controls that raise change events are reset through SetValueSilently, passing
				// each row's own handler, so clearing a row does not start a rebuild or a run.
				SetValueSilently(this.VariableCombos[i], "SelectedIndexChanged", new EventHandler(this.OnSliderSymbolChanged), "Text", "");
				SetValueSilently(this.numericUpDowns[i], "ValueChanged", new EventHandler(this.OnEventNumberChanged), "Value", new decimal(1));
				SetValueSilently(this.checkBoxes[i], "CheckedChanged", new EventHandler(this.OnLogToggled), "Checked", false);
				SetValueSilently(this.trackBars[i], "ValueChanged", new EventHandler(this.OnSliderScroll), "Value", 0);

				// --- reset

				this.textBoxes[i].Text = this.valueTextBoxes[i].Text = this.inputTextBoxes[i].Text = this.labels[i].Text = "";
				this.textBoxes[i].Enabled = this.valueTextBoxes[i].Enabled = this.inputTextBoxes[i].Enabled = this.checkBoxes[i].Enabled = this.trackBars[i].Enabled = false;
				// Minimum and Maximum are both 1, so a cleared event selector can only hold 1.
				this.numericUpDowns[i].Minimum = this.numericUpDowns[i].Maximum = new decimal(1);
				this.unitLabels[i].Visible = this.numericUpDowns[i].Visible = false;

				this.sliderTip.SetToolTip(this.labels[i], null);
			}
		}

		void ClearOutputRows()
		{
			// --- initialize controls to be nil, disable

			for (int i = 0; i < 5; i++)
			{
				// Output combos are emptied through SetValueSilently with OnModelChanged as the
				// handler, so clearing them starts no model run.
				SetValueSilently(this.OutputCombos[i], "SelectedIndexChanged", new EventHandler(this.OnModelChanged), "Text", "");

				// --- reset

				this.OutputValueBoxes[i].Text = this.OutputUnitLabels[i].Text = "";
				this.sliderTip.SetToolTip(this.OutputUnitLabels[i], null);
			}
		}

		void RebuildSliders(bool validate = true)
		{
			// --- set model slider list from controls

			this.modelInfo.ReportSet.Sliders.Clear();

			// Rows whose combo text does not resolve to a model symbol are skipped, so the list
			// holds only filled rows, packed to the front. LoadSliderRows then redraws the rows in
			// that order, keeping row i matched to slider i.
			for (int i = 0; i < 5; i++)
			{
				if (this.modelInfo.Model.FindSymbol<TSymbol>(this.VariableCombos[i].Text, false) is TSymbol tss)
				{
					var ws = new TSlider()
					{
						Symbol = tss
					};

					// --- exclude non-symbol choices

					if (this.textBoxes[i].Text != ER_NONE)
					{
						// event is zero-based, minimum value is 1

						ws.Evt = (int)(this.numericUpDowns[i].Value) - 1;

						// --- scalar or vector?

						if (this.textBoxes[i].Text != ER_ZERO)
						{
							// A text that fails to parse leaves its value at 0, because TryParse
							// sets the out value to zero on failure.
							double.TryParse(this.textBoxes[i].Text, numberStyles, Culture, out double d);
							double.TryParse(this.valueTextBoxes[i].Text, numberStyles, Culture, out ws.Min);
							double.TryParse(this.inputTextBoxes[i].Text, numberStyles, Culture, out ws.Max);

							ws.Value = d;
							ws.Log = this.checkBoxes[i].Checked;
						}
					}

					// --- validate?

					ws.Validate(validate);

					// --- add to list

					this.modelInfo.ReportSet.Sliders.Add(ws);
				}
			}
		}

		void RebuildOutputs()
		{
			TWorkModel wm = this.modelInfo.Model;

			// --- set model output list from controls

			this.modelInfo.ReportSet.Outputs.Clear();

			for (int i = 0; i < 5; i++)
			{
				// Rows with an unknown symbol are skipped, so the output list may be shorter than
				// five.
				if (wm.FindSymbol<TSymbol>(this.OutputCombos[i].Text, false) is TSymbol tss)
				{
					var wo = new TOutval()
					{
						Symbol = tss
					};

					this.modelInfo.ReportSet.Outputs.Add(wo);
				}
			}
		}

		void LoadSliderRows()
		{
			// --- update slider controls from model list

			this.ClearSliderRows();

			// --- select each specified symbol

			int i = 0;
			// Rows are filled in list order starting at row 0; any rows past the list's end stay
			// cleared and disabled.
			foreach (TSlider ws in this.modelInfo.ReportSet.Sliders)
			{
				// The selector allows at least 1 even when the symbol has no events, since the
				// event number shown is Evt + 1.
				this.numericUpDowns[i].Maximum = Math.Max(1, ws.Symbol.Object.Events.Count);
				SetValueSilently(this.VariableCombos[i], "SelectedIndexChanged", new EventHandler(this.OnSliderSymbolChanged), "Text", ws.Symbol.FullName);
				SetValueSilently(this.numericUpDowns[i], "ValueChanged", new EventHandler(this.OnEventNumberChanged), "Value", (decimal)(ws.Evt + 1));
				SetValueSilently(this.checkBoxes[i], "CheckedChanged", new EventHandler(this.OnLogToggled), "Checked", ws.Log);
				SetValueSilently(this.trackBars[i], "ValueChanged", new EventHandler(this.OnSliderScroll), "Value", ws.Percent);

				this.textBoxes[i].Text      = MathExt.Round(ws.Value, 10).ToString(Culture);
				this.valueTextBoxes[i].Text = ws.Min.ToString(Culture);
				this.inputTextBoxes[i].Text = ws.Max.ToString(Culture);
				this.labels[i].Text         = ws.Symbol.Unit.Name;

				this.sliderTip.SetToolTip(this.labels[i], this.labels[i].Text);

				// --- set enabled

				this.textBoxes[i].Enabled = this.valueTextBoxes[i].Enabled = this.inputTextBoxes[i].Enabled = this.checkBoxes[i].Enabled = this.trackBars[i].Enabled = true;
				// The event selector and its label are shown only for TEvtConstant symbols.
				this.unitLabels[i].Visible  = this.numericUpDowns[i].Visible = ws.Symbol is TEvtConstant;
				i++;
			}
		}

		#endregion
	}
}
