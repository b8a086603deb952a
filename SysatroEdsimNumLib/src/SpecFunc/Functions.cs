using System;

namespace Sysatro.Edsim.NumLib.SpecFunc {

   /// <summary>
   /// Special functions behind the statistical distributions
   /// </summary>
   public static class Functions {

      /// <summary>ln Γ(x) for x &gt; 0 (Lanczos)</summary>
      public static double GammaLn(double x) {
         // This is a six-term Lanczos series. It needs x > 0: x = 0 divides by zero, and a
         // negative x takes the log of a negative number.
         double[] cof = { 76.18009172947146, -86.50532032941677, 24.01409824083091,
                          -1.231739572450155, 0.1208650973866179e-2, -0.5395239384953e-5 };
         double y = x, tmp = x + 5.5;
         tmp -= (x + 0.5) * Math.Log(tmp);
         double ser = 1.000000000190015;
         // ++y makes the terms c/(x+1) through c/(x+6).
         foreach (double c in cof) ser += c / ++y;
         return -tmp + Math.Log(2.5066282746310005 * ser / x);
      }

      /// <summary>Regularized incomplete beta function I_x(a, b)</summary>
      public static double BetaI(double a, double b, double x) {
         // Values outside (0, 1) are clamped first, so the logs below never see 0 or a negative
         // argument.
         if (x <= 0) return 0;
         if (x >= 1) return 1;
         double bt = Math.Exp(GammaLn(a + b) - GammaLn(a) - GammaLn(b) + a * Math.Log(x) + b * Math.Log(1 - x));
         // The continued fraction is used only below (a+1)/(a+b+2), e.g. 0.5 for a = b = 2. Above
         // it, the symmetry I_x(a,b) = 1 − I_(1−x)(b,a) is used.
         if (x < (a + 1) / (a + b + 2)) return bt * BetaCf(a, b, x) / a;
         return 1 - bt * BetaCf(b, a, 1 - x) / b;
      }

      static double BetaCf(double a, double b, double x) {
         // In modified Lentz, fpmin keeps c and d away from zero, so the divisions never blow up.
         const double fpmin = 1e-300;
         double qab = a + b, qap = a + 1, qam = a - 1, c = 1, d = 1 - qab * x / qap;
         if (Math.Abs(d) < fpmin) d = fpmin;
         d = 1 / d;
         double h = d;
         // The loop is capped at 300 iterations. Without convergence, the current h is returned
         // with no error.
         for (int m = 1; m <= 300; m++) {
            int m2 = 2 * m;
            double aa = m * (b - m) * x / ((qam + m2) * (a + m2));
            d = 1 + aa * d; if (Math.Abs(d) < fpmin) d = fpmin;
            c = 1 + aa / c; if (Math.Abs(c) < fpmin) c = fpmin;
            d = 1 / d; h *= d * c;
            aa = -(a + m) * (qab + m) * x / ((a + m2) * (qap + m2));
            d = 1 + aa * d; if (Math.Abs(d) < fpmin) d = fpmin;
            c = 1 + aa / c; if (Math.Abs(c) < fpmin) c = fpmin;
            d = 1 / d;
            double del = d * c;
            h *= del;
            if (Math.Abs(del - 1) < 3e-16) break;
         }
         return h;
      }

      /// <summary>Complementary error function (Chebyshev fit, relative error below 1.2e-7)</summary>
      public static double Erfc(double x) {
         double z = Math.Abs(x), t = 1 / (1 + 0.5 * z);
         double ans = t * Math.Exp(-z * z - 1.26551223 + t * (1.00002368 + t * (0.37409196 + t * (0.09678418 +
            t * (-0.18628806 + t * (0.27886807 + t * (-1.13520398 + t * (1.48851587 +
            t * (-0.82215223 + t * 0.17087277)))))))));
         // For negative x the code uses erfc(−x) = 2 − erfc(x).
         return x >= 0 ? ans : 2 - ans;
      }
   }
}
