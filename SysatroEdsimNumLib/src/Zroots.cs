using System;
using System.Numerics;

namespace Sysatro.Edsim.NumLib {

   /// <summary>
   /// Roots of a polynomial by Laguerre's method with deflation and polishing
   /// </summary>
   public static class Zroots {

      /// <summary>
      /// Real parts of the roots of a[0] + a[1]·x + … + a[m]·x^m.
      /// </summary>
      /// <returns>the roots at indices 1..m</returns>
      public static double[] RealRoots(double[] a) {
         // m is the degree and a[m] is the leading coefficient. roots[0] is never set and stays 0.
         int m = a.Length - 1;
         Complex[] c = new Complex[m + 1], ad = new Complex[m + 1];
         for (int i = 0; i <= m; i++) c[i] = ad[i] = a[i];
         double[] roots = new double[m + 1];
         Complex[] z = new Complex[m + 1];
         for (int j = m; j >= 1; j--) {
            Complex x = Laguerre(ad, j, 0);
            // An imaginary part that is negligible next to the real part is dropped, so the
            // deflation stays real.
            if (Math.Abs(x.Imaginary) <= 2e-12 * Math.Abs(x.Real)) x = x.Real;
            z[j] = x;
            Complex b = ad[j];
            // Synthetic division by (x − root) lowers ad to degree j − 1 before the next root is
            // sought.
            for (int jj = j - 1; jj >= 0; jj--) { Complex t = ad[jj]; ad[jj] = b; b = x * b + t; }
         }
         // Each root is polished against the original polynomial c, which removes error built up
         // during deflation. Only the real part is kept.
         for (int j = 1; j <= m; j++) roots[j] = Laguerre(c, m, z[j]).Real;
         return roots;
      }

      static Complex Laguerre(Complex[] a, int m, Complex x) {
         // These fractions shorten every tenth step, which breaks limit cycles.
         double[] frac = { 0, 0.5, 0.25, 0.75, 0.13, 0.38, 0.62, 0.88, 1.0 };
         for (int iter = 1; iter <= 80; iter++) {
            Complex b = a[m], d = 0, f = 0;
            double err = Complex.Abs(b), abx = Complex.Abs(x);
            for (int j = m - 1; j >= 0; j--) {
               f = x * f + d; d = x * d + b; b = x * b + a[j];
               err = Complex.Abs(b) + abx * err;
            }
            // Stop once the residual is within the rounding-error estimate err.
            if (Complex.Abs(b) <= err * 1e-15) return x;
            Complex g = d / b, g2 = g * g, h = g2 - 2.0 * f / b;
            Complex sq = Complex.Sqrt((m - 1) * (m * h - g2));
            Complex gp = g + sq, gm = g - sq;
            double abp = Complex.Abs(gp), abm = Complex.Abs(gm);
            // Taking the larger-magnitude denominator gives the smaller step.
            if (abp < abm) gp = gm;
            // If both denominators are zero, the code takes a step of length 1 + |x| in a
            // direction that changes each iteration.
            Complex dx = Math.Max(abp, abm) > 0 ? m / gp : Complex.FromPolarCoordinates(1 + abx, iter);
            Complex x1 = x - dx;
            if (x == x1) return x;
            // Worked example: at iter 10 the step is scaled by frac[1] = 0.5, and at iter 20 by
            // frac[2] = 0.25.
            if (iter % 10 != 0) x = x1; else x -= frac[iter / 10 % 9] * dx;
         }
         return x;
      }
   }
}
