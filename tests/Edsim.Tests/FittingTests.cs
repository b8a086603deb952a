using System;
using System.Linq;
using Sysatro.Edsim.NumLib.Fitting;
using Xunit;

namespace Edsim.Tests {

   // The fit engine on C = D/V·e^(−kt), D = 100: parameter 0 is k, parameter 1 is V (searched on the log scale).
   public class FittingTests {

      // The closed-form bolus as a fit model (helper, not a library class); WLSS weights with a 10 % assay SD
      // on the linear scale, OLSA on the log scale.
      class Bolus : FitModel {
         public Bolus(double[] t, double[] y, bool log, double k = 0.2, double v = 5) {
            Npar = 2; Nobs = t.Length; Xobs = t; Yobs = y;
            Ylog = Enumerable.Repeat(log, Nobs).ToArray();
            Ywme = Enumerable.Repeat(log ? EWeighting.OLSA : EWeighting.WLSS, Nobs).ToArray();
            Plog = new[] { false, true }; Pwss = new bool[2]; Pbay = new bool[2];
            Pest = new[] { k, v }; Ppop = new double[2]; Spop = new double[2]; Porr = new double[2, 2];
            Initialize(false);
         }
         public override void Calc_Yest() {
            for (int i = 0; i < Nobs; i++) Yest[i] = 100 / Pest[1] * Math.Exp(-Pest[0] * Xobs[i]);
         }
         public override double Calc_SD(int i, double Y) { return 0.1 * Y; }
         public override double Get_FactorSD(int i) { return 1; }
      }

      static readonly double[] T = { 0.5, 1, 2, 4, 8, 12 };

      static double[] Data(double[] t) { return t.Select(x => 10 * Math.Exp(-0.1 * x)).ToArray(); }

      static bool Finite(double x) { return !double.IsNaN(x) && !double.IsInfinity(x); }

      [Theory]
      [InlineData(typeof(Marquardt), false)]
      [InlineData(typeof(Marquardt), true)]
      [InlineData(typeof(Simplex), false)]
      [InlineData(typeof(Simplex), true)]
      [InlineData(typeof(Nelder), false)]
      [InlineData(typeof(Nelder), true)]
      [InlineData(typeof(Rosenbrock), false)]
      [InlineData(typeof(Rosenbrock), true)]
      public void EachAlgorithmRecoversKAndVFromExactData(Type type, bool log) {
         var m = new Bolus(T, Data(T), log);
         var a = (FitAlgorithm)Activator.CreateInstance(type, m);
         a.Epsilon = 1e-12;
         a.Itmax = 5000;
         a.Run();
         Assert.False(a.Abort);
         Assert.InRange(a.Iterations, 1, a.Itmax - 1);
         Assert.True(a.Simulations > a.Iterations);
         Assert.Equal(0.1, m.Pest[0], 5);
         Assert.Equal(10, m.Pest[1], 4);
         Assert.True(m.OSS < 1e-10);
      }

      [Fact]
      public void ATightCorrelatedPriorReturnsThePrior() {
         var m = new Bolus(T, Data(T), true);
         m.Bayes = m.PorrBayes = true;
         m.Pbay = new[] { true, true };
         m.Ppop = new[] { 0.15, 12.0 };
         m.Spop = new[] { 1e-5, 1e-4 };
         m.Porr = new[,] { { 1, 0.5 }, { 0.5, 1 } };
         m.Initialize(false);
         new Marquardt(m) { Epsilon = 1e-12 }.Run();
         Assert.Equal(0.15, m.Pest[0], 6);
         Assert.Equal(12, m.Pest[1], 5);
         // every parameter Bayesian: no degrees of freedom, and the posterior is the prior
         Assert.Equal(0, m.Df);
         Assert.Equal(0, m.RMS);
         Assert.Equal(1e-5, m.Sest[0], 7);
         Assert.Equal(1e-4, m.Sest[1], 6);
         Assert.Equal(0.5, m.Corr[0, 1], 3);
      }

      [Fact]
      public void StatisticsAgreeWithTheRegressionOfLnCByHand() {
         // ln C = ln(D/V) − kt is linear in k and ln V. Residuals d·(1, −2, 1) are orthogonal to 1 and t = (0, 1, 2),
         // so k = 0.1, V = 10 is the fit, WSS = 6d², Df = 1, and with J = (t, 1):
         // (JᵀJ)⁻¹ = [[5, 3], [3, 3]]⁻¹ = [[3, −3], [−3, 5]]/6, so corr −3/√15, sd k = √(6d²·3/6), sd V = 10·√(6d²·5/6).
         // ln y − mean = (0.15, −0.1, −0.05): SYY − SY²/SW = 0.035, R² = 1 − 0.015/0.035 = 4/7.
         double d = 0.05;
         double[] t = { 0, 1, 2 }, dev = { d, -2 * d, d };
         double[] y = Data(t).Select((c, i) => c * Math.Exp(dev[i])).ToArray();
         var m = new Bolus(t, y, true, 0.1, 10);
         m.Initialize(true);
         Assert.Equal(0.015, m.WSS, 12);
         Assert.Equal(0.015, m.USS, 12);
         Assert.Equal(1, m.Df);
         Assert.Equal(Math.Sqrt(0.015), m.RMS, 12);
         Assert.Equal(4.0 / 7, m.RR, 10);
         Assert.Equal(3 * Math.Log(0.005) + 4, m.Akaike, 10);
         Assert.Equal(1, m.Corr[0, 0]);
         Assert.Equal(1, m.Corr[1, 1]);
         Assert.Equal(-3 / Math.Sqrt(15), m.Corr[0, 1], 6);
         Assert.Equal(Math.Sqrt(0.0075), m.Sest[0], 7);
         Assert.Equal(10 * Math.Sqrt(0.0125), m.Sest[1], 6);
         Assert.Equal(m.Sest[0] * m.Sest[1] * m.Corr[0, 1], m.Covr[0, 1], 9);

         // a fit from elsewhere lands on the same point and statistics
         var f = new Bolus(t, y, true);
         new Marquardt(f) { Epsilon = 1e-12 }.Run();
         Assert.Equal(0.1, f.Pest[0], 6);
         Assert.Equal(10, f.Pest[1], 5);
         Assert.Equal(m.WSS, f.WSS, 10);
         Assert.Equal(m.Corr[0, 1], f.Corr[0, 1], 5);
      }

      [Fact]
      public void AnAbortFromTheHandlerStopsTheRunWithTheOutputsFilled() {
         var m = new Bolus(T, Data(T), false);
         var a = new Simplex(m);
         a.OutputEvent += (FitAlgorithm algo, ref bool abort) => abort = algo.Iterations == 3;
         a.Run();
         Assert.True(a.Abort);
         Assert.Equal(3, a.Iterations);
         Assert.NotEqual(0.1, m.Pest[0], 3);
         // the outputs belong to the best point reached
         Assert.Equal(100 / m.Pest[1] * Math.Exp(-m.Pest[0] * T[2]), m.Yest[2], 12);
         Assert.Equal(0.1 * m.Yest[2], m.Ystd[2], 12);
         Assert.All(m.Sest, s => Assert.True(Finite(s) && s > 0));
         Assert.Equal(1, m.Corr[1, 1]);
         Assert.True(Finite(m.Corr[0, 1]) && Finite(m.RMS));
      }
   }
}
