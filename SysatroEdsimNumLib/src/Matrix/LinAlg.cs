using System;

namespace Sysatro.Edsim.NumLib.Matrix {

   /// <summary>
   /// Inverse and Cholesky factor of small dense matrices
   /// </summary>
   public static class LinAlg {

      /// <summary>
      /// Inverse of the square matrix a by Gauss–Jordan elimination with partial pivoting; a is left unchanged.
      /// </summary>
      /// <returns>the inverse; null when a pivot is zero or not a number (a singular)</returns>
      public static double[,] Inverse(double[,] a) {
         int n = a.GetLength(0);
         double[,] m = (double[,])a.Clone(), inv = new double[n, n];
         for (int i = 0; i < n; i++) inv[i, i] = 1;
         for (int c = 0; c < n; c++) {
            int p = c;
            for (int r = c + 1; r < n; r++) if (Math.Abs(m[r, c]) > Math.Abs(m[p, c])) p = r;
            if (!(Math.Abs(m[p, c]) > 0)) return null;
            for (int k = 0; k < n; k++) {
               double t = m[c, k]; m[c, k] = m[p, k]; m[p, k] = t;
               t = inv[c, k]; inv[c, k] = inv[p, k]; inv[p, k] = t;
            }
            double d = m[c, c];
            for (int k = 0; k < n; k++) { m[c, k] /= d; inv[c, k] /= d; }
            for (int r = 0; r < n; r++) {
               double f = m[r, c];
               if (r == c || f == 0) continue;
               for (int k = 0; k < n; k++) { m[r, k] -= f * m[c, k]; inv[r, k] -= f * inv[c, k]; }
            }
         }
         return inv;
      }

      /// <summary>
      /// Lower triangular L with L·Lᵀ = a, for a symmetric positive-definite a (only its lower triangle is read).
      /// </summary>
      /// <exception cref="ArithmeticException">a is not positive definite</exception>
      public static double[,] Cholesky(double[,] a) {
         int n = a.GetLength(0);
         double[,] l = new double[n, n];
         for (int i = 0; i < n; i++) {
            for (int j = 0; j <= i; j++) {
               double s = a[i, j];
               for (int k = 0; k < j; k++) s -= l[i, k] * l[j, k];
               if (i == j) {
                  if (!(s > 0)) throw new ArithmeticException("Cholesky: matrix is not positive definite");
                  l[i, i] = Math.Sqrt(s);
               }
               else l[i, j] = s / l[j, j];
            }
         }
         return l;
      }
   }
}
