using System;
using Sysatro.Edsim.PolExp;
using Xunit;

namespace Edsim.Tests {

   // Closed-form kinetics of one compartment (V = 10, k = 0.1/h) against values worked out by hand.
   public class PolyExpTests {

      static PolyExp OneCompartment(ERoa roa, double dose, double tint = 24, int ndos = 1, double tinf = 0) {
         var p = new PolyExp { Roa = roa, Dose = dose, Tint = tint, Ndos = ndos, Tinf = tinf, V1 = 10, k10 = 0.1 };
         p.UpdateModel();
         return p;
      }

      [Fact]
      public void BolusConcentrationAucHalfLifeAndTimeAboveLevel() {
         var p = OneCompartment(ERoa.IN, 100);
         Assert.Equal(10 * Math.Exp(-0.5), p.Conc(5), 6);
         Assert.Equal(Math.Log(2) / 0.1, p.Thalf(), 6);
         // AUC(0-24) = D/CL·(1 − e^(−k·24)); over a steady-state interval AUC = D/CL = 100
         Assert.Equal(100 * (1 - Math.Exp(-2.4)), p.Auc(24), 3);
         Assert.Equal(100, p.AucSS(), 3);
         // above 5 until C = 10·e^(−0.1 t) falls to 5: t = ln 2/0.1 h
         Assert.Equal(Math.Log(2) / 0.1, p.Tmic(5, 1, false, false), 4);
         // two doses 12 h apart: the second peak is 10·e^(−1.2) + 10
         var q = OneCompartment(ERoa.IN, 100, 12, 2);
         Assert.Equal(10 * Math.Exp(-1.2) + 10, q.Conc(12), 6);
      }

      [Fact]
      public void InfusionConcentrationAndPeakTime() {
         // 100 over 2 h: C(2) = R/CL·(1 − e^(−0.2)), then first-order decline
         var p = OneCompartment(ERoa.IF, 100, 24, 1, 2);
         double c2 = 50 / 1.0 * (1 - Math.Exp(-0.2));
         Assert.Equal(c2, p.Conc(2), 6);
         Assert.Equal(c2 * Math.Exp(-0.3), p.Conc(5), 6);
         Assert.Equal(2, p.Tmax(1), 2);
      }

      [Fact]
      public void OralPeakTimeFromGoldenSearch() {
         var p = new PolyExp { Roa = ERoa.EV, Dose = 100, Tint = 24, Ndos = 1, V1 = 10, k10 = 0.1, ka = 1 };
         p.UpdateModel();
         // tmax = ln(ka/k)/(ka − k)
         Assert.Equal(Math.Log(10) / 0.9, p.Tmax(1), 2);
      }

      [Fact]
      public void RegimenFromPeakAndTroughTargets() {
         var p = OneCompartment(ERoa.IN, 1);
         p.MTarget = EMTarget.MIN_MAX; p.CmaxT = 2; p.CminT = 1;
         Assert.True(p.CalcReg());
         // interval ln(Cmax/Cmin)/k, dose V·(Cmax − Cmin), loading dose V·Cmax
         Assert.Equal(Math.Log(2) / 0.1, p.Tint, 3);
         Assert.Equal(10, p.Dose, 3);
         Assert.Equal(20, p.LDose, 2);
         Assert.True(p.CalcProf(0, 0));
         Assert.Equal(2, p.ProfileS.Cmax, 3);
         Assert.Equal(1, p.ProfileS.Cmin, 3);
         Assert.Equal(10 / p.Tint, p.ProfileS.Cave, 3);
      }

      [Fact]
      public void ContinuousInfusionForAnAverageTarget() {
         var p = OneCompartment(ERoa.IFS, 1);
         p.MTarget = EMTarget.AVE; p.CaveT = 1.5; p.pSSdos = 99;
         Assert.True(p.CalcReg());
         // rate = Cave·CL = 1.5/h; duration until 99 % of the plateau: ln 100/k
         Assert.Equal(Math.Log(100) / 0.1, p.Tinf, 2);
         Assert.Equal(1.5 * p.Tinf, p.Dose, 3);
         // an infusion longer than 100/k h has no profile, and the lag time stays
         var q = OneCompartment(ERoa.IFS, 1, 24, 1, 2000);
         q.t0 = 2;
         Assert.False(q.CalcProf());
         Assert.Equal(2, q.t0);
      }

      [Fact]
      public void FourCompartmentMacroConstantsAreTheRootsOfItsPolynomial() {
         var p = new PolyExp { Nc = 4, Roa = ERoa.IN, Dose = 100, V1 = 10, k10 = 0.3,
            k12 = 0.2, k21 = 0.1, k13 = 0.05, k31 = 0.02, k14 = 0.4, k41 = 0.6 };
         p.UpdateModel();
         // C(0) = D/V1 and the decline after a bolus is a sum of four exponentials with Σ C = 1/V1
         Assert.Equal(10, p.Conc(0), 6);
         Assert.True(p.L[1] > p.L[2] && p.L[2] > p.L[3] && p.L[3] > p.L[4] && p.L[4] > 0);
         Assert.Equal(0.3 + 0.2 + 0.1 + 0.05 + 0.02 + 0.4 + 0.6, p.L[1] + p.L[2] + p.L[3] + p.L[4], 6);
         Assert.Equal(100 / (10 * 0.3), p.AucSS(), 2);
      }
   }
}
