using System;
using System.Linq;
using Sysatro.Edsim.DosLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.PolExp;
using Xunit;

namespace Edsim.Tests {

   // Dosing regimens as the dose plug-ins ask for them: a dose input I into C01 (V = 10) with elimination E
   // (k = 0.1, so CL = 1), targets Cmin 2, Cmax 8, Cave 4. Each regimen is worked out by the closed form
   // (PolyExp) and by simulation (ForceDifferential), and checked against the regimen worked out by hand.
   public class DosLibTests {

      const double V = 10, K = 0.1, CL = V * K, Cmin = 2, Cmax = 8;

      static TWorkModel Model(TInput input, out TCompartment c) {
         var m = new TWorkModel();
         m.AddObject("I", input);
         c = (TCompartment)m.AddObject("C01", new TCompartment());
         var e = (TElimination)m.AddObject("E", new TElimination());
         m.Link("I", "C01");
         m.Link("C01", "E");
         c.V.Value = V;
         e.k.Value = K;
         if (input is TAbsorption abs) abs.k.Value = 1;
         return m;
      }

      static Regimen Calc(TInput input, EMTarget target, bool simulate, double cave = 4, double tdur = 0, ELTarget load = ELTarget.AUTO) {
         var m = Model(input, out var c);
         m.Build();
         var reg = new Regimen(m, input, c.C) {
            VTmin = Cmin, VTmax = Cmax, VTave = cave, FTint = 12,
            MTarget = target, LTarget = load, Tdur = tdur, ForceDifferential = simulate,
         };
         Assert.True(reg.CalcReg(), reg.Status);
         Assert.True(reg.CalcProf(), reg.Status);
         Assert.Equal(simulate || target == EMTarget.AVE ? "DIF" : "EXP", reg.Algo);
         return reg;
      }

      static void Near(double expected, double actual, double rel = 1e-3) =>
         Assert.InRange(actual, expected - rel * Math.Abs(expected), expected + rel * Math.Abs(expected));

      // one hour infusion of one unit: share of its AUC (1/CL) within the first interval T
      static double InfusionShare(double T) => 1 - (1 - Math.Exp(-K)) * Math.Exp(-K * (T - 1)) / K;

      [Theory]
      [InlineData(false)]
      [InlineData(true)]
      public void MinMaxDoseLiftsTheTroughToCmaxAndTheIntervalLetsItFallBackToCmin(bool simulate) {
         // bolus: Tint = ln(Cmax/Cmin)/k, Dose = V·(Cmax − Cmin); the load V·Cmax starts at steady state
         var r = Calc(new TInjection(), EMTarget.MIN_MAX, simulate);
         double T = Math.Log(Cmax / Cmin) / K;
         Near(T, r.Tint);
         Near(V * (Cmax - Cmin), r.Dose);
         Near(V * Cmax, r.Load);
         Near(Cmax, r.ProfileS.Vmax);
         Near(Cmin, r.ProfileS.Vmin);
         Near(r.Dose / (CL * T), r.ProfileS.Vave);
         Near(Cmax * Math.Exp(-0.5 * K), r.ProfileS.Vtop);

         // 1 h infusion: the peak is at its end, so Tint = ln(Cmax/Cmin)/k + 1; the steady-state peak
         // Rate/CL·(1 − e^(−k))/(1 − e^(−k·Tint)) = Cmax gives the dose, the first peak alone the load
         r = Calc(new TInfusion(), EMTarget.MIN_MAX, simulate, tdur: 1);
         T = Math.Log(Cmax / Cmin) / K + 1;
         Near(T, r.Tint);
         Near(Cmax * CL * (1 - Math.Exp(-K * T)) / (1 - Math.Exp(-K)), r.Dose);
         Near(Cmax * CL / (1 - Math.Exp(-K)), r.Load);
         Near(Cmax, r.ProfileS.Vmax);
         Near(Cmin, r.ProfileS.Vmin);
         Near(Cmax * Math.Exp(-0.5 * K), r.ProfileS.Vtop);
      }

      [Theory]
      [InlineData(false)]
      [InlineData(true)]
      public void AverageTargetsKeepTheDoseRateAndTakeTheIntervalFromTheTroughOrThePeak(bool simulate) {
         // Dose = Cave·CL·Tint; with x = k·Tint the steady-state bolus profile has
         // Cmax = Cave·x/(1 − e^(−x)) and Cmin = Cmax·e^(−x), and the load V·Cmax starts there.
         // Cave 4, Cmin 2: x·e^(−x)/(1 − e^(−x)) = 1/2 gives Tint 12.5643 (peak 7.026 stays below 8)
         var r = Calc(new TInjection(), EMTarget.AVE_MIN, simulate);
         Near(12.5643, r.Tint);
         Near(4 * CL * 12.5643, r.Dose);
         Near(V * 7.0257, r.Load);
         // Cave 5, Cmax 8: x/(1 − e^(−x)) = 8/5 gives Tint 10.2717 (trough 2.864 stays above 2)
         r = Calc(new TInjection(), EMTarget.AVE_MAX, simulate, cave: 5);
         Near(10.2717, r.Tint);
         Near(5 * CL * 10.2717, r.Dose);
         Near(V * Cmax, r.Load);
         // automatic: the trough target when its peak stays below Cmax, else the peak target
         // (Cave 5, Cmin 2 would peak at 10.09)
         r = Calc(new TInjection(), EMTarget.AVE_AUTO, simulate);
         Assert.Equal(EMTarget.AVE_MIN, r.STarget);
         Near(12.5643, r.Tint);
         r = Calc(new TInjection(), EMTarget.AVE_AUTO, simulate, cave: 5);
         Assert.Equal(EMTarget.AVE_MAX, r.STarget);
         Near(10.2717, r.Tint);
         Near(5 * CL * 10.2717, r.Dose);

         // oral dose (ka = 1), peak target: the steady-state peak of the regimen is Cmax; the MAX load
         // lifts the first peak to Cmax, the MIN load the first interval's average to Cave
         double ka = 1;
         Func<double, double> first = t => ka / (V * (ka - K)) * (Math.Exp(-K * t) - Math.Exp(-ka * t));
         var max = Calc(new TAbsorption(), EMTarget.AVE_MAX, simulate, cave: 5, load: ELTarget.MAX);
         var min = Calc(new TAbsorption(), EMTarget.AVE_MAX, simulate, cave: 5, load: ELTarget.MIN);
         double T = max.Tint, eK = Math.Exp(-K * T), eA = Math.Exp(-ka * T);
         double tss = Math.Log(ka * (1 - eK) / (K * (1 - eA))) / (ka - K);
         double peak = max.Dose * ka / (V * (ka - K)) * (Math.Exp(-K * tss) / (1 - eK) - Math.Exp(-ka * tss) / (1 - eA));
         Near(Cmax, peak);
         Near(5 * CL * T, max.Dose);
         double tm = Math.Log(ka / K) / (ka - K);
         Near(Cmax / first(tm), max.Load);
         Near(5 * CL * T / (1 - (ka * eK - K * eA) / (ka - K)), min.Load);
      }

      [Theory]
      [InlineData(false)]
      [InlineData(true)]
      public void IntervalTargetGivesTheAverageAtTheChosenInterval(bool simulate) {
         // Tint = 12, Dose = Cave·CL·12 = 48; the bolus load D/(1 − e^(−k·12)) starts at steady state
         double D = 4 * CL * 12, acc = D / (1 - Math.Exp(-K * 12));
         var r = Calc(new TInjection(), EMTarget.AVE_INT, simulate);
         Assert.Equal(12, r.Tint, 6);
         Near(D, r.Dose);
         Near(acc, r.Load);
         Near(4, r.ProfileS.Vave);

         // 1 h infusion: the automatic load brings the first interval's average to Cave, the optimal
         // one trims it so that no later interval averages above Cave, which is the steady-state load
         r = Calc(new TInfusion(), EMTarget.AVE_INT, simulate, tdur: 1);
         Near(D, r.Dose);
         Near(4 * CL * 12 / InfusionShare(12), r.Load);
         r = Calc(new TInfusion(), EMTarget.AVE_INT, simulate, tdur: 1, load: ELTarget.OPTIMAL);
         Near(acc, r.Load);

         // a baseline Cb = 1 is part of the average: the doses only add Cave − Cb
         var input = new TInjection();
         var m = Model(input, out var c);
         c.Cb.Value = 1;
         m.Build();
         r = new Regimen(m, input, c.C) { VTmin = Cmin, VTmax = Cmax, VTave = 4, FTint = 12, MTarget = EMTarget.AVE_INT, ForceDifferential = simulate };
         Assert.True(r.CalcReg() && r.CalcProf(), r.Status);
         Near(3 * CL * 12, r.Dose);
         Near(4, r.ProfileS.Vave);
      }

      [Fact]
      public void ContinuousInfusionRunsAtCaveTimesClearanceUntilNinetyNinePercentOfIt() {
         // Rate = Cave·CL; 99 % of Cave after −ln(0.01)/k = 46.05 h (found to within one of the 200
         // pieces the search infuses in); the load V·Cave starts at Cave
         var r = Calc(new TInfusion(), EMTarget.AVE, false, tdur: 1);
         Near(4 * CL, r.Rate);
         Assert.InRange(r.Tdur, 46.05, 46.6);
         Near(r.Rate * r.Tdur, r.Dose);
         Near(V * 4, r.Load);
      }

      [Fact]
      public void OptimizerDelaysTheUserRegimenUntilAnEarlierDoseHasFallenToTheTarget() {
         // 1 h infusion of 100 at 0 (C(1) = 100·(1 − e^(−k))) then the min-max regimen: the next dose is
         // due one regimen interval after the last start, the level is still above Cmin then, so the load
         // waits until C = Cmin at 1 + ln(C(1)/Cmin)/k and is the maintenance dose (trough to peak)
         var input = new TInfusion();
         var m = Model(input, out var c);
         input.AddEvent(100, 0, 1, 24, 1);
         m.Build();
         var reg = new Regimen(m, input, c.C) { VTmin = Cmin, VTmax = Cmax, VTave = 4, MTarget = EMTarget.MIN_MAX, LTarget = ELTarget.AUTO, Tdur = 1 };
         Assert.True(reg.CalcReg() && reg.CalcProf(), reg.Status);
         reg.User = new Regimen(reg);
         double tins = -1;
         Assert.False(reg.CalcTins(ref tins));
         Near(reg.Tint, tins);
         reg.User.UpdateModel(true, false, tins);
         new Analyzer(reg).Optimize();
         double due = 1 + Math.Log(100 * (1 - Math.Exp(-K)) / Cmin) / K;
         var evts = input.Events.Skip(1).ToArray();
         Near(due, evts[0].Tnul);
         Near(reg.Dose, evts[0].Eval, 2e-3);
         Near(due + reg.Tint, evts[1].Tnul);

         // continuous infusion after a bolus of 100 (C = 10·e^(−kt)): it starts when C has fallen to
         // Cave, at ln(10/4)/k, and needs no load
         var inf = new TInfusion();
         m = Model(inf, out c);
         inf.AddEvent(100, 0, 0, 24, 1);
         m.Build();
         reg = new Regimen(m, inf, c.C) { VTmin = Cmin, VTmax = Cmax, VTave = 4, MTarget = EMTarget.AVE, Tdur = 1 };
         Assert.True(reg.CalcReg() && reg.CalcProf(), reg.Status);
         reg.User = new Regimen(reg);
         reg.User.UpdateModel(true, false, 4);
         new Analyzer(reg).Optimize();
         var infusion = inf.Events.Single(e => e.Tdur > 0);
         Assert.Equal(2, inf.Events.Count);
         Near(Math.Log(10 / 4.0) / K, infusion.Tnul);
         Near(reg.Dose, infusion.Eval);
      }
   }
}
