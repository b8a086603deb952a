using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sysatro.Edsim.MwpLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.XmlLib;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using Xunit;

namespace Edsim.Tests {

   // The DoseCalc plug-in as the program hosts it: a form with a tab control, PlugMan loading
   // bin/PlugIns/DoseCalc/DoseCalc.dlx, the model handed over by the Build handler and the drug in the
   // shared MwPharm data. The patient is a one-compartment model (V = 50 L, k = 0.1/h, so CL = 5 L/h)
   // with a bolus input IV and an infusion INF; the drug's targets are Cmin 2, Cmax 8, Cave 4 mg/L, Tint 12 h.
   public class DoseCalcTests {

      const double V = 50, K = 0.1, CL = V * K, Cmin = 2, Cmax = 8, Cave = 4;

      sealed class Host : IDisposable {
         public readonly Form Form = new Form();
         public readonly TabControl Tabs = new TabControl { Dock = DockStyle.Fill };
         public readonly PlugMan Man;
         public readonly List<string> Status = new List<string>();
         public TWorkModel Model = Patient();

         public Host() {
            Tabs.TabPages.Add("Model");
            Form.Controls.Add(Tabs);
            Form.Show();
            Man = new PlugMan(Tabs, null);
            Man.Build += (ref TWorkModel m, bool update) => { m = Model; return null; };
            Man.Status += e => { if (e.Data is string s) Status.Add(s); return e.Data as string; };
            Man.AppXML["MwPharm"] = XmlTools.Serialize(new MwpData {
               Drug = { Name = "Gentamicin", Roa = "IV", Ref = "R01", DoseUnits = new List<double> { 100, 250 } },
               Patient = new Patient { Name = "Jan Jansen", Sex = 0 },
            });
            Man.LoadPlugIns(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin", "PlugIns", "DoseCalc"));
         }

         public TabPage Page => Tabs.TabPages["tabDoseCalc"];
         public WorkbookView View => Page.Controls.OfType<WorkbookView>().Single();
         public IWorkbook Book => View.ActiveWorkbook;
         public IWorksheet Main => Book.Worksheets["Main"];

         public void Open() => Tabs.SelectedTab = Page;

         // the user picks a sheet tab, selects a cell of that name and types into it
         public void Type(string sheet, string name, string text) {
            Book.Worksheets[sheet].Select();
            var cell = Book.Worksheets[sheet].Range[name];
            cell.Activate();
            typeof(WorkbookView).GetMethod("Commit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(View, new object[] { cell, text });
         }

         // the user clicks a button or check box on the Main sheet
         public void Click(string shape) {
            Main.Select();
            typeof(WorkbookView).GetMethod("ClickShape", BindingFlags.NonPublic | BindingFlags.Instance)
               .Invoke(View, new object[] { Main.Shapes[shape], new System.Drawing.RectangleF(), new System.Drawing.Point() });
         }

         // a regimen's row: 0 User, 1 Exact, 2..5 the practical P1..P4
         public double At(string row, int regimen) => Convert.ToDouble(Main.Range[row].Offset(0, 2 * regimen).Value);

         public void Dispose() => Form.Dispose();
      }

      static TWorkModel Patient() {
         var m = new TWorkModel();
         m.AddObject("IV", new TInjection());
         m.AddObject("INF", new TInfusion());
         var c = (TCompartment)m.AddObject("C01", new TCompartment());
         var e = (TElimination)m.AddObject("E", new TElimination());
         var r = (TReference)m.AddObject("R01", new TReference());
         m.Link("IV", "C01");
         m.Link("INF", "C01");
         m.Link("C01", "E");
         m.Link("C01", "R01");
         c.V.Value = V;
         e.k.Value = K;
         m.Build();
         r.Min.Value = Cmin; r.Max.Value = Cmax; r.Ave.Value = Cave; r.Tint.Value = 12;
         return m;
      }

      static void Near(double expected, double actual, double rel = 1e-3) =>
         Assert.InRange(actual, expected - rel * Math.Abs(expected), expected + rel * Math.Abs(expected));

      [Fact]
      public void ItsTabAppearsWithItsWorkbook() {
         using (var h = new Host()) {
            Assert.Equal(new[] { "Model", "DoseCalc" }, h.Tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
            Assert.Single(h.Man.Plugins);
            Assert.DoesNotContain(h.Status, s => s.StartsWith("ERROR"));
            Assert.Equal(new[] { "Main", "Settings", "Help", "About", "Bar", "Line", "Error" }, h.Book.Sheets.Cast<ISheet>().Select(s => s.Name));
            Assert.Equal(SheetVisibility.VeryHidden, h.Book.Worksheets["Line"].Visible);
            Assert.Equal("DoseCalc", h.Book.Worksheets["About"].Range["PluginName"].Text);
            Assert.False(h.View.Visible);   // until the tab is entered
            h.Open();
            Assert.True(h.View.Visible);
            Assert.Same(h.Main, h.View.ActiveWorksheet);
         }
      }

      [Fact]
      public void APatientAndADrugAreEntered() {
         using (var h = new Host()) {
            h.Open();
            Assert.Equal("GENTAMICIN", h.Main.Range["txtDrug"].Text);
            Assert.Equal("IV", h.Main.Range["txtInput"].Text);
            Assert.Equal("R01", h.Main.Range["txtRef"].Text);
            Assert.Equal("C01.C", h.Main.Range["txtVar"].Text);
            Assert.Equal(new object[] { Cmin, Cmax, Cave, 12.0 }, new[] { "txtVmin", "txtVmax", "txtVave", "txtFTint" }.Select(n => h.Main.Range[n].Value));
            // the drug's route is chosen on the sheet: the infusion, which starts with the infusion time of Settings
            h.Type("Main", "txtInput", "INF");
            Assert.Equal("INF", h.Main.Range["txtInput"].Text);
            Assert.Equal(0.5, h.Main.Range["txtTdur"].Value);
            // the plug-in keeps the patient and the drug in the data it shares with the program
            var mwp = XmlTools.DeSerialize<MwpData>(h.Man.AppXML["MwPharm"]);
            Assert.Equal("Jan Jansen", mwp.Patient.Name);
            Assert.Equal("INF", mwp.Drug.Roa);
            Assert.Equal(new List<double> { 100, 250 }, mwp.Drug.DoseUnits);
         }
      }

      [Fact]
      public void TheDoseForEachTargetIsComputedAndShown() {
         using (var h = new Host()) {
            h.Open();
            Action<string> target = t => { h.Type("Settings", "txtMTarget", t); h.Main.Select(); Assert.Equal(t, h.Book.Worksheets["Settings"].Range["txtTarget"].Text); };
            Action<double, double, double> exact = (load, dose, tint) => { Near(load, h.At("txtLoad", 1)); Near(dose, h.At("txtDose", 1)); Near(tint, h.At("txtTint", 1)); };

            // peak and trough (bolus): Tint = ln(Cmax/Cmin)/k, Dose = V·(Cmax − Cmin), the load V·Cmax starts at the peak
            target("MIN_MAX");
            Assert.False(h.Main.Shapes["chxSingle"].Visible);   // a bolus input
            double T = Math.Log(Cmax / Cmin) / K;
            exact(V * Cmax, V * (Cmax - Cmin), T);
            Near(Cmax, h.At("txtMax", 1));
            Near(Cmin, h.At("txtMin", 1));
            Near(V * (Cmax - Cmin) / (CL * T), h.At("txtAve", 1));
            // practical: the dose rate 300/13.86 h kept at 12 h and 24 h (259.7 and 519.4 mg) and rounded down and up to the
            // units 100, 250 and their sums (100, 200, 250, 350, 500); the load is the largest unit up to 400
            Assert.Equal(new[] { 350.0, 250, 12, 350, 350, 12, 350, 350, 24, 500, 500, 24 },
               Enumerable.Range(2, 4).SelectMany(i => new[] { h.At("txtLoad", i), h.At("txtDose", i), h.At("txtTint", i) }));
            // the user regimen starts as the exact one; Copy takes P1 over
            exact(h.At("txtLoad", 0), h.At("txtDose", 0), h.At("txtTint", 0));
            h.Click("butCopyP1");
            Assert.Equal(new[] { 350.0, 250, 12 }, new[] { h.At("txtLoad", 0), h.At("txtDose", 0), h.At("txtTint", 0) });

            // average with the trough: Dose = Cave·CL·Tint with x = k·Tint from x·e^(−x)/(1 − e^(−x)) = Cmin/Cave,
            // x = 1.25643; the load V·Cave·x/(1 − e^(−x)) starts at the steady-state peak 7.0257
            target("AVE_MIN");
            exact(V * 7.0257, Cave * CL * 12.5643, 12.5643);
            // automatic: that trough regimen, as its peak stays below Cmax
            target("AVE_AUTO");
            exact(V * 7.0257, Cave * CL * 12.5643, 12.5643);
            // average with the peak: x/(1 − e^(−x)) = Cmax/Cave, x = 1.59362; the load V·Cmax
            target("AVE_MAX");
            exact(V * Cmax, Cave * CL * 15.9362, 15.9362);
            // a minimum target of zero, which this target leaves free, is no higher than the zero baseline
            h.Status.Clear();
            h.Type("Main", "txtVmin", "0");
            Assert.DoesNotContain(h.Status, s => s.StartsWith("ERROR"));
            h.Type("Main", "txtVmin", "2");
            // average at the drug's interval of 12 h: Dose = Cave·CL·12, the load D/(1 − e^(−k·12)) starts at steady state
            target("AVE_INT");
            exact(Cave * CL * 12 / (1 - Math.Exp(-K * 12)), Cave * CL * 12, 12);

            // continuous infusion (the single check box, offered for an infusion input): Rate = Cave·CL until 99 % of
            // Cave, after −ln(0.01)/k = 46.05 h (to within one of the pieces the search infuses in); the load V·Cave
            h.Type("Main", "txtInput", "INF");
            Assert.True(h.Main.Shapes["chxSingle"].Visible);
            h.Click("chxSingle");
            Assert.Equal("AVE", h.Book.Worksheets["Settings"].Range["txtTarget"].Text);
            Assert.Equal("Rate", h.Main.Range["txtDose"].Offset(0, -2).Text);
            Near(V * Cave, h.At("txtLoad", 1));
            Near(Cave * CL, h.At("txtDose", 1));
            Assert.InRange(h.At("txtTint", 1), 46.05, 46.6);
         }
      }

      [Fact]
      public void AFieldLeftEmptyGetsTheCodesOwnMessage() {
         using (var h = new Host()) {
            h.Open();
            // an empty input falls back to the plug-in's default input name IN, which this model does not hold
            h.Type("Main", "txtInput", "");
            Assert.Equal("ERROR: DoseCalc requires a model with at least one input object.", h.Status.Last());
            // an empty reference falls back to the default reference name R01, which it does hold
            h.Type("Main", "txtInput", "IV");
            h.Status.Clear();
            h.Type("Main", "txtRef", "");
            Assert.Equal("R01", h.Main.Range["txtRef"].Text);
            Assert.DoesNotContain(h.Status, s => s.StartsWith("ERROR"));
            Near(V * 7.0257, h.At("txtLoad", 1));
         }
      }
   }

   public static partial class WindowJobs {

      // DoseCalc in the program's window, whose Build hands it the model opened: the shipped
      // Amikacin model (V = 20 L, k = 0.1/h, targets 40..60 mg/L, average 50) gets the exact
      // regimen of the average D/(k·V·τ), with Cmax − Cmin = D/V.
      public static void DoseCalcInTheProgram() {
         var form = Window();
         form.Invoke(new Action(() => form.OpenModelFile(Path.Combine(Application.StartupPath, "Models", "EDX", "MwPharm", "Amikacin adult.edx"), null, true)));
         var tabs = Field<TabControl>(form, "mainTabs");
         TabPage page = Ui(form, () => tabs.TabPages["tabDoseCalc"]);
         form.Invoke(new Action(() => tabs.SelectedTab = page));
         IWorksheet main = Ui(form, () => page.Controls.OfType<WorkbookView>().Single().ActiveWorkbook.Worksheets["Main"]);
         double At(string row) => Ui(form, () => Convert.ToDouble(main.Range[row].Offset(0, 2).Value));
         Assert.Equal(50, At("txtDose") / (0.1 * 20 * At("txtTint")), 1);
         Assert.Equal(At("txtDose") / 20, At("txtMax") - At("txtMin"), 1);
         Assert.Equal(60, At("txtMax"), 1);
      }
   }
}
