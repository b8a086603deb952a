using System;

namespace Sysatro.Edsim.NumLib.Fitting {

   /// <summary>
   /// Rosenbrock's rotating-coordinate search: steps along orthonormal directions, expanding after a success and
   /// reversing and shrinking after a failure, and turns the directions towards the progress made
   /// </summary>
   public class Rosenbrock : FitAlgorithm {
      double[,] D;    // search directions, one per row
      double[] step;  // current step along each

      public Rosenbrock(FitModel m) : base(m) { }

      protected override void Start() {
         int n = Q.Length;
         D = new double[n, n]; step = new double[n];
         for (int i = 0; i < n; i++) { D[i, i] = 1; step[i] = Step(i); }
      }

      /// <summary>One stage: sweeps until every direction had a success and a failure, then rotates.</summary>
      protected override bool Iterate() {
         int n = Q.Length;
         double f0 = F;
         double[] moved = new double[n];
         bool[] won = new bool[n], lost = new bool[n];
         while (Array.IndexOf(won, false) >= 0 || Array.IndexOf(lost, false) >= 0) {
            for (int i = 0; i < n; i++) {
               double[] q = new double[n];
               for (int k = 0; k < n; k++) q[k] = Q[k] + step[i] * D[i, k];
               double f = Fmod.Evaluate(q);
               if (f <= F) { Q = q; F = f; moved[i] += step[i]; step[i] *= 3; won[i] = true; }
               else { step[i] *= -0.5; lost[i] = true; }
            }
         }
         Rotate(moved);
         return Converged(f0, F);
      }

      /// <summary>Gram–Schmidt on A_i = Σ_{j≥i} moved_j·D_j, so the first direction points along the whole move.</summary>
      void Rotate(double[] moved) {
         int n = moved.Length;
         double[,] A = new double[n, n];
         for (int i = 0; i < n; i++)
            for (int j = i; j < n; j++)
               for (int k = 0; k < n; k++) A[i, k] += moved[j] * D[j, k];
         for (int i = 0; i < n; i++) {
            for (int p = 0; p < i; p++) {
               double dot = 0;
               for (int k = 0; k < n; k++) dot += A[i, k] * A[p, k];
               for (int k = 0; k < n; k++) A[i, k] -= dot * A[p, k];
            }
            double norm = 0;
            for (int k = 0; k < n; k++) norm += A[i, k] * A[i, k];
            norm = Math.Sqrt(norm);
            if (!(norm > 0)) return;   // a direction made no net progress: keep the old ones
            for (int k = 0; k < n; k++) A[i, k] /= norm;
         }
         D = A;
      }
   }
}
