using System;

namespace Sysatro.Edsim.NumLib {

   /// <summary>
   /// Minimum of a function of one variable: bracketing and golden-section search
   /// </summary>
   public static class Golden {
      const double R = 0.61803399, C = 1 - R;

      /// <summary>
      /// Walks from a towards b in expanding steps until f rises again.
      /// </summary>
      /// <returns>the lowest point before the rise, inside (a, b); b when f falls all the way</returns>
      public static double MNBRAKEXP(double a, double b, FuncProc f) {
         double step = (b - a) / 1024, xbest = a, fbest = f(a);
         for (double x = a + step; x < b; step *= 2, x = Math.Min(b, a + step)) {
            double fx = f(x);
            if (double.IsNaN(fx)) throw new ArithmeticException("MNBRAKEXP: f is not a number at " + x);
            if (fx > fbest && xbest > a) return xbest;
            if (fx <= fbest) { xbest = x; fbest = fx; }
            else if (xbest == a) return a + step / 2;
         }
         return b;
      }

      /// <summary>
      /// Golden-section search for the minimum of f in the bracket a &lt; b &lt; c (f(b) below f(a) and f(c)),
      /// to the relative tolerance tol.
      /// </summary>
      /// <returns>x of the minimum; fmin is f there</returns>
      public static double Search(double a, double b, double c, double tol, out double fmin, FuncProc f) {
         double x0 = a, x3 = c, x1, x2;
         if (Math.Abs(c - b) > Math.Abs(b - a)) { x1 = b; x2 = b + C * (c - b); }
         else { x2 = b; x1 = b - C * (b - a); }
         double f1 = f(x1), f2 = f(x2);
         while (Math.Abs(x3 - x0) > tol * (Math.Abs(x1) + Math.Abs(x2)) && Math.Abs(x3 - x0) > 1e-12) {
            if (f2 < f1) { x0 = x1; x1 = x2; x2 = R * x2 + C * x3; f1 = f2; f2 = f(x2); }
            else { x3 = x2; x2 = x1; x1 = R * x1 + C * x0; f2 = f1; f1 = f(x1); }
         }
         if (f1 < f2) { fmin = f1; return x1; }
         fmin = f2; return x2;
      }
   }
}
