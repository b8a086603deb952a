/*
 * Computes a sigmoid Emax effect E from the concentration C, using the Hill exponent j and EC50.
 * In Relative mode, Emax is the increase above the baseline E0. In Absolute mode, Emax is the
 * plateau level, so the increase passed on is Emax − E0.
 */
#region Using directives

using Sysatro.Edsim.ModLib;

#endregion

namespace Sysatro.Edsim.ModObj
{
  [Description("Classic Emax model.")]
  public class TSigmoid : TEffect
  {
    [Description("Effect.")]
    public TVariable E = new TVariable(TQuantity.None.DefUnit, 0, "C");
    [Description("Operational mode.")]
    public TOptConstant Mode = new TOptConstant();

    public TSigmoid()
    {
      Mode.AddOption((int)EMode.Relative, "Relative");
      Mode.AddOption((int)EMode.Absolute, "Absolute");

      E.LogDist = false;
      // A symmetric range allows negative effects, for example when Emax is below E0.
      E.MinValue = -E.MaxValue;
      E.Weighting = NumLib.Fitting.EWeighting.OLSA;
    }

    #region Implementation TObject

    public override void CalcNorm()
    {
      if (Mode.Value == (int)EMode.Relative)
      {
        E.Value = CalcE(E0.Value, Emax.Value);
        return;
      }

      E.Value = CalcE(E0.Value, Emax.Value - E0.Value);
    }

    #endregion

    #region Support Routines

    private double CalcE(double E0, double Emax)
    {
      // C^j is computed once and used in both the numerator and the denominator. When C equals
      // EC50, the result is E0 plus half of the given Emax.
      double Cj = System.Math.Pow(C.Value, j.Value);

      return E0 + Emax * Cj / (System.Math.Pow(EC50.Value, j.Value) + Cj);
    }

    #endregion
  }
}
