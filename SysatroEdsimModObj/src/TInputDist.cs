/*
 * Base for inputs that have no absorption-site amount. Subclasses write the current input rate
 * into Rinp, and CalcDiff passes it to the target compartment through R, scaled by the molar
 * ratio.
 */
#region Using directives

using Sysatro.Edsim.ModLib;

#endregion

namespace Sysatro.Edsim.ModObj
{
  [NoInstance]
  [Target(typeof(TCompartment), typeof(TInputEV), typeof(XSplitter))]
  [Description("Distribution input base class. You cannot create TDistribution objects.")]
  public class TInputDist : TInput
  {
    /// <summary>
    /// Rate set by the subclass's step and event handlers before CalcDiff reads it. It holds its
    /// last value until a subclass rewrites it.
    /// </summary>
    protected double Rinp;

    #region Implementation TObject
    public override void CalcDiff()
    {
      R.Value = Rinp;
      Ay.Delta += R.Value * MWR;
    }
    #endregion

    // Parameters
    [Description(" Bioavailability.")]
    public TParameter F = new TParameter(TQuantity.None.DefUnit, 1, false);

    [Description("Initial amount at absorption site.")]
    public TParameter D0 = new TParameter(TQuantity.Amount.DefUnit, 0, false);

    // Variables
    [Description("Input rate.")]
    public TVariable R = new TVariable(TQuantity.Rate.DefUnit, 0, true);
  }
}
