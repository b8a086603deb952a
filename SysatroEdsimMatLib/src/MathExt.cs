/*
 * Groups unrelated helpers with no shared state: significant-digit rounding, object casts with
 * fallbacks, swapping, parity tests, a logarithmic rate, array concatenation and jagged matrix
 * allocation.
 */
using System;

namespace Sysatro.Edsim.MatLib
{
    public static class MathExt
    {
        public static double Round(double d, int digits)
        {
            if (d == 0) return d;
            // The scale is the power of ten just above |d|, so digits counts significant digits.
            // For example, 1234.5 with 2 digits gives scale 10000, 0.12345 rounds to 0.12, and the
            // result is 1200.
            var scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))) + 1);
            return scale*Math.Round(d/scale, digits);
        }

        public static T Convert<T>(this object value, object nulval, T defval)
        {
            // The == on two objects compares references, so separately boxed equal numbers do not
            // match. A non-matching value that is not a T throws InvalidCastException.
            return value == nulval ? defval : (T) value;
        }

        public static T Convert<T>(this object value)
        {
            // Null or a value of another type gives default(T) instead of throwing.
            return value is T ? (T) value : default(T);
        }

        public static T Convert<T>(this object value, T defValue)
        {
            return value is T ? (T) value : defValue;
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            T temp = b;
            b = a;
            a = temp;
        }

        public static bool Even(long i)
        {
            return i%2 == 0;
        }

        public static bool Odd(long i)
        {
            return !(Even(i));
        }

        public static double HalfLife(double time)
        {
            // Returns ln 2 divided by time; for time 10, that is about 0.0693.
            return Math.Log(2)/time;
        }

        public static T[] Concat<T>(this T[] x, T[] y)
        {
            if (x == null) throw new System.ArgumentNullException("x");
            if (y == null) throw new System.ArgumentNullException("y");
            int oldLen = x.Length;
            // For non-empty y, Resize allocates a new array, so the returned array is not the
            // caller's x.
            System.Array.Resize<T>(ref x, x.Length + y.Length);
            System.Array.Copy(y, 0, x, oldLen, y.Length);
            return x;
        }

        public static double[][] GenerateMatrix(int m, int n)
        {
            // Each of the m rows is allocated separately and holds n zeros.
            var matrix = new double[m][];
            for (var r = 0; r < m; r++)
            {
                matrix[r] = new double[n];
            }
            return matrix;
        }

   }
}
