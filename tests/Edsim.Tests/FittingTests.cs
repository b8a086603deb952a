using System;
using System.Linq;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.NumLib;
using Sysatro.Edsim.NumLib.Fitting;
using Xunit;

namespace Edsim.Tests {

   // Fits through the work model, as the program runs them: a bolus of 100 into C01 with elimination E,
   // observations of C made from k = 0.1, V = 10 (C = 10·e^(−0.1 t)) times the given factors.
   public class FittingTests {

      internal static TWorkModel Model(double[] t, double[] factor, EWeighting weighting = EWeighting.WLSS, bool log = true) {
         var m = new TWorkModel();
         var input = m.AddObject("I", new TInjection());
         var c = (TCompartment)m.AddObject("C01", new TCompartment());
         var e = (TElimination)m.AddObject("E", new TElimination());
         m.Link("I", "C01");
         m.Link("C01", "E");
         input.AddEvent(100, 0, 0, 24, 1);
         c.V.Value = 5; c.V.Fitted = true;
         e.k.Value = 0.2; e.k.Fitted = true;
         c.C.LogDist = log;
         c.C.Weighting = weighting;
         c.C.Sd1 = 0.1;
         for (int i = 0; i < t.Length; i++) c.C.AddObservation(t[i], 10 * Math.Exp(-0.1 * t[i]) * factor[i]);
         m.Build();
         m.Fitter.Settings.Stop = 1e-10;
         return m;
      }

      internal static readonly double[] T = { 1, 2, 4, 6, 8, 12 };
      internal static readonly double[] Noise = { 1.02, 0.97, 1.01, 1.03, 0.98, 1.0 };

      static double K(TWorkModel m) => m.FindObject<TElimination>("E").k.Value;
      static double V(TWorkModel m) => m.FindObject<TCompartment>("C01").V.Value;

      [Theory]
      [InlineData(FitMethod.Marquardt)]
      [InlineData(FitMethod.Simplex)]
      [InlineData(FitMethod.Nelder)]
      [InlineData(FitMethod.Rosenbrock)]
      public void EachAlgorithmRecoversTheParametersFromNoisyData(FitMethod method) {
         var m = Model(T, Noise);
         m.Fitter.Settings.Method = method;
         m.Fit();
         Assert.Equal(0.1, K(m), 2);
         Assert.Equal(10, V(m), 0);
         Assert.False(m.Fitter.Algo.Abort);
      }

      [Fact]
      public void WeightingAndPriorMoveTheEstimateAsTheirRulesSay() {
         // the last, lowest value is 20 % high: absolute weights see it less than relative ones (the
         // least-squares optima, worked out separately: k = 0.0915 and 0.0865)
         double[] outlier = { 1, 1, 1, 1, 1, 1.2 };
         var absolute = Model(T, outlier, EWeighting.OLSA, false);
         absolute.Fit();
         var relative = Model(T, outlier, EWeighting.OLSR, false);
         relative.Fit();
         Assert.Equal(0.0915, K(absolute), 3);
         Assert.Equal(0.0865, K(relative), 3);

         // a tight prior on k holds it there; V is still fitted to the data
         var bayes = Model(T, Noise);
         var k = bayes.FindObject<TElimination>("E").k;
         k.Bayes = true; k.UnitPopValue = 0.12; k.UnitPopSdev = 1e-5;
         bayes.Fitter.Settings.Bayes = true;
         bayes.Fit();
         Assert.Equal(0.12, K(bayes), 4);
      }

      [Fact]
      public void StatisticsCorrelationAndConfidenceBandAgreeWithTheHandWorkedCase() {
         // ln C = ln(100/V) − k·t is linear in k and ln V; log residuals d·(1, −2, 1) at t = 1, 2, 3 are
         // orthogonal to both, so k = 0.1, V = 10 is the fit with WSS = 6d²/0.1² (SD 10 %), Df = 1.
         // JᵀJ for (k, ln V) is [[14, 6], [6, 3]]/0.1²; its inverse [[3, −6], [−6, 14]]·0.1²/6.
         double d = 0.01;
         var m = Model(new double[] { 1, 2, 3 }, new[] { Math.Exp(d), Math.Exp(-2 * d), Math.Exp(d) });
         m.Fit();
         var fm = m.Fitter.Algo.Fmod;
         double s2 = 6 * d * d;
         Assert.Equal(0.1, K(m), 5);
         Assert.Equal(10, V(m), 3);
         Assert.Equal(s2 / 0.01, fm.WSS, 6);
         Assert.Equal(1, fm.Df);
         Assert.Equal(Math.Sqrt(s2 / 0.01), fm.RMS, 6);
         double sk = Math.Sqrt(s2 * 3 / 6), slnv = Math.Sqrt(s2 * 14 / 6), rho = -6 / Math.Sqrt(3 * 14);
         var k = m.FindObject<TElimination>("E").k;
         var v = m.FindObject<TCompartment>("C01").V;
         Assert.Equal(sk, k.UnitSdev, 5);
         Assert.Equal(10 * slnv, v.UnitSdev, 3);
         // correlations are kept under the parameters' names in sorted order
         Assert.Equal(rho, m.GetCorrelation(v.FullName, k.FullName), 4);

         // the band after the fit: ln(up/C) = t(0.975, Df)·sd(ln C), ∂ln C/∂k = −t, ∂ln C/∂ln V = −1
         var c = m.FindObject<TCompartment>("C01").C;
         double up = 0, mid = 0;
         m.Simulator.Settings.Xres = 24;
         m.Simulator.OutputEvent += (long i, OutType o, ref bool abort) => {
            if (Math.Abs(m.Sys.Tsim.Value - 2) < 1e-9) { mid = c.Value; up = c.AuxVars[1].Value; }
         };
         m.Run(SimMode.Confidence);
         double sdln = Math.Sqrt(4 * sk * sk + slnv * slnv + 2 * 2 * rho * sk * slnv);
         Assert.Equal(Distributions.TableT(1) * sdln, Math.Log(up / mid), 3);
      }

      [Fact]
      public void AnAbortFromTheFitOutputStopsTheFitWithItsResultsFilled() {
         var m = Model(T, Noise);
         m.Fitter.Settings.Method = FitMethod.Simplex;
         m.Fitter.OutputEvent += (FitAlgorithm algo, ref bool abort) => abort = algo.Iterations == 3;
         m.Fit();
         Assert.True(m.Fitter.Algo.Abort);
         Assert.Equal(3, m.Fitter.Algo.Iterations);
         Assert.True(m.FindObject<TElimination>("E").k.UnitSdev > 0);
         Assert.All(m.Observations, o => Assert.True(o.Weight > 0));
      }
   }
}
