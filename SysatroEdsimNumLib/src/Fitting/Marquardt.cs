using System;
using Sysatro.Edsim.NumLib.Matrix;

namespace Sysatro.Edsim.NumLib.Fitting {

   /// <summary>
   /// Levenberg–Marquardt on the weighted residuals and prior rows, with a forward-difference Jacobian
   /// </summary>
   public class Marquardt : FitAlgorithm {
      /// <summary>Factor by which the damping grows after a rejected step and shrinks after an accepted one</summary>
      public double PFactor = 10;
      double lambda;

      public Marquardt(FitModel m) : base(m) { }

      protected override void Start() { lambda = 1e-3; }

      /// <summary>Steps by (H + λ·diag H)δ = −g, raising λ until OSS falls; converged when no λ below 1e10 lowers it.</summary>
      protected override bool Iterate() {
         int n = Q.Length;
         double[,] H = Fmod.Hessian(Q, false, out double[] g);
         for (; lambda < 1e10; lambda *= PFactor) {
            double[,] A = (double[,])H.Clone();
            for (int j = 0; j < n; j++) A[j, j] *= 1 + lambda;
            double[,] inv = LinAlg.Inverse(A);
            if (inv == null) continue;
            double[] q = (double[])Q.Clone();
            for (int j = 0; j < n; j++)
               for (int k = 0; k < n; k++) q[j] -= inv[j, k] * g[k];
            double f = Fmod.Evaluate(q);
            if (f < F) {
               bool done = Converged(F, f);
               lambda = Math.Max(lambda / PFactor, 1e-10);
               Q = q; F = f;
               return done;
            }
         }
         return true;
      }
   }
}
