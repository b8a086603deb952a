/*
 * Models first-order absorption from an extravascular site. Each dose event adds the bioavailable
 * amount F*Dose to the site amount A, and each derivative step moves k*A from the site into the
 * target compartment. The Mode option chooses whether k or the half-life th is entered, and Final
 * derives the other one.
 */
#region Using directives

using Sysatro.Edsim.ModLib;

#endregion

namespace Sysatro.Edsim.ModObj
{
  [Description("EV absorption input class (1st-order).")]
  public class TAbsorption : TInputEV
  {
    // Options
    [Description("Operational mode.")]
    public TOptConstant Mode = new TOptConstant();

    // Parameters
    [Description("Fractional absorption rate.")]
    public TParameter k = new TParameter(TQuantity.FRate.DefUnit, 1.0, false);

    [Description("Half-Life")]
    public TParameter th = new TParameter(TQuantity.Time.DefUnit, ln2 / 0.1, true);

    // Variables
    [Description("Absorption rate.")]
    public TVariable R = new TVariable(TQuantity.Rate.DefUnit, 0, true);

    // Constructor
    public TAbsorption()
    {
      Mode.AddOption((int)EIoMode.Rate, "Rate");
      Mode.AddOption((int)EIoMode.HalfLife, "Half-Life");
    }

    #region Implementation TObject

    public override void Final()
    {
      // Only the parameter that matches the chosen mode stays editable. The other one is derived
      // below: for example, k = 0.1 gives th = ln2/0.1 ≈ 6.93.
      k.ReadOnly = !(Mode.Value == (int)EIoMode.Rate);
      th.ReadOnly = !(Mode.Value == (int)EIoMode.HalfLife);

      if (!k.ReadOnly)
        th.Value = ln2 / k.Value;
      else if (!th.ReadOnly)
        k.Value = ln2 / th.Value;

      base.Final();

      ConvertParameters(k, th);
    }

    public override void CalcDiff()
    {
      // The same rate R is taken from the site and added to the target, scaled by the molar ratio
      // MWR. This keeps the amounts consistent across substances.
      R.Value = k.Value * A.Value;
      A.Delta += -R.Value;
      Ay.Delta += R.Value * MWR;
    }
    #endregion

    #region Implementation BInput

    public override void EventOn()
    {
      A.Value += F.Value * Dose.Value;
    }
    #endregion

    #region Implementation TInput

    public override void EventOff()
    {
      // Removes what is still left at the site from this dose after Tdur of first-order decay. For
      // example, with F*Dose = 100, k = 0.1 and Tdur = 5, about 60.7 is removed.
      A.Value -= F.Value * Dose.Value * System.Math.Exp(-k.Value * Tdur.Value);
    }
    #endregion

  }
}
