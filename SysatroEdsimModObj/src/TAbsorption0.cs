/*
 * Models zero-order absorption in one of two modes. In fractional mode, each running dose adds a
 * constant rate F*Dose*k until 1/k has passed, so the whole dose is delivered. In absolute mode,
 * the site empties at the fixed rate v for as long as it holds any amount. PreStep, EventRun and
 * CalcDiff must run in that order within a step, so that the rate r is rebuilt from all active
 * doses.
 */
#region Using directives

using Sysatro.Edsim.ModLib;

#endregion

namespace Sysatro.Edsim.ModObj
{
  [Description("EV absorption input class (0-order).")]
  public class TAbsorption0 : TInputEV
  {
    // Options
    [Description("Operational mode.")]
    public TOptConstant Mode = new TOptConstant();

    // Parameters
    [Description("Fractional absorption rate.")]
    public TParameter k = new TParameter(TQuantity.FRate.DefUnit, 0.1, false);

    [Description("Zero order elimination rate.")]
    public TParameter v = new TParameter(TQuantity.Rate.DefUnit, 10, true);

    // Variables
    [Description("Absorption rate.")]
    public TVariable R = new TVariable(TQuantity.Rate.DefUnit, 0, true);

    /// <summary>
    /// Sum of the fractional-mode rates from all active doses in the current step.
    /// </summary>
    double r;

    // Constructors
    public TAbsorption0()
    {
      Mode.AddOption((int)EIoMode.Rate, "Fractional Rate");
      Mode.AddOption((int)EIoMode.Abs_Rate, "Absolute Rate");
    }

    #region Implementation TObject

    public override void Final()
    {
      k.ReadOnly = !(Mode.Value == (int)EIoMode.Rate);
      v.ReadOnly = !(Mode.Value == (int)EIoMode.Abs_Rate);
    }

    public override void PreStep()
    {
      // Clears the sum so that each step only counts the doses that EventRun reports in that step.
      r = 0;
    }

    public override void CalcNorm()
    {
      // Amounts below small are treated as empty, so absolute mode stops draining instead of
      // driving A negative.
      if (A.Value < small)
        A.Value = 0.0;

      if (!v.ReadOnly)
      {
        if (A.Value == 0.0)
          R.Value = 0.0;
        else
          R.Value = v.Value;
      }
    }

    public override void CalcDiff()
    {
      if (!k.ReadOnly)
        R.Value = r;

      A.Delta += -R.Value;
      Ay.Delta += R.Value * MWR;
    }
    #endregion

    #region Implementation BInput

    public override void EventRun()
    {
      if (!k.ReadOnly)
      {
        double Tev = Sys.Tsim.Value - Tnul.Value - t0.Value;

        // Tev is the time since the dose started, after the lag t0. For example, with k = 0.1 and
        // F*Dose = 100, a rate of 10 is added while Tev ≤ 10, which delivers 100 in total. A
        // nonzero Tdur cuts this off earlier.
        if (k.Value * Tev <= 1)
        {
          if (Tdur.Value == 0 || Tev <= Tdur.Value)
            r += F.Value * Dose.Value * k.Value;
        }
      }
    }
    #endregion

    #region Implementation TInput

    public override void EventOn()
    {
      A.Value += F.Value * Dose.Value;
    }

    public override void EventOff()
    {
      // Removes the part not yet delivered at Tdur, clamped at zero. With k = 0.1 and Tdur = 4,
      // 60% of F*Dose is removed.
      A.Value -= System.Math.Max(0.0, F.Value * Dose.Value * (1.0 - k.Value * Tdur.Value));
    }
    #endregion
  }
}
