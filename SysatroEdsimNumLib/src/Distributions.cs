using System;
using Sysatro.Edsim.NumLib.SpecFunc;

namespace Sysatro.Edsim.NumLib {

   /// <summary>
   /// Quantiles of the Student t and normal distributions
   /// </summary>
   public static class Distributions {

      /// <summary>
      /// Upper-tail quantile t with P(T &gt; t) = alpha for df degrees of freedom; df ≤ 0 gives the normal quantile.
      /// </summary>
      public static double tCrit(double alpha, int df) {
         Func<double, double> tail = df > 0
            ? (Func<double, double>)(t => 0.5 * Functions.BetaI(0.5 * df, 0.5, df / (df + t * t)))
            : t => 0.5 * Functions.Erfc(t / Math.Sqrt(2));
         if (alpha >= 0.5) return alpha == 0.5 ? 0 : -tCrit(1 - alpha, df);
         double lo = 0, hi = 1;
         while (tail(hi) > alpha && hi < 1e12) { lo = hi; hi *= 2; }
         for (int i = 0; i < 200 && hi - lo > 1e-12 * hi; i++) {
            double mid = 0.5 * (lo + hi);
            if (tail(mid) > alpha) lo = mid; else hi = mid;
         }
         return 0.5 * (lo + hi);
      }

      /// <summary>
      /// Two-sided 95 % quantile t(0.975, df); df = 0 gives the normal 1.96.
      /// </summary>
      public static double TableT(int df) {
         return tCrit(0.025, df);
      }
   }
}
