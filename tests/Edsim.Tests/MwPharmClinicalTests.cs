using System;
using System.Linq;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Edsim;
using Sysatro.Edsim.ModLib;
using Xunit;

namespace Edsim.Tests {

   // The MwPharm plug-in's clinical jobs: the patient's status, and on an open case history,
   // simulation, dosing and fitting.
   public static partial class MwPharmJobs {

      // A case of the shipped Amikacin model with 500 mg iv at 8:00 and levels of 30 mg/L at 9:00
      // and 6 mg/L at 20:00, entered on the History sheet as a user types them.
      static Session OpenCourse(MainForm program = null) {
         var s = new Session(program);
         s.InsertCase();
         void Row(int r, double hour, string column, object value) {
            s.Type(s.Cell("History ", "rngHisDate").Cells[r, 0].Address, "2026-12-01");
            s.Type(s.Cell("History ", "rngHisTime").Cells[r, 0].Address, hour + ":00");
            if (column == "rngHisRoas") {
               s.Type(s.Cell("History ", column).Cells[r, 0].Address, "iv");
               column = "rngHisEval";
            }
            s.Type(s.Cell("History ", column).Cells[r, 0].Address, value.ToString());
         }
         Row(0, 8, "rngHisRoas", 500);
         // the columns keep their date and time formats under the sheet's input style
         Assert.Equal(new[] { "01-12-2026", "08:00" }, new[] { "rngHisDate", "rngHisTime" }.Select(c => s.Cell("History ", c).Cells[0, 0].Text));
         Row(1, 9, "rngHisConc", 30);
         Row(2, 20, "rngHisConc", 6);
         s.Click("butHisSort");
         return s;
      }

      // The dialog that a button opens, looked at if it is of the type, and closed again.
      static T Opened<F, T>(Session s, string button, Func<F, T> look) where F : Form {
         T seen = default(T);
         var watch = new Timer { Interval = 10 };
         watch.Tick += (o, e) => {
            var opened = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal);
            if (opened == null) return;
            watch.Stop();
            if (opened is F dialog) seen = look(dialog);
            opened.Close();
         };
         // the session's own answering of dialogs waits meanwhile
         s.answer.Stop();
         watch.Start();
         s.Click(button);
         watch.Stop();
         s.answer.Start();
         return seen;
      }

      // The print preview that a report button opens: the sheet it prints.
      static string Report(Session s, string button) => Opened(s, button, (PrintPreviewDialog f) => s.View.ActiveSheet.Name);

      static double Value(Session s, string symbol) => s.Model.FindSymbol<TSymbol>(symbol, true).UnitValue;
      static double Number(IRange cell) => double.Parse(cell.Text);

      public static void HistoryDosingAndSimulation() {
         using (var s = OpenCourse()) {
            // the history became the model's dose and observations, in hours from the first row
            Assert.Equal(new[] { 500.0 }, s.Model.Objects["IV"].Events.Select(e => e.Eval));
            Assert.Equal(new[] { 1.0, 12.0 }, s.Model.FindSymbol<TVariable>("C01.C", true).Observations.Select(o => o.UnitTobs));
            // a fourth row typed, changed, then deleted with the Delete key (after the question)
            IRange level = s.Cell("History ", "rngHisConc").Cells[3, 0];
            // "=" copies the date above and moves on to the time, where "+" gives an hour after the time above
            s.Pick(s.Cell("History ", "rngHisDate").Cells[3, 0].Address);
            foreach (char key in "=+") Session.Call(s.View, typeof(Control), "OnKeyPress", new KeyPressEventArgs(key));
            Assert.Equal(new[] { "01-12-2026", "21:00" }, new[] { "rngHisDate", "rngHisTime" }.Select(c => s.Cell("History ", c).Cells[3, 0].Text));
            s.Type(level.Address, "10");
            s.Type(level.Address, "12");
            s.Click("butHisSort");
            Assert.Equal(12, s.Model.FindSymbol<TVariable>("C01.C", true).Observations.Last().Value);
            s.Pick(level.Address);
            s.Answer(DialogResult.OK);
            s.Press(Keys.Delete);
            s.Click("butHisSort");
            Assert.Equal(2, s.Model.FindSymbol<TVariable>("C01.C", true).Observations.Count);
            Assert.Null(level.Value);
            Assert.Null(s.Cell("History ", "rngHisTime").Cells[3, 0].Value);   // the whole row went
            double v = Value(s, "C01.V"), k = Value(s, "E.k");
            // the simulation's cursor at the dose: 500 mg in V
            s.Go("Simulation");
            Assert.Equal(500 / v, Number(s.Cell("Simulation", "txtSimConc")), 2);
            // the cursor typed to 1 h after the dose, then stepped 100 points on: the level follows
            // the decline 500/V·e^(−k·t)
            s.Type("txtSimSpan", "1");
            Assert.Equal(500 / v * Math.Exp(-k), Number(s.Cell("Simulation", "txtSimConc")), 2);
            s.Click("butSimR2");
            double t = Number(s.Cell("Simulation", "txtSimSpan"));
            Assert.True(t > 1);
            Assert.Equal(500 / v * Math.Exp(-k * t), Number(s.Cell("Simulation", "txtSimConc")), 1);
            // pages of 8 hours, turned with the page button; a logarithmic scale of two decades
            var chart = s.Shape("chtSim").Chart;
            var time = chart.Axes[SpreadsheetGear.Charts.AxisType.Category];
            Choose(s, "txtSimPage", "8 hours");
            Assert.Equal(8, time.MaximumScale - time.MinimumScale);
            double first = time.MinimumScale;
            s.Click("butSimRP");
            Assert.Equal(first + 8, time.MinimumScale);
            Choose(s, "txtSimScaleY", "LOG-2");
            var concentration = chart.Axes[SpreadsheetGear.Charts.AxisType.Value];
            Assert.Equal(SpreadsheetGear.Charts.ScaleType.Logarithmic, concentration.ScaleType);
            Assert.Equal(concentration.MaximumScale / 100, concentration.MinimumScale, 6);
            // the case's curve saved (the picker offers the level's curve) and loaded again
            string curves = System.IO.Path.Combine(Application.StartupPath, "Curves", "course.ecx");
            System.IO.File.Delete(curves);   // an existing file would be asked about
            s.Answer(DialogResult.OK, curves);
            s.Click("butSimSave");
            Assert.Contains("C01.C", System.IO.File.ReadAllText(curves));
            var series = s.Shape("chtSim").Chart.SeriesCollection;
            int count = series.Count;
            s.Answer(DialogResult.OK, curves);
            s.Click("butSimLoad");
            Assert.Equal(count + 1, series.Count);
            int shapes = s.View.ActiveWorksheet.Shapes.Count;
            s.Click("butSimText");   // an annotation on the plot
            Assert.Equal(shapes + 1, s.View.ActiveWorksheet.Shapes.Count);
            // the chart editor opens on the simulation's chart, which it selects; with a shape
            // selected, the shape editor opens on it
            Assert.Equal(series.Cast<SpreadsheetGear.Charts.ISeries>().Select(x => x.Name), Opened(s, "butSimEdit", (ChartExplorer f) => f.Controls.OfType<ListBox>().Single().Items.Cast<string>().ToArray()));
            Assert.StartsWith("chtSim", Opened(s, "butSimEdit", (ShapeExplorer f) => f.Controls.OfType<Label>().Single().Text));
            // the exact regimen for the targets 40..60 mg/L, worked out by hand for a bolus into
            // one compartment: at steady state Cmax = D/V / (1 − e^(−k·τ)) and Cmin = Cmax·e^(−k·τ)
            // practical regimens need the drug's dose units (mg) and time units (h), from Settings
            s.Go("Settings");
            double[] units = { 100, 250, 500, 6, 8, 12, 24 };
            for (int i = 0; i < units.Length; i++)
               s.Type(s.Cell("Settings", i < 3 ? "DoseUnits" : "TimeUnits").Cells[0, i < 3 ? i : i - 3].Address, units[i].ToString());
            s.Go("Dosing");
            // each practical regimen (P1..P4, columns 2..5) is made of whole dose units and keeps
            // the steady-state average D/(k·V·τ)
            for (int p = 2; p < 6; p++) {
               double d = Number(s.Cell("Dosing", "txtDose").Offset(0, 2 * p)), tp = Number(s.Cell("Dosing", "txtTint").Offset(0, 2 * p));
               Assert.Equal(0, d % 50);
               Assert.Equal(d / (k * v * tp), Number(s.Cell("Dosing", "txtAve").Offset(0, 2 * p)), 0);
            }
            double tau = Number(s.Cell("Dosing", "txtTint")), dose = Number(s.Cell("Dosing", "txtDose"));
            double cmax = Number(s.Cell("Dosing", "txtMax")), cmin = Number(s.Cell("Dosing", "txtMin"));
            Assert.Equal(60, cmax, 1);
            Assert.InRange(cmin, 40, 60);
            Assert.Equal(dose / v / (1 - Math.Exp(-k * tau)), cmax, 0);
            Assert.Equal(cmax * Math.Exp(-k * tau), cmin, 0);
            Assert.Equal(cmax * v, Number(s.Cell("Dosing", "txtLoad")), 0);
            // a user regimen typed into its column: 500 mg every 6 h
            s.Type(s.Cell("Dosing", "txtTint").Address, "6");
            s.Type(s.Cell("Dosing", "txtDose").Address, "500");
            // after the 1200 mg loading dose (60 mg/L) the next dose tops up what is left six hours on
            double top = Number(s.Cell("Dosing", "txtLoad")) / v * Math.Exp(-k * 6) + 500 / v;
            Assert.Equal(top, Number(s.Cell("Dosing", "txtMax")), 1);
            Assert.Equal(top * Math.Exp(-k * 6), Number(s.Cell("Dosing", "txtMin")), 1);
            // the first practical regimen copied to the user's column
            s.Click("butCopyP1");
            foreach (string row in new[] { "txtDose", "txtTint", "txtAve" })
               Assert.Equal(s.Cell("Dosing", row).Offset(0, 4).Text, s.Cell("Dosing", row).Text);
            // the advice inserted into the history at 21:00: the loading dose tops the level left
            // from the first dose up to Cmax, then the maintenance dose follows
            s.Go("History ");
            s.Pick(s.Cell("History ", "rngHisDate").Cells[3, 0].Address);
            s.Click("butHisExact");
            var doses = s.Model.Objects["IV"].Events.Select(e => e.Eval).ToArray();
            Assert.Equal(3, doses.Length);
            Assert.Equal((cmax - 500 / v * Math.Exp(-k * 13)) * v, doses[1], 0);
            Assert.Equal(dose, doses[2], 1);
            Assert.Equal("1064", s.Cell("History ", "rngHisEval").Cells[3, 0].Text);
            // each sheet's report opens in a print preview
            foreach (var (sheet, button) in new[] { ("Patient", "butPatReport"), ("Status", "butStatusReport"), ("History ", "butHisReport"), ("Simulation", "butSimReport"), ("Fitting", "butFitReport"), ("Dosing", "butDoseReport") }) {
               s.Go(sheet);
               Assert.Equal(sheet, Report(s, button));
            }
         }
      }

      // The patient's body measures and renal function as the Status sheet works them out.
      public static void StatusMeasures() {
         using (var s = new Session()) {
            s.Login("admin", "admin");
            s.InsertPatient("P-0001", "Jansen, Jan");
            s.Go("Status");
            s.Type("txtPatBw", "70");
            s.Type("txtPatBh", "175");
            s.Type("txtPatCcr1", "70");
            double Read(string name) => Number(s.Cell("Status", name));
            Assert.Equal(70 / (1.75 * 1.75), Read("txtPatBmi"), 2);
            double bsa = 0.007184 * Math.Pow(70, 0.425) * Math.Pow(175, 0.725);   // Du Bois
            Assert.Equal(bsa, Read("txtPatBsa"), 2);
            // the clearance is the normalised one (per 1.73 m²) scaled to the patient's surface
            double clcr = Read("txtPatCLcr");
            Assert.Equal(Read("txtPatCLcrN") * bsa / 1.73, clcr, 1);
            // a higher creatinine, a lower clearance
            s.Type("txtPatCcr1", "80");
            Assert.InRange(Read("txtPatCLcr"), clcr * 0.8, clcr * 0.9);
         }
      }

      // An entry picked from the drop-down list of the named cell (Alt+Down, then a click).
      static void Choose(Session s, string name, string item) {
         s.Pick(name);
         Session.Call(s.View, typeof(WorkbookView), "ShowDropDown");
         WindowJobs.Field<ListBox>(s.View, "dropDown").SelectedItem = item;
         Session.Call(s.View, typeof(WorkbookView), "PickFromList");
         Assert.Equal(item, s.View.ActiveWorksheet.Range[name].Text);
      }

      // The maintenance targets of the Settings sheet, each regimen worked out by hand for a bolus
      // into one compartment at steady state: average D/(k·V·τ), Cmax − Cmin = D/V; then the
      // continuous infusion.
      public static void DosingTargets() {
         using (var s = OpenCourse()) {
            double v = Value(s, "C01.V"), k = Value(s, "E.k");
            double Read(string name) => Number(s.Cell("Dosing", name));
            Assert.Equal("AMIKACIN", s.Cell("Dosing", "txtDrug").Text);
            foreach (string target in new[] { "MIN_MAX", "AVE_MAX", "AVE_MIN", "AVE_INT", "AVE_AUTO" }) {
               s.Go("Settings");
               Choose(s, "txtMTarget", target);
               s.Go("Dosing");
               double dose = Read("txtDose"), tau = Read("txtTint");
               Assert.Equal(dose / v, Read("txtMax") - Read("txtMin"), 1);
               switch (target) {
                  case "MIN_MAX": Assert.Equal(40, Read("txtMin"), 2); Assert.Equal(60, Read("txtMax"), 2); break;
                  case "AVE_MAX": Assert.Equal(60, Read("txtMax"), 2); Assert.Equal(50, Read("txtAve"), 2); break;
                  case "AVE_MIN": Assert.Equal(40, Read("txtMin"), 2); Assert.Equal(50, Read("txtAve"), 2); break;
                  case "AVE_INT": Assert.Equal(12, tau); Assert.Equal(50 * k * v * 12, dose, 1); break;
                  // the average on target, within both limits
                  case "AVE_AUTO": Assert.InRange(Read("txtMin"), 39.99, Read("txtMax")); Assert.InRange(Read("txtMax"), 50, 60.01); break;
               }
               Assert.InRange(dose / (k * v * tau) / Read("txtAve"), 0.98, 1.02);   // τ is shown rounded
            }
            // a continuous infusion into the model's infusion input: loading dose Cave·V, rate
            // Cave·k·V, run until 99 % of the plateau, ln(100)/k
            Choose(s, "txtInput", "IF");
            s.Go("Settings");
            Choose(s, "txtMTarget", "AVE");
            s.Go("Dosing");
            Assert.Equal(new[] { "Rate", "Tinf" }, new[] { s.Cell("Dosing", "txtDose").Offset(0, -2).Text, s.Cell("Dosing", "txtTint").Offset(0, -2).Text });
            Assert.Equal(50 * v, Read("txtLoad"), 1);
            Assert.Equal(50 * k * v, Read("txtDose"), 1);
            double rate = Read("txtDose"), tinf = Read("txtTint");
            Assert.InRange(tinf, Math.Log(100) / k, Math.Log(100) / k + 0.5);
            // advised in the history at 21:00: a loading dose up from what is left of the first
            // (500/V·e^(−13k)) to 50 mg/L, then the infusion
            s.Go("History ");
            s.Pick(s.Cell("History ", "rngHisDate").Cells[3, 0].Address);
            s.Click("butHisExact");
            var advice = s.Model.Objects["IF"].Events;
            Assert.Equal((50 - 500 / v * Math.Exp(-13 * k)) * v, advice[0].Eval, 0);
            Assert.Equal((rate * tinf, tinf), (advice[1].Eval, advice[1].Tdur));
         }
      }

      // A row inserted (Insert) for the patient's status at 8:30 (F5), the user's regimen advised,
      // the history stored with the case and loaded again, then cleared.
      public static void HistoryStoredAndCleared() {
         using (var s = OpenCourse()) {
            double v = Value(s, "C01.V"), k = Value(s, "E.k");
            IRange dates = s.Cell("History ", "rngHisDate"), levels = s.Cell("History ", "rngHisConc");
            s.Pick(dates.Cells[1, 0].Address);
            s.Press(Keys.Insert);
            Assert.Null(levels.Cells[1, 0].Value);
            Assert.Equal(30.0, levels.Cells[2, 0].Value);
            s.Type(dates.Cells[1, 0].Address, "2026-12-01");
            s.Type(s.Cell("History ", "rngHisTime").Cells[1, 0].Address, "8:30");
            s.Pick(dates.Cells[1, 0].Address);
            s.Press(Keys.F5);
            Assert.Equal(s.Cell("Status", "txtPatBw").Value, s.Cell("History ", "rngHisWeight").Cells[1, 0].Value);
            // 500 mg every 6 h advised at 21:00: a loading dose up from what is left of the first
            // (500/V·e^(−13k)) to the regimen's steady-state peak 500/V/(1 − e^(−6k)), then 500 mg
            s.Go("Dosing");
            s.Type(s.Cell("Dosing", "txtTint").Address, "6");
            s.Type(s.Cell("Dosing", "txtDose").Address, "500");
            s.Go("History ");
            s.Pick(dates.Cells[4, 0].Address);
            s.Click("butHisUser");
            var doses = s.Model.Objects["IV"].Events.Select(e => e.Eval).ToArray();
            Assert.Equal((500 / v / (1 - Math.Exp(-6 * k)) - 500 / v * Math.Exp(-13 * k)) * v, doses[1], 0);
            Assert.Equal(new[] { 500.0, 500.0 }, new[] { doses[0], doses[2] });
            s.Click("butHisStore");
            s.Go("Case");
            Assert.Single(s.ListItems("lstCase"));
            s.Model = null;
            s.Select("lstCase", 0);
            s.Click("butCaseLoad");
            Assert.Equal(doses, s.Model.Objects["IV"].Events.Select(e => e.Eval));
            Assert.Equal(new object[] { null, null, 30.0, 6.0 }, Enumerable.Range(0, 4).Select(r => levels.Cells[r, 0].Value));
            Assert.Equal(s.Cell("Status", "txtPatBw").Value, s.Cell("History ", "rngHisWeight").Cells[1, 0].Value);
            s.Go("History ");
            s.Answer(DialogResult.OK);
            s.Click("butHisClear");
            Assert.Null(dates.Cells[0, 0].Value);
            Assert.Empty(s.Model.Objects["IV"].Events);
         }
      }

      public static void BayesianFitting() {
         using (var s = OpenCourse()) Fitting(s);
      }

      // The same in the program's own window, whose Load and Build (MainForm.HandlePlugLoad,
      // HandlePlugBuild) build the model anew for the fit, carrying the chosen algorithm.
      public static void FittingInTheProgram() {
         MainForm form = WindowJobs.Window();
         form.Invoke((Action)(() => { using (var s = OpenCourse(form)) Fitting(s); }));
      }

      static void Fitting(Session s) {
         s.Go("Fitting");
         s.Click("chxFitFilter");   // all parameters, not only the fitted ones
         IRange parms = s.Cell("Fitting", "tabFitParms");
         int Row(string name) => Enumerable.Range(0, 12).First(r => parms.Cells[r, 0].Text == name);
         s.Type(parms.Cells[Row("E.k"), 14].Address, "Non-Bayesian");
         s.Type(parms.Cells[Row("C01.V"), 14].Address, "Non-Bayesian");
         // weighted least squares needs the level's assay error first
         s.Click("butFit");
         Assert.Contains("WLS requires an assay error (polynomial or user) for variable C01.C.", s.Status);
         // the universal error model (30 % on the parameters, 10 % on the level) allows a
         // Bayesian fit of k and V
         s.Answer(DialogResult.OK);
         s.Click("butFitGenBayes");
         Assert.Equal(0.03, double.Parse(parms.Cells[Row("E.k"), 6].Text), 6);
         // and ticks the Bayes box, which switches the fit to Bayesian as a tick by hand does
         Assert.True(s.Model.Fitter.Settings.Bayes);
         s.Type(parms.Cells[Row("E.k"), 14].Address, "Non-Bayesian");
         s.Type(parms.Cells[Row("C01.V"), 14].Address, "Non-Bayesian");
         // the algorithm chosen fits: two levels, two parameters, k = ln(30/6)/11, 30 = 500/V·e^(−k)
         Choose(s, "txtFitAlgo", "Nelder-Mead");
         s.Click("butFit");
         Assert.Equal("Nelder", s.Model.Fitter.Algo.GetType().Name);
         Assert.Equal(Math.Log(5) / 11, Value(s, "E.k"), 3);
         Assert.Equal(500 * Math.Exp(-Math.Log(5) / 11) / 30, Value(s, "C01.V"), 1);
         s.Type(parms.Cells[Row("E.k"), 14].Address, "Bayesian");
         s.Type(parms.Cells[Row("C01.V"), 14].Address, "Bayesian");
         s.Click("butFit");
         Assert.True(Number(s.Cell("Fitting", "txtFitNitr")) > 0);
         Assert.InRange(Number(s.Cell("Fitting", "txtFitR2")), 0.9, 1);
         // the estimates move from the population values towards the levels' own (k = ln(30/6)/11)
         Assert.InRange(Value(s, "E.k"), 0.1, 0.2);
         Assert.Equal(Value(s, "E.k"), double.Parse(parms.Cells[Row("E.k"), 10].Text), 6);
         // the fitted model is the patient's own; the Status sheet resets it to the population's
         s.Go("Status");
         Assert.Equal("Individual", s.Cell("Status", "txtPatModel").Text);
         s.Answer(DialogResult.OK);
         s.Click("butStatusPop");
         Assert.Equal("Population", s.Cell("Status", "txtPatModel").Text);
         Assert.Equal((0.1, 20.0), (Value(s, "E.k"), Value(s, "C01.V")));
      }
   }
}
