/*
 * Base for extravascular inputs that keep an amount A at an absorption site. It adds
 * bioavailability F (capped at 1), an initial site amount D0 that is loaded before the simulation
 * starts, and a lag time t0. The lag time is attached to exported events as their delay symbol.
 */
#region Using directives

using Sysatro.Edsim.ModLib;

#endregion

namespace Sysatro.Edsim.ModObj
{
  [Target(typeof(TCompartment), typeof(TInputEV), typeof(XSplitter))]
  [Source(typeof(BTransfer), typeof(BInput), typeof(TPortal))]
  [NoInstance]
  [Description("EV Input base class defining a common set of EV input event constants. You cannot create TInputEV objects.")]
  public class TInputEV : TInput
  {
    // Parameters
    [Description(" Bioavailability.")]
    public TParameter F = new TParameter(TQuantity.Fraction.DefUnit, 1, false);

    [Description("Initial amount at absorption site.")]
    public TParameter D0 = new TParameter(TQuantity.Amount.DefUnit, 0, false);

    [Description("Lag-time.")]
    public TParameter t0 = new TParameter(TQuantity.Time.DefUnit, 0, false);

    // Variables
    [Description("Amount at absorption site.")]
    public TDifVariable A = new TDifVariable(TQuantity.Amount.DefUnit, 0, false);

    // Constructor
    public TInputEV()
    {
      F.MaxValue = 1.0;
    }

    #region Implementation TInput

    public override void GetEvent(TEvent evt, bool stdUnit = true)
    {
      base.GetEvent(evt, stdUnit);
      // The event gets the lag-time parameter itself rather than its value, so the delay follows
      // later changes to t0.
      evt.DelaySymbol = t0;
    }

    #endregion

    #region Implementation TObject

    public override void PreSim()
    {
      // A zero or negative D0 leaves A unchanged.
      if (D0.Value > 0.0)
        A.Value = D0.Value;
    }
    #endregion
  }
}
