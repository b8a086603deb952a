using System;

namespace Sysatro.Edsim.NumLib {

   /// <summary>
   /// Numerical differentiation
   /// </summary>
   public static class Differentation {

      /// <summary>
      /// Derivative of f at x by Ridders' extrapolation of differences; the points stay inside [lo, hi]
      /// (one-sided at a bound); lo = hi = 0 leaves them unbounded.
      /// </summary>
      public static double Deriv(FuncProc f, double x, double lo, double hi) {
         bool bounded = !(lo == 0 && hi == 0);
         double h = Math.Max(Math.Abs(x) * 0.1, 0.01);
         int side = 0; // 0 central, 1 forward, -1 backward
         if (bounded) {
            double room = Math.Min(x - lo, hi - x);
            if (room > 1e-9 * Math.Max(1, Math.Abs(x))) h = Math.Min(h, room);
            else { side = x - lo < hi - x ? 1 : -1; h = Math.Min(h, 0.5 * Math.Max(x - lo, hi - x)); }
         }
         Func<double, double> diff = hh =>
            side == 0 ? (f(x + hh) - f(x - hh)) / (2 * hh) : side * (f(x + side * hh) - f(x)) / hh;
         const int ntab = 10;
         const double con = 1.4, con2 = con * con;
         double[,] a = new double[ntab, ntab];
         a[0, 0] = diff(h);
         double err = double.MaxValue, ans = a[0, 0];
         for (int i = 1; i < ntab; i++) {
            h /= con;
            a[0, i] = diff(h);
            double fac = side == 0 ? con2 : con;
            for (int j = 1; j <= i; j++) {
               a[j, i] = (a[j - 1, i] * fac - a[j - 1, i - 1]) / (fac - 1);
               fac *= side == 0 ? con2 : con;
               double errt = Math.Max(Math.Abs(a[j, i] - a[j - 1, i]), Math.Abs(a[j, i] - a[j - 1, i - 1]));
               if (errt <= err) { err = errt; ans = a[j, i]; }
            }
            if (Math.Abs(a[i, i] - a[i - 1, i - 1]) >= 2 * err) break;
         }
         return ans;
      }
   }
}
