/*
 * Adds to a target compartment's amount derivative the fraction fx of the rate R read from a
 * source output, scaled by the ratio MWR found in Connect. It computes no rate of its own and only
 * contributes this derivative.
 */
using System;

using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
  [Source(typeof(TOutput))]
  [Target(typeof(TCompartment))]

  [Description("Transfer class describing unidirectional first order metabolism using metabolized fraction fm as parameter.")]
  public class TExcretion : BTransfer
  {

    [Description("Source elimination rate.")]
    public TVariable R = new TVariable("R", ExtLocation.Source, true);

    [Description("Excreted amount.")]
    public TDifVariable Ay = new TDifVariable("A", ExtLocation.Target, true);

    [Description("Fraction excreted.")]
    public TParameter fx = new TParameter(TQuantity.None.DefUnit, 1.0);

    public TExcretion()
    {
      fx.MaxValue = 1.0;
    }

    public override void Connect()
    {
      CopySubstance(R.Object, this);
      MWR = MolRatio(Ay.Object, R.Object);
    }

    public override void CalcDiff()
    {
      Ay.Delta += R.Value * fx.Value * MWR;
    }

  }

}
