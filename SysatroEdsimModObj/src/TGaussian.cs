/*
 * Feeds the target compartment at a rate given by an inverse Gaussian density. The density has
 * mean absorption time MAT and relative variance CV². Each step, PreStep restarts the rate Rinp
 * with the contribution of the initial amount D0, measured from time zero. EventRun then adds one
 * term for each running dose, measured from its start time Tnul. CalcDiff in the base class passes
 * the summed rate to the target.
 */
#region Using directives

using Sysatro.Edsim.ModLib;

#endregion

namespace Sysatro.Edsim.ModObj
{
  [Description("Inverse Gaussian distribution input class.")]
  public class TGaussian : TInputDist
  {
    // Options
    [Description("Operational mode.")]
    public TOptConstant Mode = new TOptConstant();

    // Parameters
    [Description("Fractional absorption rate.")]
    public TParameter k = new TParameter(TQuantity.FRate.DefUnit, 1, false);

    [Description("Coefficient of variation.")]
    public TParameter CV = new TParameter(TQuantity.None.DefUnit, 1.0, false);

    [Description("Mean absorption time.")]
    public TParameter MAT = new TParameter(TQuantity.Time.DefUnit, 1.0, true);

    // Constructor
    public TGaussian()
    {
      Mode.AddOption((int)EIoMode.Rate, "Rate");
      Mode.AddOption((int)EIoMode.MAT, "Mean Absorption Time (MAT)");
    }

    #region Implementation TObject

    public override void Final()
    {
      k.ReadOnly = !(Mode.Value == (int)EIoMode.Rate);
      MAT.ReadOnly = !(Mode.Value == (int)EIoMode.MAT);

      // k and MAT are reciprocals, so the one that is not entered is derived from the other. For
      // example, k = 2 gives MAT = 0.5.
      if (!k.ReadOnly)
        MAT.Value = 1 / k.Value;
      else if (!MAT.ReadOnly)
        k.Value = 1 / MAT.Value;

      ConvertParameters(k, MAT);
    }

    public override void PreStep()
    {
      Rinp = 0.0;
      if (D0.Value > 0.0)
        Rinp = InvGaussian(D0.Value, MAT.Value, CV.Value * CV.Value, Sys.Tsim.Value);
    }
    #endregion

    #region Implementation BInput

    public override void EventRun()
    {
      // Each active dose adds its own density term, so overlapping doses add up.
      Rinp += InvGaussian(Dose.Value * F.Value, MAT.Value, CV.Value * CV.Value, Sys.Tsim.Value - Tnul.Value);
    }
    #endregion

    #region Auxilliary Routines

    /// <summary>
    /// Returns the dose times the inverse Gaussian density at time t; nv2 is the squared
    /// coefficient of variation. For t ≤ 0 it returns zero, which also avoids dividing by zero. At
    /// t = mat the exponent is zero: with mat = 1 and nv2 = 1, the result is about 0.399 times the
    /// dose.
    /// </summary>
    public virtual double InvGaussian(double dose, double mat, double nv2, double t)
    {
      if (t > 0.0)
      {
        double A = mat / (2 * System.Math.PI * nv2 * t * t * t);
        double Argum = -(t - mat) * (t - mat) / (2 * nv2 * mat * t);

        return dose * System.Math.Sqrt(A) * System.Math.Exp(Argum);
      }
      return 0.0;
    }
    #endregion
  }
}
