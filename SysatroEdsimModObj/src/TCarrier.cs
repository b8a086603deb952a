/*
 * Models absorption from a site whose loss rate combines a first-order term k*A with a saturable
 * Michaelis-Menten term on the concentration A/V. The rate is computed in CalcNorm and applied in
 * CalcDiff. Each dose adds F*Dose to the site, and the end of the event clears the site
 * completely.
 */
#region Using directives

using Sysatro.Edsim.ModLib;

#endregion

namespace Sysatro.Edsim.ModObj
{
  [Description("EV carrier input class (non-linear).")]
  public class TCarrier : TInputEV
  {
    // Parameters
    [Description("Volume of distribution.")]
    public TParameter V = new TParameter(new TUnit(TQuantity.Volume.DefUnit), 1, false);

    [Description("Fractional absorption rate.")]
    public TParameter k = new TParameter(TQuantity.FRate.DefUnit, 0.0, false);

    [Description("Maximal elimination rate constant.")]
    public TParameter Vmax = new TParameter(TQuantity.Rate.DefUnit, 1, false);

    [Description("Michaelis-Menten constant.")]
    public TParameter Km = new TParameter(TQuantity.Conc.DefUnit, 1, false);

    // Variables
    [Description("Absorption rate.")]
    public TVariable R = new TVariable(TQuantity.Rate.DefUnit, 0, true);

    #region Implementation TObject

    public override void CalcNorm()
    {
      // Vmax/(A + Km*V) equals Vmax/(V*(C + Km)) with C = A/V. For example, with A = 1, Km = 1, V
      // = 1, Vmax = 1 and k = 0, this gives R = 0.5.
      double dummy = Vmax.Value / (A.Value + Km.Value * V.Value);
      R.Value = (k.Value + dummy) * A.Value;
    }

    public override void CalcDiff()
    {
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
      // Discards everything left at the site, whatever its size.
      A.Value = 0.0;
    }
    #endregion
  }
}
