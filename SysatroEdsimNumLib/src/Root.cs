using System;

namespace Sysatro.Edsim.NumLib {

   /// <summary>
   /// Roots of a function of one variable
   /// </summary>
   public static class Root {

      /// <summary>
      /// Widens an interval around the guess x, inside [xmin, xmax], until f changes sign in it.
      /// </summary>
      /// <returns>false when no sign change is found</returns>
      public static bool Bracket(double x, double xmin, double xmax, out double x1, out double x2, FuncProc f) {
         x = Math.Min(Math.Max(x, xmin), xmax);
         double lo = x, hi = x, flo = f(x), fhi = flo;
         x1 = x2 = x;
         if (flo == 0) return true;
         while (lo > xmin || hi < xmax) {
            if (hi < xmax) {
               double h = Math.Min(xmax, hi > 0 ? hi * 1.6 : hi + 1.0), fh = f(h);
               if (Math.Sign(fh) != Math.Sign(fhi)) { x1 = hi; x2 = h; return true; }
               hi = h; fhi = fh;
            }
            if (lo > xmin) {
               double l = Math.Max(xmin, lo > 0 ? lo / 1.6 : lo - 1.0), fl = f(l);
               if (Math.Sign(fl) != Math.Sign(flo)) { x1 = l; x2 = lo; return true; }
               lo = l; flo = fl;
            }
         }
         return false;
      }

      /// <summary>
      /// Root of f between x1 and x2 (either order) by Brent's method, to the absolute accuracy acc.
      /// </summary>
      /// <returns>false when f(x1) and f(x2) have one sign, or no convergence</returns>
      public static bool Solve(out double x, double x1, double x2, double acc, FuncProc f) {
         double a = x1, b = x2, c = x2, d = 0, e = 0;
         double fa = f(a), fb = f(b), fc = fb;
         x = b;
         if (fa == 0) { x = a; return true; }
         if (fb == 0) return true;
         if (Math.Sign(fa) == Math.Sign(fb)) return false;
         for (int iter = 0; iter < 200; iter++) {
            if (Math.Sign(fb) == Math.Sign(fc)) { c = a; fc = fa; e = d = b - a; }
            if (Math.Abs(fc) < Math.Abs(fb)) { a = b; b = c; c = a; fa = fb; fb = fc; fc = fa; }
            double tol = 2 * 1e-15 * Math.Abs(b) + 0.5 * acc;
            double xm = 0.5 * (c - b);
            if (Math.Abs(xm) <= tol || fb == 0) { x = b; f(b); return true; }
            if (Math.Abs(e) >= tol && Math.Abs(fa) > Math.Abs(fb)) {
               double p, q, r, s = fb / fa;
               if (a == c) { p = 2 * xm * s; q = 1 - s; }
               else {
                  q = fa / fc; r = fb / fc;
                  p = s * (2 * xm * q * (q - r) - (b - a) * (r - 1));
                  q = (q - 1) * (r - 1) * (s - 1);
               }
               if (p > 0) q = -q;
               p = Math.Abs(p);
               if (2 * p < Math.Min(3 * xm * q - Math.Abs(tol * q), Math.Abs(e * q))) { e = d; d = p / q; }
               else { d = xm; e = d; }
            }
            else { d = xm; e = d; }
            a = b; fa = fb;
            b += Math.Abs(d) > tol ? d : (xm > 0 ? tol : -tol);
            fb = f(b);
         }
         x = b;
         return false;
      }
   }
}
