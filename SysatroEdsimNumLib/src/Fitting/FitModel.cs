using System;
using System.Linq;
using Sysatro.Edsim.NumLib.Matrix;

namespace Sysatro.Edsim.NumLib.Fitting {

   /// <summary>
   /// Raised by a fit algorithm once per iteration; a handler sets abort to stop the fit.
   /// </summary>
   public delegate void FitOutput(FitAlgorithm algo, ref bool abort);

   /// <summary>
   /// A regression problem for the fit algorithms: observations, parameters and their priors, the model
   /// predictions, and the objective and statistics of the fit.
   /// </summary>
   public abstract class FitModel {
      /// <summary>Numbers of fitted parameters and of observations</summary>
      public int Npar, Nobs;
      /// <summary>Priors on the parameters with Pbay; with PorrBayes they are correlated by Porr</summary>
      public bool Bayes, PorrBayes;
      /// <summary>Observation residual on the log scale; parameter log-normal, SD depends on it, has a prior</summary>
      public bool[] Ylog, Plog, Pwss, Pbay;
      /// <summary>Half gradient of WSS + PSS and Gauss–Newton Hessian JᵀWJ + prior (+ SD information with ESS), at the estimates</summary>
      public double[] Pder;
      public double[,] Pde2;
      /// <summary>Start values and estimates; prior means and SDs; observation times and values</summary>
      public double[] Pest, Ppop, Spop, Xobs, Yobs;
      /// <summary>Weighting of each observation</summary>
      public EWeighting[] Ywme;
      /// <summary>Prior correlations of the parameters</summary>
      public double[,] Porr;

      /// <summary>Predictions, SD and weight of each observation; SDs of the estimates</summary>
      public double[] Yest, Ystd, Ywht, Sest;
      /// <summary>Covariance and correlation of the estimates</summary>
      public double[,] Covr, Corr;
      /// <summary>Sums of squares (objective OSS = WSS + PSS + ESS), RMS error, R², Akaike criterion, weighted sums of 1, y, y²</summary>
      public double WSS, USS, ESS, PSS, OSS, RMS, RR, Akaike, SW, SY, SYY;
      /// <summary>Degrees of freedom</summary>
      public int Df;

      internal long Runs;      // Calc_Yest calls
      internal double[] Last;  // search point of the last evaluation
      double[] res;            // residuals (log scale for Ylog), then the whitened prior rows
      int[] bay;               // parameters with a prior
      double[,] lpri;          // inverse Cholesky factor of their prior correlations

      /// <summary>Runs the model at Pest and fills Yest.</summary>
      public abstract void Calc_Yest();

      /// <summary>Assay SD of observation i at the value Y.</summary>
      public abstract double Calc_SD(int i, double Y);

      /// <summary>Factor on the SD of observation i.</summary>
      public abstract double Get_FactorSD(int i);

      /// <summary>
      /// Allocates the outputs once the inputs are set; with evaluate it also runs the model at Pest and fills
      /// every output there, without fitting.
      /// </summary>
      public void Initialize(bool evaluate) {
         Yest = new double[Nobs]; Ystd = new double[Nobs]; Ywht = new double[Nobs];
         Sest = new double[Npar]; Pder = new double[Npar]; Last = new double[Npar];
         Covr = new double[Npar, Npar]; Corr = new double[Npar, Npar]; Pde2 = new double[Npar, Npar];
         for (int j = 0; j < Npar; j++) Corr[j, j] = 1;
         bay = Enumerable.Range(0, Npar).Where(j => Bayes && Pbay[j]).ToArray();
         res = new double[Nobs + bay.Length];
         double[,] r = new double[bay.Length, bay.Length];
         for (int b = 0; b < bay.Length; b++)
            for (int c = 0; c < bay.Length; c++) r[b, c] = b == c ? 1 : PorrBayes ? Porr[bay[b], bay[c]] : 0;
         lpri = LinAlg.Inverse(LinAlg.Cholesky(r));
         Df = Bayes && bay.Length == Npar ? 0 : Math.Max(Nobs - Npar + bay.Length, 1);
         if (evaluate) { Evaluate(Search()); Statistics(); }
      }

      /// <summary>Pest in search coordinates: the log of Plog parameters.</summary>
      internal double[] Search() {
         return Enumerable.Range(0, Npar).Select(j => Plog[j] ? Math.Log(Pest[j]) : Pest[j]).ToArray();
      }

      /// <summary>
      /// Runs the model at the search point q; sets Pest, Yest, Ystd, Ywht, the sums of squares and the
      /// statistics that need no derivatives.
      /// </summary>
      /// <returns>OSS; infinity when it is not a number</returns>
      internal double Evaluate(double[] q) {
         for (int j = 0; j < Npar; j++) Pest[j] = Plog[j] ? Math.Exp(q[j]) : q[j];
         q.CopyTo(Last, 0);
         Runs++;
         Calc_Yest();
         bool extended = Array.IndexOf(Pwss, true) >= 0;
         WSS = USS = ESS = PSS = SW = SY = SYY = 0;
         for (int i = 0; i < Nobs; i++) {
            double y = Ylog[i] ? Math.Log(Yobs[i]) : Yobs[i];
            res[i] = y - (Ylog[i] ? Math.Log(Yest[i]) : Yest[i]);
            switch (Ywme[i]) {
               case EWeighting.OLSA: Ystd[i] = 1; break;
               case EWeighting.OLSR: Ystd[i] = Math.Abs(Yobs[i]); break;
               case EWeighting.WLSD: Ystd[i] = Calc_SD(i, Yobs[i]) * Get_FactorSD(i); break;
               default: Ystd[i] = Calc_SD(i, Yest[i]) * Get_FactorSD(i); break;
            }
            // On the log scale the SD is relative: SD/Y at the value the SD was taken at.
            double sd = Ystd[i];
            if (Ylog[i] && Ywme[i] != EWeighting.OLSA) sd /= Math.Abs(Ywme[i] == EWeighting.WLSS ? Yest[i] : Yobs[i]);
            double w = Ywht[i] = 1 / (sd * sd);
            WSS += w * res[i] * res[i];
            USS += res[i] * res[i];
            if (extended) ESS += Math.Log(sd * sd);
            SW += w; SY += w * y; SYY += w * y * y;
         }
         // z = (q - qpop)/s, on the log scale with the SD Spop/Ppop; the rows L⁻¹z give PSS = zᵀR⁻¹z
         for (int b = 0; b < bay.Length; b++) {
            double s = 0;
            for (int c = 0; c <= b; c++) {
               int j = bay[c];
               s += lpri[b, c] * (Plog[j] ? (q[j] - Math.Log(Ppop[j])) * Ppop[j] : q[j] - Ppop[j]) / Spop[j];
            }
            res[Nobs + b] = s;
            PSS += s * s;
         }
         OSS = WSS + PSS + ESS;
         RMS = Df > 0 ? Math.Sqrt(WSS / Df) : 0;
         RR = 1 - WSS / (SYY - SY * SY / SW);
         Akaike = Nobs * Math.Log(WSS / Nobs) + 2 * Npar;
         return double.IsNaN(OSS) ? double.PositiveInfinity : OSS;
      }

      /// <summary>
      /// Gauss–Newton Hessian JᵀJ and half gradient g = Jᵀe of the weighted residuals and prior rows e, J their
      /// forward-difference Jacobian to the search coordinates. For the statistics the weights are held at q, and
      /// with ESS rows √½·∂ln SD² add the information the SDs carry. The model must have been evaluated at q
      /// last; it is left at a shifted point.
      /// </summary>
      internal double[,] Hessian(double[] q, bool statistics, out double[] g) {
         int m = res.Length, n = statistics && Array.IndexOf(Pwss, true) >= 0 ? m + Nobs : m;
         double[] sw = Ywht.Select(Math.Sqrt).ToArray(), e0 = Rows(sw, n), qh = (double[])q.Clone();
         double[,] J = new double[n, Npar], H = new double[Npar, Npar];
         for (int j = 0; j < Npar; j++) {
            qh[j] = q[j] + (Plog[j] || q[j] == 0 ? 1e-4 : 1e-4 * Math.Abs(q[j]));
            double h = qh[j] - q[j];
            Evaluate(qh);
            double[] e = Rows(statistics ? sw : Ywht.Select(Math.Sqrt).ToArray(), n);
            for (int i = 0; i < n; i++) J[i, j] = (e[i] - e0[i]) / h;
            qh[j] = q[j];
         }
         g = new double[Npar];
         for (int j = 0; j < Npar; j++) {
            for (int i = 0; i < m; i++) g[j] += J[i, j] * e0[i];
            for (int k = 0; k < Npar; k++)
               for (int i = 0; i < n; i++) H[j, k] += J[i, j] * J[i, k];
         }
         return H;
      }

      // the residuals weighted by sw, the prior rows, then up to n the rows √½·ln SD²
      double[] Rows(double[] sw, int n) {
         double[] e = new double[n];
         for (int i = 0; i < n; i++)
            e[i] = i < Nobs ? sw[i] * res[i] : i < res.Length ? res[i] : Math.Sqrt(2) * Math.Log(Ystd[i - res.Length]);
         return e;
      }

      /// <summary>
      /// Fills Pder, Pde2, Covr = WSS/Df·(JᵀWJ + prior)⁻¹, Corr and Sest at the last evaluated point, on the
      /// scale of the parameters, and leaves the model evaluated there.
      /// </summary>
      internal void Statistics() {
         double[] q = (double[])Last.Clone();
         double[,] H = Hessian(q, true, out double[] g);
         Evaluate(q);
         double[,] inv = LinAlg.Inverse(H);
         double s2 = Df > 0 ? WSS / Df : 1;
         for (int j = 0; j < Npar; j++) {
            double cj = Plog[j] ? Pest[j] : 1; // dp/dq
            Pder[j] = g[j] / cj;
            for (int k = 0; k < Npar; k++) {
               double ck = Plog[k] ? Pest[k] : 1;
               Pde2[j, k] = H[j, k] / (cj * ck);
               Covr[j, k] = inv == null ? double.NaN : s2 * inv[j, k] * cj * ck;
               Corr[j, k] = j == k ? 1 : inv == null ? 0 : inv[j, k] / Math.Sqrt(inv[j, j] * inv[k, k]);
            }
            Sest[j] = Math.Sqrt(Covr[j, j]);
         }
      }
   }
}
