using System;

namespace Sysatro.Edsim.NumLib.Fitting {

   /// <summary>
   /// Nelder–Mead downhill simplex; once the simplex has contracted it is rebuilt around the best point, until a
   /// rebuild no longer lowers OSS. Needs no derivatives, so it also minimizes the extended term ESS.
   /// </summary>
   public class Simplex : FitAlgorithm {
      readonly bool restart;
      double[][] X;   // vertices
      double[] Fv;    // their OSS
      double last;    // OSS at the previous contraction

      public Simplex(FitModel m) : this(m, true) { }

      protected Simplex(FitModel m, bool restart) : base(m) { this.restart = restart; }

      protected override void Start() {
         last = double.PositiveInfinity;
         Build();
      }

      /// <summary>One reflection, expansion, contraction or shrink; converged when the vertices' OSS agree.</summary>
      protected override bool Iterate() {
         Move();
         int lo = 0, hi = 0;
         for (int i = 1; i < X.Length; i++) {
            if (Fv[i] < Fv[lo]) lo = i;
            if (Fv[i] > Fv[hi]) hi = i;
         }
         Q = (double[])X[lo].Clone(); F = Fv[lo];
         if (!Converged(Fv[hi], F)) return false;
         if (!restart || Converged(last, F)) return true;
         last = F;
         Build();
         return false;
      }

      void Build() {
         int n = Q.Length;
         X = new double[n + 1][]; Fv = new double[n + 1];
         X[0] = (double[])Q.Clone(); Fv[0] = F;
         for (int i = 1; i <= n; i++) {
            X[i] = (double[])Q.Clone();
            X[i][i - 1] += Step(i - 1);
            Fv[i] = Fmod.Evaluate(X[i]);
         }
      }

      void Move() {
         int n = Q.Length, lo = 0, hi = 0;
         for (int i = 1; i <= n; i++) {
            if (Fv[i] < Fv[lo]) lo = i;
            if (Fv[i] > Fv[hi]) hi = i;
         }
         int nh = hi == 0 ? 1 : 0;
         for (int i = 0; i <= n; i++) if (i != hi && Fv[i] > Fv[nh]) nh = i;
         double[] c = new double[n];
         for (int i = 0; i <= n; i++)
            if (i != hi) for (int k = 0; k < n; k++) c[k] += X[i][k] / n;
         // the point c + a(c - worst): a = 1 reflects, 2 expands, ±0.5 contracts outside/inside
         Func<double, double[]> at = a => {
            double[] x = new double[n];
            for (int k = 0; k < n; k++) x[k] = c[k] + a * (c[k] - X[hi][k]);
            return x;
         };
         double[] xr = at(1);
         double fr = Fmod.Evaluate(xr);
         if (fr < Fv[lo]) {
            double[] xe = at(2);
            double fe = Fmod.Evaluate(xe);
            if (fe < fr) { X[hi] = xe; Fv[hi] = fe; }
            else { X[hi] = xr; Fv[hi] = fr; }
         }
         else if (fr < Fv[nh]) { X[hi] = xr; Fv[hi] = fr; }
         else {
            double[] xc = at(fr < Fv[hi] ? 0.5 : -0.5);
            double fc = Fmod.Evaluate(xc);
            if (fc < Math.Min(fr, Fv[hi])) { X[hi] = xc; Fv[hi] = fc; }
            else {
               for (int i = 0; i <= n; i++) {
                  if (i == lo) continue;
                  for (int k = 0; k < n; k++) X[i][k] = X[lo][k] + 0.5 * (X[i][k] - X[lo][k]);
                  Fv[i] = Fmod.Evaluate(X[i]);
               }
            }
         }
      }
   }

   /// <summary>
   /// Nelder–Mead downhill simplex in a single pass: stops at the first contraction, without rebuilding
   /// </summary>
   public class Nelder : Simplex {
      public Nelder(FitModel m) : base(m, false) { }
   }
}
