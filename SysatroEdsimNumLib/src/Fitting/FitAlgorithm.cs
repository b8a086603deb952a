using System;
using System.Diagnostics;
using System.Linq;

namespace Sysatro.Edsim.NumLib.Fitting {

   /// <summary>
   /// Minimizes the objective OSS of a FitModel over its parameters, searching Plog parameters on the log scale
   /// </summary>
   public abstract class FitAlgorithm {
      /// <summary>The problem; its Pest holds the start values and, after Run, the estimates</summary>
      public FitModel Fmod;
      /// <summary>Stop when the relative change of OSS falls below Epsilon, or after Itmax iterations</summary>
      public double Epsilon = 1e-6;
      public int Itmax = 1000;
      /// <summary>Iterations and model runs (Calc_Yest calls) of the last Run, and its time in ms</summary>
      public int Iterations;
      public long Simulations, CPUtime;
      /// <summary>Set when an OutputEvent handler stopped the run</summary>
      public bool Abort;
      /// <summary>Raised once per iteration, with Fmod at the best point so far</summary>
      public event FitOutput OutputEvent;

      /// <summary>Best search point so far and its OSS</summary>
      protected double[] Q;
      protected double F;
      double floor;   // OSS that counts as an exact fit

      protected FitAlgorithm(FitModel m) { Fmod = m; }

      /// <summary>
      /// Fits from Fmod.Pest until converged, Itmax or an abort; Fmod is left at the estimates with all its
      /// statistics, also after an abort or an exception.
      /// </summary>
      public void Run() {
         Stopwatch clock = Stopwatch.StartNew();
         long runs = Fmod.Runs;
         Iterations = 0;
         Abort = false;
         Q = Fmod.Search();
         try {
            F = Fmod.Evaluate(Q);
            floor = double.IsInfinity(F) ? 0 : Epsilon * Epsilon * Math.Abs(F);
            Start();
            while (Iterations < Itmax) {
               bool done = Iterate();
               Iterations++;
               Settle();
               Simulations = Fmod.Runs - runs;
               CPUtime = clock.ElapsedMilliseconds;
               bool abort = false;
               OutputEvent?.Invoke(this, ref abort);
               if (abort) { Abort = true; break; }
               if (done) break;
            }
         }
         finally {
            Settle();
            Fmod.Statistics();
            Simulations = Fmod.Runs - runs;
            CPUtime = clock.ElapsedMilliseconds;
         }
      }

      /// <summary>Sets up the search at Q, whose OSS F is known.</summary>
      protected abstract void Start();

      /// <summary>One iteration; moves Q and F to the best point found.</summary>
      /// <returns>true when converged</returns>
      protected abstract bool Iterate();

      /// <summary>
      /// The relative change of OSS from f0 to f1 is below Epsilon, or both are below Epsilon² of the start OSS
      /// (an exact fit, where relative changes are round-off).
      /// </summary>
      protected bool Converged(double f0, double f1) {
         if (double.IsInfinity(f0) || double.IsInfinity(f1)) return false;
         double a0 = Math.Abs(f0), a1 = Math.Abs(f1);
         return 2 * Math.Abs(f0 - f1) <= Epsilon * (a0 + a1) || Math.Max(a0, a1) <= floor;
      }

      /// <summary>Initial step along search coordinate j: 0.1 on the log scale, else a tenth of the value.</summary>
      protected double Step(int j) {
         return Fmod.Plog[j] || Q[j] == 0 ? 0.1 : 0.1 * Math.Abs(Q[j]);
      }

      void Settle() {
         if (!Q.SequenceEqual(Fmod.Last)) Fmod.Evaluate(Q);
      }
   }
}
