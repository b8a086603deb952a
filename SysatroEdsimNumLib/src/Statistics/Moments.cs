using System;
using System.Linq;
namespace Sysatro.Edsim.NumLib.Statistics {
   internal class NamespaceDoc {}
}

namespace Sysatro.Edsim.NumLib.Statistics {
   public class Moments {
      public bool Log;  // flag Log10 of data before calculations
      public int N; // number of data values
      public double[] X; // data
      public double[] M; // |data residuals about Median|
      public bool[] O; // indicator for a data value greater than Factor*sdev from mean

      public double Min; // minimum
      public double Max; // maximum

      // location
      public double Mean; // mean from sum and n
      public double Var; // variance about mean from moments
      public double VarPop; // population variance
      public double Sdev; // standard deviation about mean from moments
      public double SdevPop; // population sdev
      public double CV ; // coefficient of variation
      public double SE; // standard error

      // symmetric spread
      public double RSE; // relative standard error
      public double Median; // median
      public double Mad; // median absolute deviation

      // measures of skewness and kurtosis
      public double Skew; // skewness (3rd moment about mean divided by sdev**3, vanishes for normal dist)
      public double SkewPop;
      public double Kurt; // kurtosis (4th moment about mean divided by sdev**4-3, vanishes for normal dist)
      public double KurtPop;
      public double Sosq; // sum of squares

      // confidence intervals
      public double CI;   // Confidence level for ci and np calculations
      public double CIlo; // lower ci return
      public double CIup; // upper ci return
      public double NPlo; // lower np return
      public double NPup; // upper np return
      

      // constructor
      public Moments(double[] x, bool log=false, double ci=95) {
         Log = log;
         CI = ci;         
         // Any zero or negative value would have no logarithm, so the log transform is switched
         // off for the whole set.
         if (x.Any(v => v <= 0)){
            Log = false;
         }
            
         N = x.Length;
         X = new double[N];
         M = new double[N];
         O = new bool[N];
         Array.Copy(x, X, N);
      }

      // calculate
      public void Calculate(bool abs=false, double factor=3) {
         double x3, x4, x11, x22;
         // With no data every result stays at its default value.
         if (N==0) return;

         // take the abs if we are asked
         if (abs) {
            for (int i=0; i<N; i++) X[i] = Math.Abs(X[i]);
         }
         
         // log it if we are asked
         if (Log) {
            for (int i = 0; i < N; i++) X[i] = Math.Log(X[i]);
         }
         
         // sort out location measures
         Median = CalcMedian(X);
         Mean = 0;
         Min = double.MaxValue;
         Max = double.MinValue;
         
         for (int i=0; i<N; i++) {
            Min = Math.Min(Min, X[i]);
            Max = Math.Max(Max, X[i]);
            Mean += X[i];
            M[i] = Math.Abs(X[i]-Median);
         }
         Mean /= N;
         Mad = CalcMedian(M);

         // populate the central moments about mean
         x22 = 0; x3 = 0; x4 = 0; x11= 0;
         for (int i = 0; i < N; i++) {
            var diff = X[i]-Mean;
            var diffsq = diff*diff;
            var diffcube = diff * diffsq;
            var diffquad = diff * diffcube;
            x11 += X[i]*X[i];
            x22 += diffsq;
            x3 += diffcube;
            x4 += diffquad;
         }
         x22 /= N;
         x3 /= N;
         x4 /= N;

         Sosq = x11;
         VarPop = x22;
         // Bessel correction turns the population variance into the sample variance.
         if (N > 1) Var =  x22*N / (N-1);  // sample variance        
         else Var = 0; // no such thing
         SdevPop = Math.Sqrt(VarPop);
         Sdev = Math.Sqrt(Var);

         // if we have at least 3 values, calculate unbiased Sk and Kt
         if (x22 > 0) {
            var sropular = x3 / (x22 * Math.Sqrt(x22));
            var krtosis = x4 / (x22 * x22) - 3d;
            SkewPop = sropular;
            KurtPop = krtosis;
            var f1 = N * (N - 1);
            var f2 = N - 2;
            var f3 = N - 3;

            if (N>2) { // sample skew
               // Sample skewness is G1 = g1*sqrt(N(N-1))/(N-2); it needs N>2 so the divisor is
               // positive. With N=3 the factor is sqrt(6)/1, about 2.449.
               var sewness = sropular * Math.Sqrt((double)f1) / f2;
               Skew = sewness;
               if (N>3){ // sample kurtosis
                  // Sample excess kurtosis from the population value g2:
                  // ((N+1)g2+6)(N-1)/((N-2)(N-3)); it needs N>3 or the divisor is zero or
                  // negative.
                  var kurtness = ((N + 1) * krtosis + 6) * (N - 1) / (f2 * f3);
                  Kurt = kurtness;
               }
            }
         }
         else {
            Skew = SkewPop = Kurt = KurtPop = 0d;
         }         

         // calc outlier flags >factor sdev from mean
         if (Sdev > 0) {
            for (int i = 0; i < N; i++) {
               O[i] = Math.Abs((X[i] - Mean) / Sdev) > factor;
            }
         }
         // calculate confidence intervals
         var tdf = N-1;         
         // The two-sided tail split: CI=95 gives alpha=0.025 in each tail.
         var alpha = (1-CI/100)/2;
         // With N=1 the degrees of freedom are zero and Sdev is zero.
         var tv = Distributions.tCrit(alpha, tdf);
         CIlo = Mean -tv*Sdev/Math.Sqrt(N);
         CIup = Mean +tv*Sdev/Math.Sqrt(N);
         
         // non parameteric ci
         NPlo = Percentile(X, alpha, 0.5, false);
         NPup = Percentile(X, 1-alpha, 0.5, false);
         
         // This must follow the outlier flags and both confidence intervals, because those are
         // computed on the log values and only then back-transformed.
         if (Log) { // exponentiate the results if we logged
            Mean = Math.Exp(Mean);
            Median = Math.Exp(Median);
            Min = Math.Exp(Min);
            Max = Math.Exp(Max);
            CIlo = Math.Exp(CIlo);
            CIup = Math.Exp(CIup);

            NPlo = Math.Exp(NPlo);
            NPup = Math.Exp(NPup);
            // In log space Mad and M are deviations of logs, so multiplying by the
            // back-transformed median turns them into approximate spreads in data units.
            Mad *= Median;
            // Same first-order scaling: the variance of a log times the squared geometric mean
            // approximates the variance in data units.
            VarPop = VarPop*Mean*Mean;
            Var = Var*Mean*Mean;
            SdevPop *= Mean;
            Sdev *= Mean;
            for (int i=0; i<N; i++) {
               X[i] = Math.Exp(X[i]);
               M[i] = M[i]*Median;
            }
         }
         
         // SE and CV from sdev and mean
         if (Mean != 0) CV = Sdev/Mean;
         else CV = 0;
         
         SE = Sdev/Math.Sqrt(N);
         if (Mean != 0) RSE = SE/Mean;
         else RSE = 0;
      }

      // CalcMedian (double[]) method of data
      // sorts a copy so the data are left in place
      double CalcMedian(double[] x) {
         double m, a;
         int n = x.Length;
         double[] y = new double[n];
         Array.Copy(x, y, n);
         Array.Sort(y);
        
         // For even n this picks the lower of the two middle elements: with n=4, midpoint=1, and
         // the median averages y[1] and y[2].
         int midpoint = (n-1)/2;
      
         if (n%2 == 0) {
            a = (y[midpoint]+y[midpoint+1])/2;
            m = a;
         } else {
            m = y[midpoint]; 
         }            
         return m;
      }

      // Percentile (sorts a copy)
      public static double Percentile (double[] x, double p, double c = 0.5, bool log=false) {
         double res = 0;
         int n = x.Length;
         // Element 0 stays unused so that rank v maps straight onto index v.
         double[] y = new double[n+1];
         Array.Copy (x, 0, y, 1, n);
         
         if (log) for (int i=1; i<=n; i++) y[i] = Math.Log(y[i]);
         
         // sort data into elements 1..n
         Array.Sort(y, 1, n);
         
         // Plotting position (n+1-2c)p+c on the 1-based sorted copy; c=0.5 gives np+0.5. For n=4
         // and p=0.5, v=2.5, halfway between the second and third values.
         var v = (n+1-2*c)*p+c;
         if (v <= 1) {
            res = y[1];
         } else if (v >= n) {
            res =  y[n];
         } else {
            res =  y[(int)v]+(v-(int)v)*(y[(int)v +1]-y[(int)v]);
         }
         
         if (log) return Math.Exp(res);
         else return res;
      }
   }

}
