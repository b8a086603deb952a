/*
 * Drives a chart's horizontal window from a scroll bar and a window-length combo box.
 * ReadAxisRange takes the first and last X values from the "Sim" cells that the first chart series
 * points to. UpdateScrollRange sizes the scroll bar's LargeChange as the chosen window's share of
 * that range, counted in ten-thousandths. ApplyAxisScroll turns the scroll position into
 * category-axis bounds. RefreshPlotXAxis fills the combo box before the first UpdateScrollRange
 * call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.OutSsg;

namespace  Sysatro.Edsim {
  public partial class MainForm {
    void CollapseChartPanel() {
      chartSplitter.Panel2Collapsed = true;
      UpdateToggleButton(chartSplitter, workbookToggleButton);
      // Scrolling is disabled because the chart panel is now hidden.
      plotXComboBox.Enabled = plotScrollBar.Enabled = false;
    }
    void RefreshPlotXAxis() {
      IChart chart = ((IChartSheet)chartWorkbookView.ActiveWorkbook.Sheets["Chart"]).Chart;
      RebindControlProperty(plotXComboBox, "SelectedValueChanged", UpdateScrollRange, "Text", "Bottom");
      // Scrolling is offered only when there is no X variable or it is "#Date", and the chart has
      // at least one series.
      if ((modelInfo.PlotSet.Xvar == null || modelInfo.PlotSet.Xvar.Name == "#Date") && chart.SeriesCollection.Count > 0) {
        plotXComboBox.Items.Clear();
        // The hour-to-year period choices are listed only when the X unit factor is 1.
        if (modelInfo.PlotSet.Xvar == null || modelInfo.PlotSet.Xvar.Unit.Factor == 1) plotXComboBox.Items.AddRange(new object[] { "Bottom", "1hr", "2hr", "4hr", "8hr", "12hr", "D", "W", "2W", "1M", "3M", "6M", "1Y" });
        else plotXComboBox.Items.AddRange(new object[] { "Bottom" });
        plotScrollBar.Enabled = plotXComboBox.Enabled = true;
        UpdateScrollRange(null, null);
      } else
        plotScrollBar.Enabled = plotXComboBox.Enabled = false;
    }
    void OnPanelResize(object a, EventArgs e) {
      // Keeps the scroll bar's right end 10 pixels inside the chart panel.
      plotScrollBar.Width = chartSplitter.Panel2.Width - plotScrollBar.Left - 10;
    }
    public void ShowPager() {
      ToggleSplitPanel(chartSplitter, workbookToggleButton, null);
    }
    void OnAxisRangeChanged(object a, EventArgs e) {
      double minXScale, maxXScale;
      IAxis XAxis = ReadAxisRange(out minXScale, out maxXScale);
      ApplyAxisScroll(minXScale, maxXScale);
    }
    void UpdateScrollRange(object a, EventArgs e) {
      double minXScale, maxXScale;
      IAxis XAxis = ReadAxisRange(out minXScale, out maxXScale);
      // A nonzero first X value makes the typed window count in units of 24, so 48 means 2 X
      // units.
      double multiple = minXScale == 0 ? 1 : 24;
      plotScrollBar.Value = 0;
      double Ts_d; 
      // Only numeric text counts as a window length, so choices such as "1hr" or "Bottom" show the
      // whole range. For example, 48 over the range 45000..45010 gives 48/24/10*10000 = 2000.
      if (double.TryParse(plotXComboBox.Text, out Ts_d) && Ts_d > 0 && maxXScale != minXScale)
        plotScrollBar.LargeChange = (int)(Ts_d / multiple / (maxXScale - minXScale) * 10000);
      else
       plotScrollBar.LargeChange = plotScrollBar.Maximum;
      plotScrollBar.SmallChange = plotScrollBar.LargeChange;
       ApplyAxisScroll(minXScale, maxXScale);
    }
    void OnPlotXChanged(object a, EventArgs e) {
      UpdateScrollRange(a, e);
    }
    //Enter key support in timebox
    void OnEnterKeyDown(object a, KeyEventArgs e) {
      if (e.KeyCode == Keys.Enter) {
        e.Handled = true;
        e.SuppressKeyPress = true;
        // Enter is turned into a Page Down keystroke.
        SendKeys.Send("{PGDN}");
      }
    }
    IAxis ReadAxisRange(out double minXScale, out double maxXScale) {
      IWorksheet sheet = chartWorkbookView.ActiveWorkbook.Worksheets["Sim"];
      IChart chart = ((IChartSheet)chartWorkbookView.ActiveWorkbook.Sheets["Chart"]).Chart;
      IAxis XAxis = chart.Axes[AxisType.Category];

      ISeries chart1series = chart.SeriesCollection[0];
      // XValues reads as "Sheet!Start:End", so the text after '!' is split at ':' into the two
      // cell references.
      string minrange = chart1series.XValues.ToString().Split('!')[1].Split(':')[0];
      string maxrange = chart1series.XValues.ToString().Split('!')[1].Split(':')[1];
      minXScale = ((IRange)sheet.Range[minrange]).Value.Convert<double>();
      maxXScale = ((IRange)sheet.Range[maxrange]).Value.Convert<double>();
      return XAxis;
    }
    void ApplyAxisScroll(double minXScale, double maxXScale) {
      IWorksheet sheet = chartWorkbookView.ActiveWorkbook.Worksheets["Sim"];
      IChart chart = ((IChartSheet)chartWorkbookView.ActiveWorkbook.Sheets["Chart"]).Chart;
      IAxis XAxis = chart.Axes[AxisType.Category];
      ISeries chart1series = chart.SeriesCollection[0];
      // With Value 2000, LargeChange 2000 and the range 45000..45010, the bounds come to
      // 45002..45004.
      double minrange = minXScale + plotScrollBar.Value * (maxXScale - minXScale) / 10000;
      double maxrange = minXScale + (plotScrollBar.Value + plotScrollBar.LargeChange) * (maxXScale - minXScale) / 10000;
      XAxis.MinimumScale = minrange;
      XAxis.MaximumScale = maxrange;
      // Raw bounds are applied first. Both ends are then rounded to the nearest multiple of the
      // axis MinorUnit read afterwards, and applied again.
      minrange = XAxis.MinorUnit * System.Math.Round(minrange / XAxis.MinorUnit, 0);
      maxrange = XAxis.MinorUnit * System.Math.Round(maxrange / XAxis.MinorUnit, 0);
      XAxis.MinimumScale = minrange;
      XAxis.MaximumScale = maxrange;
    }
  }
}
