/*
 * Small models are built from the object library, run through a Simulator and compared with
 * closed-form one-compartment kinetics: bolus and oral curves, bands, profiling, sample tools,
 * covariates, patient tables and closed-form tools. OneCompartment builds the shared model, and
 * Run makes a fresh Simulator over 24 h, lets a setup callback change its settings or add
 * handlers, and records (time, value, output type) rows. At reads those rows back by time.
 * Objects, links and events are added before Build, and simulator settings are set after sim.Build
 * and before Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModSim;
using Xunit;

namespace Edsim.Tests {

   // Models made of the object library's classes, as the program joins them.
   public class ModObjTests {

      /// <summary>
      /// The expected class names for each Inventory group, in the order the property lists them;
      /// Assert.Equal compares whole arrays, so both membership and order must match.
      /// </summary>
      static readonly Dictionary<string, string[]> Groups = new Dictionary<string, string[]> {
         { "Inputs", new[] { "QAbsDT", "TAbsorption", "TAbsorption0", "TAbsorptionN", "TAbsorptionXP", "TCarrier", "TGamma", "TGaussian", "TInfusion", "TInjection", "TLogDose", "TWeibull", "XAbsorption", "ZGrowth" } },
         { "Compartments", new[] { "QResponse", "TBody", "TCompartment", "TLiver", "TPeripheral", "TPortal", "TSink", "TTissue", "TVirtual", "TVirtualLinked", "XGlucose", "XInsulin", "XInsulinEx", "XSink", "ZTumor" } },
         { "Effects", new[] { "TAntagonism", "TKillAdaptive", "TKillMic", "TKillStatic", "TLinear", "TResponse", "TSigmoid", "TSigmoidN", "TSynergism", "XTestosterone", "ZCytostatic", "ZCytostaticD", "ZFeedback" } },
         { "Patients", new[] { "TPatient", "TPatientEx", "TSpecies" } },
      };

      [Fact]
      public void EveryOfferedClassConstructsAndInventoryListsItsGroup() {
         // Activator.CreateInstance needs a public parameterless constructor on every type
         // Inventory.Objects offers, and each instance must map to a non-null type list.
         foreach (Type t in Inventory.Objects) {
            var obj = (TObject)Activator.CreateInstance(t);
            Assert.NotNull(Inventory.TypeList(obj));
         }
         foreach (var g in Groups) {
            // The group is read by reflection, so each key must be the name of a static Inventory
            // property returning List<Type>; any other key makes GetProperty return null and the
            // test throws.
            var listed = ((List<Type>)typeof(Inventory).GetProperty(g.Key).GetValue(null)).Select(t => t.Name).ToArray();
            Assert.Equal(g.Value, listed);
         }
         Assert.Contains(typeof(TPolyExp), Inventory.Tools);
         Assert.Contains(typeof(TEliminationXP), Inventory.Outputs);
         Assert.DoesNotContain(typeof(TInput), Inventory.Inputs);
      }

      // Dose 100 at 0 and 12 h into V = 1 with k = 0.1
      internal static TModel OneCompartment(TObject input, out TCompartment c) {
         var m = new TModel();
         m.AddObject("I", input);
         c = (TCompartment)m.AddObject("C01", new TCompartment());
         m.AddObject("E", new TElimination());
         m.Link("I", "C01");
         m.Link("C01", "E");
         // Two doses of 100, at 0 and 12 h, as the expected values at 10 and 24 h confirm; Build
         // comes after all links and events.
         input.AddEvent(100, 0, 0, 12, 2);
         m.Build();
         return m;
      }

      /// <summary>
      /// A new Simulator per call, so settings and handlers from one run never carry into the next;
      /// setup runs after the defaults, so it can override them.
      /// </summary>
      static List<double[]> Run(TModel m, TVariable v, SimMode mode = SimMode.Standard, Action<Simulator> setup = null) {
         var sim = new Simulator();
         sim.Build(m);
         sim.Settings.Xend = 24;
         sim.Settings.Xres = 24;
         setup?.Invoke(sim);
         var rows = new List<double[]>();
         sim.OutputEvent += (long i, OutType t, ref bool abort) => rows.Add(new[] { m.Sys.Tsim.Value, v.Value, (double)t });
         sim.Run(mode);
         return rows;
      }

      /// <summary>
      /// Last is used because one time can be output more than once, for example at a dose time; a
      /// time with no row within 1e-6 makes Last throw.
      /// </summary>
      static double At(List<double[]> rows, double t) => rows.Last(r => Math.Abs(r[0] - t) < 1e-6)[1];

      [Fact]
      public void InjectionIntoACompartmentFollowsTheAnalyticCurve() {
         var m = OneCompartment(new TInjection(), out var c);
         var rows = Run(m, c.C);
         Assert.Equal(100 * Math.Exp(-1.0), At(rows, 10), 3);
         // The peak is just after the second dose at 12 h: 100·e^(−1.2) + 100 ≈ 130.1.
         Assert.Equal(100 * Math.Exp(-1.2) + 100, rows.Max(r => r[1]), 3);
         Assert.Equal(100 * Math.Exp(-2.4) + 100 * Math.Exp(-1.2), At(rows, 24), 3);
      }

      [Fact]
      public void OralDoseWithFirstOrderAbsorptionFollowsTheBatemanCurve() {
         var abs = new TAbsorption();
         var m = OneCompartment(abs, out var c);
         abs.k.Value = 1;
         var rows = Run(m, c.C);
         double ka = 1, k = 0.1;
         Func<double, double> bateman = t => 100 * ka / (ka - k) * (Math.Exp(-k * t) - Math.Exp(-ka * t));
         Assert.Equal(bateman(5), At(rows, 5), 3);
         // By superposition, at 20 h the first dose has run 20 h and the second 8 h.
         Assert.Equal(bateman(20) + bateman(8), At(rows, 20), 3);
      }

      [Fact]
      public void DeviationSensitivityAndConfidenceModesGiveTheirBands() {
         var m = OneCompartment(new TInjection(), out var c);
         var k = m.FindObject<TElimination>("E").k;
         // Sd0 is an absolute part and Sd1 a relative part: at 10 h C ≈ 36.79, so the expected SD
         // is 0.5 + 3.68 ≈ 4.18.
         c.C.Sd0 = 0.5; c.C.Sd1 = 0.1;
         k.Fitted = true;
         k.UnitSdev = 0.01;
         double sd = 0, dCdk = 0, lo = 0, up = 0;
         // One model is run in three modes; the handler captures mode and stores that mode's
         // auxiliary values at 10 h only.
         foreach (SimMode mode in new[] { SimMode.Deviation, SimMode.Derivative, SimMode.Confidence }) {
            Run(m, c.C, mode, sim => sim.OutputEvent += (long i, OutType t, ref bool abort) => {
               if (Math.Abs(m.Sys.Tsim.Value - 10) > 1e-6) return;
               if (mode == SimMode.Deviation) sd = c.C.AuxVars[0].Value;
               if (mode == SimMode.Derivative) dCdk = c.C.AuxVars[0].Value;
               if (mode == SimMode.Confidence) { lo = c.C.AuxVars[0].Value; up = c.C.AuxVars[1].Value; }
            });
         }
         double c10 = 100 * Math.Exp(-1.0);
         Assert.Equal(0.5 + 0.1 * c10, sd, 3);
         // dC/dk = −t·C
         Assert.Equal(-10 * c10, dCdk, 1);
         // no observations: one degree of freedom, t(0.975, 1) = 12.706; C is log-distributed
         double dy = 12.706 * 10 * c10 * 0.01;
         Assert.Equal(c10 * Math.Exp(-dy / c10), lo, 2);
         Assert.Equal(c10 * Math.Exp(dy / c10), up, 1);
      }

      [Fact]
      public void ProfilingSamplesPeakAndTroughOfEachDose() {
         var input = new TInjection();
         var m = OneCompartment(input, out var c);
         var rows = Run(m, c.C, SimMode.Standard, sim => {
            // The profile names the dosing input and the profiled variable; the sample times
            // expected below are half an hour after each dose and half an hour before the next.
            sim.Settings.Preset = Preset.Profiling;
            sim.Settings.Profile = new Profile { EventObject = input, ProfileVar = c.C };
         });
         // The output type was stored as a double in the row, so it goes back through int to the
         // enum.
         var obs = rows.Where(r => (OutType)(int)r[2] == OutType.Obs).ToList();
         Assert.Equal(new[] { 0.5, 11.5, 12.5, 23.5 }, obs.Select(r => Math.Round(r[0], 6)).ToArray());
         Assert.Equal(100 * Math.Exp(-0.05), obs[0][1], 3);
         Assert.Equal(100 * Math.Exp(-1.15), obs[1][1], 3);
         Assert.Equal((100 * Math.Exp(-1.2) + 100) * Math.Exp(-0.05), obs[2][1], 2);
      }

      [Fact]
      public void SampleToolFiresOnTheSimulatorsOutput() {
         var m = new TModel();
         var input = (TInjection)m.AddObject("I", new TInjection());
         var c = (TCompartment)m.AddObject("C01", new TCompartment());
         m.AddObject("E", new TElimination());
         var s = (TSample)m.AddObject("S", new TSample());
         m.Link("I", "C01");
         m.Link("C01", "E");
         // S is linked to C01 so that the concentration is what it samples.
         m.Link("C01", "S");
         input.AddEvent(100, 0, 0, 12, 2);
         s.Tobs.Value = 2;
         m.Build();
         Run(m, c.C);
         // sampled 2 h after the second dose; the highest value is the second peak
         Assert.Equal((100 * Math.Exp(-1.2) + 100) * Math.Exp(-0.2), s.Vobs.Value, 3);
         Assert.Equal(100 * Math.Exp(-1.2) + 100, s.Max.Value, 3);
      }

      [Fact]
      public void FastSampleToolSamplesAfterItsOwnEvents() {
         var m = OneCompartment(new TInjection(), out var c);
         var s = (TSampleFast)m.AddObject("S", new TSampleFast());
         m.Link("C01", "S");
         s.AddEvent(0, 1, 0, 0, 1);
         s.Tobs.Value = 1;
         // The model is built again after S is added and linked, so the rebuilt model includes it.
         m.Build();
         Run(m, c.C);
         // sampled at the first step 1 h after its own event at 1 h, not after the dose
         Assert.InRange(s.Vobs.Value, 100 * Math.Exp(-0.22), 100 * Math.Exp(-0.2));
      }

      [Fact]
      public void TrendCovariateRisesFromItsEventTime() {
         var m = new TModel();
         var ev = (XEvent)m.AddObject("EV", new XEvent());
         var trend = (XTrend)m.AddObject("T", new XTrend());
         m.Link("EV", "T");
         ev.Factor.Value = 5;   // the event time the trend reads
         trend.Mode.Value = 1;
         m.Build();
         // The factor is 1 at 4 h, before the event time 5 read from EV, and 1.5 one hour after
         // it.
         var rows = Run(m, trend.Factor);
         Assert.Equal(1, At(rows, 4), 6);
         // T50 = 1 h after the event, half of Fmax
         Assert.Equal(1.5, At(rows, 6), 6);
      }

      [Fact]
      public void PatientMeasuresFollowTheirTableOverTheRun() {
         var m = new TModel();
         var p = (TPatient)m.AddObject("P", new TPatient());
         p.HistSize.Value = 4;   // five entries at 0, 6, 12, 18 and 24 h
         m.Build();
         double age0 = p.Age.Value;
         var rows = Run(m, p.Age);
         // Over 12 h the age grows by 12/8760 years, 8760 being the hours of a 365-day year.
         Assert.Equal(age0 + 12 / 8760.0, At(rows, 12), 9);
      }

      [Fact]
      public void ClosedFormToolsMatchTheCompartmentModel() {
         var m = new TModel();
         var input = (TInjection)m.AddObject("I", new TInjection());
         var c = (TCompartment)m.AddObject("C01", new TCompartment());
         m.AddObject("E", new TElimination());
         var pk = (TPolyMon)m.AddObject("PK", new TPolyMon());
         m.Link("I", "C01");
         m.Link("C01", "E");
         input.AddEvent(100, 0, 0, 12, 2);
         m.Build();
         Assert.Equal(1, pk.Status.Value);
         // With V = 1 and k = 0.1, CL = k·V = 0.1 and the half-life ln 2/0.1 ≈ 6.93 h.
         Assert.Equal(0.1, pk.CL.Value, 9);
         Assert.Equal(Math.Log(2) / 0.1, pk.Thalf[0].Value, 6);

         // A second model holds only the closed-form tool, which carries its own dose events and
         // needs no compartment or elimination object.
         var p = new TModel();
         var poly = (TPolyAuc)p.AddObject("Default", new TPolyAuc());
         poly.AddEvent(100, 0, 0, 12, 2);
         p.Build();
         poly.AVEC.Observed = true;
         var rows = Run(p, poly.C);
         // The same two-dose curve as the compartment model, now matched to six places rather than
         // three.
         Assert.Equal(100 * Math.Exp(-1.0), At(rows, 10), 6);
         Assert.Equal(100 * Math.Exp(-2.4) + 100 * Math.Exp(-1.2), At(rows, 24), 6);
         // the cumulative average over 24 h: the area of both doses, 1000·(1 − e^−2.4) + 1000·(1 − e^−1.2), over 24
         Assert.Equal(1000 * (2 - Math.Exp(-2.4) - Math.Exp(-1.2)) / 24, poly.AVEC.Value, 2);
      }
   }
}
