using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.OutSsg;
using Sysatro.Edsim.TheLib;
using Sysatro.Edsim.XmlLib;
using Xunit;

namespace Edsim.Tests {

   // Results written into the chart workbook as the main window does it: a WorkbookView given the
   // shipped Charts.xlsx as its designer state, and SsgOutput(model, view) running and fitting the model.
   public class OutSsgTests {

      // Injection of 100 at 0 and 12 h into C01 (V = 10) with elimination k = 0.1; C01.C is plotted
      static TWorkModel Model() {
         var m = new TWorkModel();
         var input = m.AddObject("I", new TInjection());
         var c = (TCompartment)m.AddObject("C01", new TCompartment());
         var k = ((TElimination)m.AddObject("E", new TElimination())).k;
         m.Link("I", "C01");
         m.Link("C01", "E");
         c.V.Value = 10;
         input.AddEvent(100, 0, 0, 12, 2);
         c.C.Observed = true;
         c.C.Sd0 = 0.5; c.C.Sd1 = 0.1;
         // k is the only fitted parameter. The Derivative run yields one sensitivity curve beside
         // C, and Confidence yields a band on each side.
         k.Fitted = true; k.UnitSdev = 0.01;
         m.Build();
         m.Name = "Bolus";
         m.Simulator.Settings.Xres = 24;
         return m;
      }

      // The same with observations of C made from k = 0.1, V = 10, fitted from k = 0.2, V = 5
      static TWorkModel FitModel() {
         var m = new TWorkModel();
         // A single dose of 100 at 0 h, count 1, so only the first 24 h interval matters.
         m.AddObject("I", new TInjection()).AddEvent(100, 0, 0, 24, 1);
         var c = (TCompartment)m.AddObject("C01", new TCompartment());
         var e = (TElimination)m.AddObject("E", new TElimination());
         m.Link("I", "C01");
         m.Link("C01", "E");
         c.V.Value = 5; c.V.Fitted = true;
         e.k.Value = 0.2; e.k.Fitted = true;
         c.C.Observed = true;
         c.C.Sd1 = 0.1;
         double[] t = { 1, 2, 4, 6, 8, 12 }, noise = { 1.02, 0.97, 1.01, 1.03, 0.98, 1.0 };
         // Observations follow the true curve 10·e^(-0.1 t), scaled by up to ±3 %. For example, at
         // t = 1 the value is 10·e^(-0.1)·1.02 ≈ 9.23.
         for (int i = 0; i < t.Length; i++) c.C.AddObservation(t[i], 10 * Math.Exp(-0.1 * t[i]) * noise[i]);
         m.Build();
         m.Name = "Bolus";
         m.Fitter.Settings.Stop = 1e-10;
         return m;
      }

      static string Root => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..");

      static WorkbookView View() {
         var view = new WorkbookView();
         string file = Path.Combine(Root, "SysatroEdsim", "src", "Sysatro", "Edsim", "Views", "Charts.xlsx");
         view.WorkbookSetState = Convert.ToBase64String(File.ReadAllBytes(file));
         return view;
      }

      static IChart Chart(WorkbookView view) => ((IChartSheet)view.ActiveWorkbook.Sheets["Chart"]).Chart;

      static string TempFile(string ext) {
         string dir = Path.Combine(Path.GetTempPath(), "edsim-" + Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(dir);
         return Path.Combine(dir, "curve" + ext);
      }

      // Rows of the output range: x, then one column per curve
      static List<double[]> Rows(IWorksheet sim, int columns) {
         var rows = new List<double[]>();
         var output = sim.Range["output"];
         // Reading stops at the first empty cell in the x column, so the output must have no gaps.
         for (int r = 0; output.Offset(r, 0).Value != null; r++)
            rows.Add(Enumerable.Range(0, columns).Select(c => (double)output.Offset(r, c).Value).ToArray());
         return rows;
      }

      [Theory]
      [InlineData(SimMode.Standard, 1)]
      [InlineData(SimMode.Deviation, 2)]
      [InlineData(SimMode.Derivative, 2)]
      [InlineData(SimMode.Confidence, 3)]
      public void RunWritesTheCurvesAndTheirSeriesInEachMode(SimMode mode, int curves) {
         var m = Model();
         var view = View();
         new SsgOutput(m, view).Run(mode, true);

         var sim = view.ActiveWorkbook.Worksheets["Sim"];
         var rows = Rows(sim, 1 + curves);
         double c10 = 10 * Math.Exp(-1.0);
         // The last row at 10 h is taken, in case that time appears twice.
         Assert.Equal(c10, rows.Last(r => Math.Abs(r[0] - 10) < 1e-9)[1], 3);
         // The curve's name header sits two rows above the first data row.
         Assert.Equal("C01.C", sim.Range["output"].Offset(-2, 1).Value);

         var series = Chart(view).SeriesCollection;
         Assert.Equal(curves, series.Count);
         var unit = m.FindObject<TCompartment>("C01").C.Unit.Name;
         Assert.Equal("C01.C (" + unit + ")", series[0].Name);
         // The output starts at row 3, so n rows end at row n + 2. For example, 25 rows give
         // C3:C27.
         Assert.Equal("=Sim!$C$3:$C$" + (rows.Count + 2), series[0].XValues.ToString());
         Assert.Equal("=Sim!$D$3:$D$" + (rows.Count + 2), series[0].Values.ToString());
         // bands take the colour of their curve; sensitivities (tagged) the chart's automatic one
         for (int s = 1; s < curves; s++)
            Assert.Equal(mode != SimMode.Derivative, series[0].Format.Line.ForeColor.RGB == series[s].Format.Line.ForeColor.RGB);
         // Only rows with C > 0 are checked: lower band ≤ curve ≤ upper band, with a 1e-9 slack.
         if (mode == SimMode.Confidence) Assert.True(rows.Where(r => r[1] > 0).All(r => r[2] <= r[1] + 1e-9 && r[1] <= r[3] + 1e-9));

         Assert.Equal("Chart", view.ActiveSheet.Name);
         // The category axis ends at the simulation end, 24 h.
         Assert.Equal(24, Chart(view).Axes[AxisType.Category].MaximumScale);
         Assert.IsType<double>(view.ActiveWorkbook.Worksheets["Debug"].Range["dXmax"].Value);
         // C01.V is listed among the parameters even though it is not fitted.
         Assert.True(HasSymbol(view, "pars", "C01.V"));
      }

      static bool HasSymbol(WorkbookView view, string tag, string name) {
         // Scans down from the named cell until the first empty cell.
         var start = view.ActiveWorkbook.Worksheets["Symbols"].Range[tag];
         for (int r = 0; start.Offset(r, 0).Value != null; r++)
            if ((string)start.Offset(r, 0).Value == name) return true;
         return false;
      }

      [Fact]
      public void ClearEmptiesTheOutputSheets() {
         var m = Model();
         var view = View();
         var output = new SsgOutput(m, view);
         output.Run(SimMode.Standard, true);
         Assert.NotNull(view.ActiveWorkbook.Worksheets["Sim"].Range["output"].Value);

         output.Clear();
         var sim = view.ActiveWorkbook.Worksheets["Sim"];
         Assert.Null(sim.Range["output"].Value);
         // A cell below and to the right of the start must also be empty, not just the first one.
         Assert.Null(sim.Range["output"].Offset(5, 1).Value);
         Assert.Null(view.ActiveWorkbook.Worksheets["Symbols"].Range["vars"].Value);
      }

      [Fact]
      public void FitWritesObservationsFittedCurvesAndStatistics() {
         var m = FitModel();
         var view = View();
         new SsgOutput(m, view).Fit(true);
         double k = m.FindObject<TElimination>("E").k.Value;
         // Starting from k = 0.2 and V = 5, the fit must recover k ≈ 0.1 from the noisy data.
         Assert.Equal(0.1, k, 2);

         var fit = view.ActiveWorkbook.Worksheets["Fit"];
         Assert.Equal("Bolus", fit.Range["Source"].Value);
         Assert.Equal(m.Fitter.Settings.Method.ToString(), fit.Range["Algo"].Value);
         Assert.Equal("1.0E-10", fit.Range["Stop"].Text);
         Assert.Equal(6.0, fit.Range["Nobs"].Value);
         // Exact equality: the sheet holds the fitter's RMS unchanged.
         Assert.Equal(m.Fitter.Algo.Fmod.RMS, (double)fit.Range["RMS"].Value);
         Assert.Equal("VARIABLES", fit.Range["FData"].Value);
         Assert.Equal(Colors.Red, fit.Range["FData"].Font.Color);
         var table = fit.Range["FData"];
         // First throws if "E.k" is not within the first 40 rows of the table.
         int row = Enumerable.Range(0, 40).First(r => (table.Offset(r, 0).Value as string) == "E.k");
         // Column 6 of the table row holds the fitted value.
         Assert.Equal(k, (double)table.Offset(row, 6).Value, 6);

         var obs = view.ActiveWorkbook.Worksheets["Observations"].Range["obs"];
         Assert.Equal(1.0, obs.Value);
         Assert.Equal(10 * Math.Exp(-0.1) * 1.02, (double)obs.Offset(0, 1).Value, 6);
         Assert.Equal("C01.C", obs.Offset(-2, 0).Value);

         var series = Chart(view).SeriesCollection.Cast<ISeries>().ToList();
         var unit = m.FindObject<TCompartment>("C01").C.Unit.Name;
         var points = series.Single(s => s.Name == "C01.C [" + unit + "]");
         var curve = series.Single(s => s.Name == "C01.C (" + unit + ")");
         Assert.Equal(MarkerStyle.Circle, points.MarkerStyle);
         // Six observations from row 3 fill A3:A8.
         Assert.Equal("=Observations!$A$3:$A$8", points.XValues.ToString());
         // The observation markers take the line colour of their fitted curve.
         Assert.Equal(curve.Format.Line.ForeColor.RGB, points.MarkerBackgroundColor);
         var rows = Rows(view.ActiveWorkbook.Worksheets["Sim"], 2);
         // At 12 h the fitted curve must be near 10·e^(-1.2) ≈ 3.01, to one decimal.
         Assert.Equal(10 * Math.Exp(-0.1 * 12), rows.Last(r => Math.Abs(r[0] - 12) < 1e-9)[1], 1);

         // the main window's "GetFit": a fresh SsgOutput posts the fit on the sheet it names
         var based = view.ActiveWorkbook.Worksheets["Fitting With Base Model"];
         // Posting to a sheet other than Fit must write the same source, count and table header.
         new SsgOutput(m, view).PostFit(based);
         Assert.Equal("Bolus", based.Range["Source"].Value);
         Assert.Equal(6.0, based.Range["Nobs"].Value);
         Assert.Equal("VARIABLES", based.Range["FData"].Value);
      }

      [Fact]
      public void StoredCurvesAreWrittenAndReadBack() {
         var m = Model();
         var view = View();
         var output = new SsgOutput(m, view);
         output.Run(SimMode.Standard, true);
         var chart = Chart(view);
         var curve = chart.SeriesCollection[0];
         // A colour set before storing checks that colour survives the store and load.
         curve.Format.Line.ForeColor.RGB = SpreadsheetGear.Color.FromArgb(0, 128, 0);
         var rows = Rows(view.ActiveWorkbook.Worksheets["Sim"], 2);
         // Loaded curves hold their x values as an array literal. InvariantCulture keeps the
         // decimal point from clashing with the comma separator.
         string xs = "={" + string.Join(",", rows.Select(r => r[0].ToString(System.Globalization.CultureInfo.InvariantCulture))) + "}";

         // .ecx: the main window's Store= command takes the series without markers
         string ecx = TempFile(".ecx");
         output.StoreECX(ecx, chart.SeriesCollection.Cast<ISeries>().Where(s => s.MarkerStyle == MarkerStyle.None).ToList(), "", " stored", LineDashStyle.SystemDot, null);
         var loaded = output.LoadECX(ecx, true);
         // With true, the chart ends with only the loaded series.
         Assert.Equal(1, chart.SeriesCollection.Count);
         Assert.Equal(curve.Name + " stored", loaded[0].Name);
         Assert.Equal(LineDashStyle.SystemDot, loaded[0].Format.Line.DashStyle);
         Assert.Equal(SpreadsheetGear.Color.FromArgb(0, 128, 0), loaded[0].Format.Line.ForeColor.RGB);
         Assert.Equal(xs, loaded[0].XValues.ToString());

         // .csv and an Excel export (.exp) add their curves to the chart
         output.Run(SimMode.Standard, true);
         string csv = TempFile(".csv");
         output.StoreCSV(csv, new List<ISeries> { chart.SeriesCollection[0] }, "", " csv");
         Assert.EndsWith(" csv", File.ReadAllLines(csv)[0]);
         var fromCsv = output.LoadCSV(csv);
         Assert.Equal(chart.SeriesCollection[0].Name + " csv", fromCsv[0].Name);
         Assert.Equal(xs, fromCsv[0].XValues.ToString());
         Assert.Equal(rows.Count, fromCsv[0].Points.Count);

         string exp = Path.Combine(Path.GetDirectoryName(csv), "Export.exp");
         // The last line has a blank value and is dropped, leaving three points. The file name
         // becomes the series name.
         File.WriteAllText(exp, "0,1\r\n1,0.5\r\n2,0.25\r\n3, \r\n");
         var fromExp = output.LoadEXP(exp);
         Assert.Equal("Export", fromExp[0].Name);
         Assert.Equal("={1,0.5,0.25}", fromExp[0].Values.ToString());
         // The simulated curve, the CSV curve and the export curve.
         Assert.Equal(3, chart.SeriesCollection.Count);

         // .r: the chart's curves as an R script
         string r = TempFile(".r");
         output.StoreR(r);
         string script = File.ReadAllText(r);
         Assert.Contains("x1 <- c(0, ", script);
         Assert.Contains("lines(x1, y1, col = cols[1])", script);
         Assert.Contains("cols <- c(\"#", script);
      }

      [Fact]
      public void AFileThatIsNotACurveEndsInTheCodesOwnError() {
         var view = View();
         var output = new SsgOutput(Model(), view);
         output.Run(SimMode.Standard, true);
         string file = TempFile(".ecx");
         // Text that is neither XML nor comma-separated: LoadECX fails in the XML parser, and
         // LoadEXP fails indexing a missing field.
         File.WriteAllText(file, "time;value\r\n1;2\r\n");
         Assert.Throws<System.Xml.XmlException>(() => output.LoadECX(file, false));
         Assert.Throws<IndexOutOfRangeException>(() => output.LoadEXP(file));
      }

      // A theme file as MwPharm loads it, applied to a sheet with mwp* styles and a chart shape
      [Fact]
      public void AThemeAppliesItsStylesToASheetAndAChart() {
         // Colours are ARGB hex, so FFFF8000 is opaque (255, 128, 0). Only GridYColor is given, so
         // only the value axis keeps gridlines.
         const string xml =
            "<Theme Name=\"Dark\">" +
            "<Chart><AxisColor>FF112233</AxisColor><ChartAreaColor>FF000000</ChartAreaColor><PlotAreaColor>FF202020</PlotAreaColor>" +
            "<GridYColor>FF404040</GridYColor><Series><SeriesStyle Name=\"Conc\"><Color>FFFF8000</Color></SeriesStyle></Series></Chart>" +
            "<Range><Style Name=\"Input\"><FontName>Arial</FontName><FontSize>12</FontSize><FontColor>FFFFFF00</FontColor><FontBold>true</FontBold>" +
            "<FontItalic>false</FontItalic><FontUnderline>Single</FontUnderline><InteriorColor>FF000080</InteriorColor></Style></Range></Theme>";
         var theme = XmlTools.DeSerialize<Theme>(xml);

         var view = new WorkbookView();
         // The new view starts with a default workbook. It is closed so the opened workbook
         // becomes the active one.
         view.ActiveWorkbookSet.Workbooks.Close();
         view.ActiveWorkbookSet.Workbooks.OpenFromMemory(PlugInLikeWorkbook());
         var ws = view.ActiveWorkbook.Worksheets["Simulation"];

         theme.SetStyles(ws, null, StyleType.Range);
         var input = ws.Range["B2"];
         Assert.Equal("mwpInput", input.Style.Name);
         Assert.Equal("Arial", input.Font.Name);
         Assert.True(input.Font.Bold);
         Assert.Equal(UnderlineStyle.Single, input.Font.Underline);
         Assert.Equal(SpreadsheetGear.Color.FromArgb(255, 255, 0), input.Font.Color);
         Assert.Equal(SpreadsheetGear.Color.FromArgb(0, 0, 128), input.Interior.Color);
         // B3 uses mwpHead, which this theme does not name, and keeps its own non-bold font.
         Assert.False(ws.Range["B3"].Font.Bold);

         theme.SetStyles(ws, "chtSim", StyleType.Chart, true);
         var chart = ws.Shapes["chtSim"].Chart;
         Assert.Equal(SpreadsheetGear.Color.FromArgb(255, 128, 0), chart.SeriesCollection[0].Format.Line.ForeColor.RGB);
         Assert.Equal(SpreadsheetGear.Color.FromArgb(0x11, 0x22, 0x33), chart.Axes[AxisType.Value].Format.Line.ForeColor.RGB);
         Assert.Equal(SpreadsheetGear.Color.FromArgb(0, 0, 0), chart.ChartArea.Format.Fill.ForeColor.RGB);
         Assert.False(chart.Axes[AxisType.Category].HasMajorGridlines);
         Assert.True(chart.Axes[AxisType.Value].HasMajorGridlines);

         var back = new Theme();
         // Reading the styles back from the chart must give the series colour in the same ARGB hex
         // form.
         back.GetStyles(ws, "chtSim", StyleType.Chart, true);
         Assert.Equal("FFFF8000", back.Chart.Series.Single(s => s.Name == "Conc").Color);
      }

      // A plug-in view (an .xlsx opened from memory): styles mwpInput and mwpHead, a chart shape with one series
      static byte[] PlugInLikeWorkbook() {
         using (var p = new ExcelPackage()) {
            var ws = p.Workbook.Worksheets.Add("Simulation");
            p.Workbook.Styles.CreateNamedStyle("mwpInput");
            p.Workbook.Styles.CreateNamedStyle("mwpHead").Style.Font.Bold = true;
            ws.Cells["B2"].StyleName = "mwpInput";
            ws.Cells["B3"].StyleName = "mwpHead";
            ws.Cells["B3"].Style.Font.Bold = false;
            ws.Cells["A1"].Value = "Time"; ws.Cells["B1"].Value = "Conc";
            for (int i = 0; i < 5; i++) { ws.Cells[5 + i, 1].Value = i; ws.Cells[5 + i, 2].Value = Math.Exp(-i); }
            var chart = ws.Drawings.AddChart("chtSim", OfficeOpenXml.Drawing.Chart.eChartType.XYScatterLinesNoMarkers);
            chart.Series.Add("B5:B9", "A5:A9").Header = "Conc";
            chart.SetPosition(2, 0, 4, 0);
            chart.SetSize(400, 300);
            return p.GetAsByteArray();
         }
      }
   }
}
