/*
 * Computes a concentration C from a sum of one to three exponential terms at the current
 * simulation time, as a closed-form function of time rather than a differential equation. Connect
 * clamps the number of terms and the route option, makes unused parameters read-only and picks one
 * of three route formulas into CalcRoa. On each CalcNorm, GetSymbols copies parameter values into
 * private fields, sorts the exponents and rescales the coefficients for the route, and then the
 * chosen formula sums the terms into C. Connect must run before CalcNorm, because CalcRoa is only
 * assigned there.
 */
using System;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.MatLib;

namespace Sysatro.Edsim.ModObj
{
   [Description("Tool class representing a polyexponential KinFit model using coefficients and exponents as parameters.")]
   public class TKinFit : BTool
   {
      public TKinFit()
         : base()
      {
         Nexp.AddOption(1, "1 Exponent");
         Nexp.AddOption(2, "2 Exponents");
         Nexp.AddOption(3, "3 Exponents");
         Roa.AddOption(1, "Injection");
         Roa.AddOption(2, "Infusion");
         Roa.AddOption(3, "Extravascular");
      }

      public override void Connect()
      {
        // Clamping to 1..3 means the switch below always matches a case and CalcRoa is always set,
        // so an out-of-range stored option such as 5 acts as 3.
        Nexp.Value = Math.Max(Math.Min(Nexp.Value, 3), 1);
        Roa.Value = Math.Max(Math.Min(Roa.Value, 3), 1);

        C1.ReadOnly = false;
        L1.ReadOnly = false;
        C2.ReadOnly = (Nexp.Value < 2);
        L2.ReadOnly = (Nexp.Value < 2);
        C3.ReadOnly = (Nexp.Value < 3);
        L3.ReadOnly = (Nexp.Value < 3);
        // Absorption rate and lag time only enter the extravascular formula, so they are editable
        // only for route 3; Tinf is never made read-only here.
        ka.ReadOnly = (Roa.Value != 3);
        t0.ReadOnly = (Roa.Value != 3);

        switch ((int)Roa.Value)
        {
        case 1:
           CalcRoa = CalcIN;
           break;
        case 2:
           CalcRoa = CalcIF;
           break;
        case 3:
           CalcRoa = CalcEV;
           break;
        default:
           break;
        }
      }

      /// <summary>
      /// Holds the route formula chosen in Connect, so CalcNorm does not test the route on every
      /// step.
      /// </summary>
      private delegate double CalcFunc();
      private CalcFunc CalcRoa;

      public override void CalcNorm()
      {
         // GetSymbols must run first: it resets the accumulator c to 0 and loads the rescaled
         // coefficients that the formulas read.
         GetSymbols();
         C.Value = CalcRoa();
      }

      /// <summary>
      /// Bolus injection: sums c_i·exp(−l_i·t) over the first n terms only, so unused parameters
      /// never contribute.
      /// </summary>
      private double CalcIN()
      {
         if (n > 0) c += c1 * e(-l1 * t);
         if (n > 1) c += c2 * e(-l2 * t);
         if (n > 2) c += c3 * e(-l3 * t);
         return c;
      }

      /// <summary>
      /// Infusion: before tinf each term rises as c_i·(1−exp(−l_i·t)); after it, each term decays
      /// as exp(−l_i·(t−tinf)) − exp(−l_i·t). The coefficients were already divided by tinf·l_i in
      /// GetSymbols.
      /// </summary>
      private double CalcIF()
      {
         double dt = t - tinf;

         if (t < tinf)
         {
            if (n > 0) c += c1 * (1 - e(-l1 * t));
            if (n > 1) c += c2 * (1 - e(-l2 * t));
            if (n > 2) c += c3 * (1 - e(-l3 * t));
         }
         else
         {
            if (n > 0) c += c1 * (e(-l1 * dt) - e(-l1 * t));
            if (n > 1) c += c2 * (e(-l2 * dt) - e(-l2 * t));
            if (n > 2) c += c3 * (e(-l3 * dt) - e(-l3 * t));
         }
         return c;
      }

      /// <summary>
      /// Extravascular: C stays 0 until t reaches tlag, then each term is a difference of the
      /// elimination exponential and the absorption exponential, both measured from tlag.
      /// </summary>
      private double CalcEV()
      {
         double dts = t - tlag;

         if (t >= tlag)
         {
            if (n > 0) c += c1 * (e(-l1 * dts) - e(-k * dts));
            if (n > 1) c += c2 * (e(-l2 * dts) - e(-k * dts));
            if (n > 2) c += c3 * (e(-l3 * dts) - e(-k * dts));
         }
         return c;
      }

      private double e(double x)
      {
         return Math.Exp(x);
      }

      // local symbols only for speed
      private int n;
      private int roa;
      private double c;
      private double t;
      private double tinf;
      private double tlag;
      private double k;
      private double c1;
      private double c2;
      private double c3;
      private double l1;
      private double l2;
      private double l3;

      private void swap(ref double x1, ref double x2)
      {
         MathExt.Swap(ref x1, ref x2);
      }

      /// <summary>
      /// Refreshed on every CalcNorm, so parameter changes made between steps take effect at once.
      /// </summary>
      private void GetSymbols()
      {
         n = (int)Nexp.Value;
         roa = (int)Roa.Value;
         t = Sys.Tsim.Value;
         c = 0;

         tinf = Tinf.Value;
         tlag = t0.Value;
         k = ka.Value;

         l1 = L1.Value;
         l2 = L2.Value;
         l3 = L3.Value;
         c1 = C1.Value;
         c2 = C2.Value;
         c3 = C3.Value;

         // These three compare-and-swap steps order the used exponents from largest to smallest
         // and move each coefficient with its exponent. For example, l = (0.1, 0.5, 0.3) becomes
         // (0.5, 0.3, 0.1).
         if (n > 1)
         {
            if (l1 < l2)
            {
               swap(ref l1, ref l2);
               swap(ref c1, ref c2);
            }
         }
         if (n > 2)
         {
            if (l1 < l3) 
            {
               swap(ref l1, ref l3); swap(ref c1, ref c3);
            }
            if (l2 < l3) 
            {
               swap(ref l2, ref l3); swap(ref c2, ref c3);
            }
         }

         // The sorted order is written back into the public parameters, so after a calculation L1
         // always holds the largest used exponent and C1 holds its coefficient.
         L1.Value = l1; L2.Value = l2; L3.Value = l3;
         C1.Value = c1; C2.Value = c2; C3.Value = c3;

         // The formulas use rescaled coefficients, while the public C1..C3 keep the values entered
         // by the user.
         switch (roa)
         {
         case 1:
            if (n > 0) c1 = C1.Value;
            if (n > 1) c2 = C2.Value;
            if (n > 2) c3 = C3.Value;
            break;
         case 2:
            // For infusion, tinf = 2, l1 = 0.5 and C1 = 4 give c1 = 4 / (2·0.5) = 4.
            if (n > 0) c1 = C1.Value / (tinf * l1);
            if (n > 1) c2 = C2.Value / (tinf * l2);
            if (n > 2) c3 = C3.Value / (tinf * l3);
            break;
         case 3:
            // For extravascular input, k = 1, l1 = 0.1 and C1 = 9 give c1 = 9·1 / 0.9 = 10.
            if (n > 0) c1 = C1.Value * k / (k - l1);
            if (n > 1) c2 = C2.Value * k / (k - l2);
            if (n > 2) c3 = C3.Value * k / (k - l3);
            break;
         }
      }

      // ref variables
      [Description("Number of exponents.")]
      public TOptConstant Nexp = new TOptConstant(TQuantity.None.DefUnit, 1, false);
      [Description("Route of administration.")]
      public TOptConstant Roa = new TOptConstant(TQuantity.None.DefUnit, 1, false);
      [Description("Infusion time.")]
      public TConstant Tinf = new TConstant(TQuantity.Time.DefUnit, 1, false);
      [Description("Concentration.")]
      public TVariable C = new TVariable(TQuantity.Conc.DefUnit, 0, true);
      [Description("Coefficient 1.")]
      public TParameter C1 = new TParameter(TQuantity.Conc.DefUnit, 1, false);
      [Description("Exponent 1.")]
      public TParameter L1 = new TParameter(TQuantity.FRate.DefUnit, 0.1, false);
      [Description("Coefficient 2.")]
      public TParameter C2 = new TParameter(TQuantity.Conc.DefUnit, 1, true);
      [Description("Exponent 2.")]
      public TParameter L2 = new TParameter(TQuantity.FRate.DefUnit, 0.1, true);
      [Description("Coefficient 3.")]
      public TParameter C3 = new TParameter(TQuantity.Conc.DefUnit, 1, true);
      [Description("Exponent 3.")]
      public TParameter L3 = new TParameter(TQuantity.FRate.DefUnit, 0.1, true);
      [Description("Absorption rate.")]
      public TParameter ka = new TParameter(TQuantity.FRate.DefUnit, 1, true);
      [Description("Lag-time.")]
      public TParameter t0 = new TParameter(TQuantity.Time.DefUnit, 0, true);
   }
}
