/*
 * Computes a linear effect from the concentration read from the source object: E0 plus ES times C,
 * capped at Emax. Connect takes the substance from the source and sets the slope unit to the
 * reciprocal of the concentration unit, so that ES times C has no unit.
 */
using System;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
  [Description("Linear effect.")]
  [Source(typeof(IConcentration), typeof(ICovariate), typeof(IMonitor))]
  [Target(typeof(IMonitor), typeof(ICovariate))]
  public class TLinear : BEffect, IMonitor, ICovariate
  {
    [Description("Concentration in attached compartment.")]
    public TVariable C = new TVariable("Cu", ExtLocation.Source);
    [Description("Effect.")]
    public TVariable E = new TVariable(TQuantity.None.DefUnit, 0, "C", true);
    [Description("Slope parameter.")]
    public TParameter ES = new TParameter(TQuantity.None.DefUnit, 1.0, false);
    [Description("Effect in absence of drug.")]
    public TParameter E0 = new TParameter(TQuantity.None.DefUnit, 0, false);
    [Description("Maximum effect.")]
    public TParameter Emax = new TParameter(TQuantity.None.DefUnit, 100.0, false);

    static TLinear()
    {
      // Registers the "Any" quantity that Connect needs when it builds the slope unit.
      TQuantity.Add(new TQuantity("Any", "Any"));
    }

    public TLinear()
    {
      E.Covar = true;
    }

    public override void Connect()
    {
      CopySubstance(C.Object, this);
      // When the source is itself an effect, the variable read from it is "C" instead of "Cu".
      if (C.Object is TEffect)
        C.ExtName = "C";
      // For a concentration unit named "ng/mL" with factor f, ES gets the unit "1/(ng/mL)" with
      // factor 1/f.
      ES.Unit = new TUnit(TQuantity.Quantities["Any"], "1/(" + C.Unit.Name + ")", 1.0 / C.Unit.Factor, C.Unit.IsMolar);
    }

    public override void Final()
    {
      CalcNorm();
    }

    public override void CalcNorm()
    {
      // Example: E0=0, ES=1, C=150, Emax=100 gives min(150, 100) = 100.
      E.Value = Math.Min(E0.Value + ES.Value * C.Value, Emax.Value);
    }
  }
}
