/*
 * Absorption variant whose rate constant k is shared from the source object rather than held
 * locally. Connect copies the substance from that source object first, and only then runs the base
 * connection that computes the molar ratio.
 */
#region Using directives

using Sysatro.Edsim.ModLib;

#endregion

namespace Sysatro.Edsim.ModObj
{
  [Description("EV absorption input class (shared 1st-order).")]
  public class XAbsorption : TAbsorption
  {
    public XAbsorption()
      : base()
    {
      // Replaces the local k parameter from the base constructor with a reference to the parameter
      // named k on the source.
      k = new TParameter("k", ExtLocation.Source);
    }

    #region Implementation TObject

    public override void Connect()
    {
      CopySubstance(k.Object, this);
      base.Connect();
    }
    #endregion
  }
}
