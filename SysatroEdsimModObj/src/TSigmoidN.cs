/*
 * Passes the effect E of the base sigmoid model through a chain of up to 20 transit compartments
 * and exposes the delayed result as signal S. Connect fixes the number of compartments in use.
 * Final chooses whether k or MTT is the input. PreSim starts every compartment at E. In each step,
 * CalcNorm derives the dependent rate parameter and the transit rates RT, and CalcDiff then uses
 * RT to add the flows between compartments.
 */
using System;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
  [Description("Classic Emax model with signal delay.")]
  public class TSigmoidN : TSigmoid
  {
    const int Nmax = 20;
    [Description("Signal (delayed effect).")]
    public TVariable S = new TVariable(TQuantity.None.DefUnit, 0, false);
    [Description("Parametrization.")]
    public TOptConstant Parm = new TOptConstant();
    [Description("Forward fractional transit rate constant.")]
    public TParameter k = new TParameter(TQuantity.FRate.DefUnit, 0.1, false);
    [Description("Mean transit time.")]
    public TParameter MTT = new TParameter(TQuantity.Time.DefUnit, 1.0, true);
    [Description("Number of transit compartments.")]
    public TConstant Ncomp = new TConstant(TQuantity.None.DefUnit, 1.0, false);
    [Description("Signal in extra transit compartment.")]
    protected TDifVariable[] ST = new TDifVariable[Nmax];
    [Description("Transit rate from extra transit compartment.")]
    protected TVariable[] RT = new TVariable[Nmax];
    protected int N = Nmax;

    public TSigmoidN()
    {
      Parm.AddOption(0, "Transit rate constant");
      Parm.AddOption(1, "Mean Transit Time (MTT)");
      for (int i = 0; i < Nmax; i++)
      {
        ST[i] = new TDifVariable(TQuantity.None.DefUnit, 0, false);
        RT[i] = new TVariable(TQuantity.None.DefUnit, 0, true);
      }
      Ncomp.MinValue = 0;
      Ncomp.MaxValue = Nmax;
      S.Covar = true;
    }

    public override void Connect()
    {
      base.Connect();
      // Clamps and truncates the compartment count; for example, 25 becomes 20, -3 becomes 0 and
      // 2.7 becomes 2.
      N = Math.Min(Math.Max(0, (int) Ncomp.Value), Nmax);
      // Removes the symbols of the unused compartments, from index N to Nmax-1, from the model.
      Model.RemoveSymbol(ST, (int) N, Nmax - 1);
      Model.RemoveSymbol(RT, (int) N, Nmax - 1);
    }

    public override void Final()
    {
      base.Final();
      // Option 0 makes k the input and MTT derived; option 1 does the reverse.
      k.ReadOnly = (Parm.Value != 0);
      MTT.ReadOnly = (Parm.Value != 1);
      ConvertParameters(k, MTT);
    }

    public override void PreSim()
    {
      // Starting all compartments at E puts the chain in balance, because the inflow k*E equals
      // each outflow k*ST.
      S.Value = S.Vini = E.Value;
      for (int i = 0; i < N; i++)
        ST[i].Value = ST[i].Vini = E.Value;
    }

    public override void CalcNorm()
    {
      base.CalcNorm();
      // With no compartments, S follows E without delay.
      if (N == 0)
        S.Value = E.Value;
      else
        S.Value = ST[N - 1].Value;
      // Uses Ncomp.Value, not the clamped N. Example: Ncomp=3 and MTT=2 give k = 4/2 = 2.
      if (!MTT.ReadOnly)
        k.Value = (Ncomp.Value + 1) / MTT.Value;
      else
        MTT.Value = (Ncomp.Value + 1) / k.Value;
      // RT is computed here and read by CalcDiff, so CalcNorm must run before CalcDiff in each
      // step.
      for (int i = 0; i < N; i++)
        RT[i].Value = k.Value * ST[i].Value;
    }

    public override void CalcDiff()
    {
      if (N > 0)
      {
        // The first compartment receives k*E, and each compartment passes its outflow RT[i] to the
        // next. The outflow of the last compartment leaves the chain.
        ST[0].Delta += k.Value * E.Value;
        for (int i = 0; i < N - 1; i++)
        {
          ST[i].Delta += - RT[i].Value;
          ST[i + 1].Delta += RT[i].Value;
        }
        ST[N - 1].Delta += - RT[N - 1].Value;
      }
    }
  }
}
