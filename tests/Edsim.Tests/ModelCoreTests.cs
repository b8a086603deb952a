using System;
using System.Linq;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Xunit;

namespace Edsim.Tests {

   // The core's rules under a bolus into one compartment with first-order elimination.
   public class ModelCoreTests {

      // A dose into a compartment that eliminates with rate constant k (helper, not a library class).
      public class Bolus : BCompartment {
         public TDifVariable A = new TDifVariable(TQuantity.Amount.DefUnit, 0);
         public TParameter k = new TParameter(TQuantity.FRate.DefUnit, 0.1);
         public TEvtConstant Dose = new TEvtConstant(TQuantity.Amount.DefUnit, 100, EvtConstantType.Eval);
         public override void SetEvent(TEvent evt, bool stdUnit = true) { Dose.SetValue(evt.Eval, stdUnit); }
         public override void GetEvent(TEvent evt, bool stdUnit = true) { evt.Eval = Dose.GetValue(stdUnit); }
         /// <summary>
         /// The dose is added to A at once. EventOff does nothing, so the event's duration does not
         /// change the curve.
         /// </summary>
         public override void EventOn() { A.Value += Dose.Value; }
         public override void EventOff() { }
         /// <summary>
         /// dA/dt = -kA, so A(t) = A0·e^(-kt). With k = 0.1, A(10) = 100·e^(-1).
         /// </summary>
         public override void CalcDiff() { A.Delta = -k.Value * A.Value; }
      }

      static TModel Model(out Bolus b) {
         var m = new TModel();
         b = (Bolus)m.AddObject("B", new Bolus());
         // Dose 100 at 0 and 12 h, each lasting 1 h, so the expansion gives On/Off at 0, 1, 12 and
         // 13.
         b.AddEvent(100, 0, 1, 12, 2);
         m.Build();
         return m;
      }

      [Fact]
      public void UnitsConvertThroughTheQuantityFactors() {
         var p = new TParameter(TQuantity.Conc.Units["mg/dL"], 0);
         p.UnitValue = 1;
         // 1 mg/dL reads as 10 in the standard concentration unit.
         Assert.Equal(10, p.Value, 12);
         var t = new TParameter(TQuantity.Time.Units["day"], 0) { UnitValue = 2 };
         // 2 days = 48, so the standard time unit is the hour.
         Assert.Equal(48, t.Value, 12);
         Assert.Same(TQuantity.Conc, TQuantity.Quantities["Conc"]);
      }

      [Fact]
      public void EventsExpandIntoOnAndOffInTimeOrder() {
         var m = Model(out _);
         m.ExpandEvents();
         Assert.Equal(new[] { EventType.On, EventType.Off, EventType.On, EventType.Off }, m.Events.Select(e => e.Type).ToArray());
         Assert.Equal(new[] { 0.0, 1, 12, 13 }, m.Events.Select(e => e.Texe).ToArray());
      }

      [Fact]
      public void SimulatorStopsAtEachDoseAndFollowsTheAnalyticCurve() {
         var m = Model(out var b);
         var sim = new Simulator();
         sim.Build(m);
         sim.Settings.Xend = 24;
         double peak = 0, at10 = double.NaN;
         var doses = new System.Collections.Generic.List<double>();
         sim.OutputEvent += (long i, OutType t, ref bool abort) => {
            // Only On events raise PreOn, so the Off events at 1 and 13 h add nothing.
            if (t == OutType.PreOn) doses.Add(m.Sys.Tsim.Value);
            peak = Math.Max(peak, b.A.Value);
            if (Math.Abs(m.Sys.Tsim.Value - 10) < 1e-9) at10 = b.A.Value;
         };
         sim.Settings.Xres = 24;
         sim.Run(SimMode.Standard);
         Assert.Equal(new[] { 0.0, 12 }, doses.ToArray());
         // Just after the second dose: the rest of the first, 100·e^(-1.2) ≈ 30.1, plus 100.
         Assert.Equal(100 * Math.Exp(-1.2) + 100, peak, 3);
         Assert.Equal(100 * Math.Exp(-1.0), at10, 3);
         Assert.Equal(100 * Math.Exp(-2.4) + 100 * Math.Exp(-1.2), b.A.Value, 3);
      }
   }
}
