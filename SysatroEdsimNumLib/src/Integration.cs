using System;

namespace Sysatro.Edsim.NumLib {

   /// <summary>
   /// Numerical integration
   /// </summary>
   public static class Integration {

      /// <summary>
      /// Integral of f from a to b by Simpson's rule, halving the step until the relative change is below 1e-6.
      /// </summary>
      public static double Qsimp(FuncProc f, double a, double b) {
         const double eps = 1e-6;
         double trap = 0, s = 0, olds = 0, oldtrap = 0;
         for (int j = 1; j <= 22; j++) {
            if (j == 1) trap = 0.5 * (b - a) * (f(a) + f(b));
            else {
               int n = 1 << (j - 2);
               double del = (b - a) / n, sum = 0, x = a + 0.5 * del;
               for (int i = 0; i < n; i++, x += del) sum += f(x);
               trap = 0.5 * (trap + (b - a) * sum / n);
            }
            s = j == 1 ? trap : (4 * trap - oldtrap) / 3;
            if (j > 5 && (Math.Abs(s - olds) < eps * Math.Abs(olds) || (s == 0 && olds == 0))) return s;
            olds = s; oldtrap = trap;
         }
         return s;
      }
   }
}
