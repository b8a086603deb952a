/*
 * Delays the growth inhibition of the base model by passing E through a transit chain. A Transit
 * helper is built with this class's compartment option, delay option, the ttr, ktr and MTT
 * parameters, and the signal array S. Connect and Final run the base step first and then the
 * helper's. CalcDiff feeds the current E into the chain, and CalcNorm sends the last compartment's
 * signal to the target instead of E.
 */
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
  [Description("Delayed tumor growth inhibition drug effect model.")]
  public class ZCytostaticD : ZCytostatic
  {
    private Transit transit;
    [Description("Number of transit compartments.")]
    public TOptConstant Ncomp = new TOptConstant(TQuantity.None.DefUnit, 0, false);
    [Description("Delay parametrization.")]
    public TOptConstant DParm = new TOptConstant(TQuantity.None.DefUnit, 0, false);
    [Description("Transit time.")]
    public TParameter ttr = new TParameter(TQuantity.Time.DefUnit, 1.0, false);
    [Description("Transit rate.")]
    public TParameter ktr = new TParameter(TQuantity.FRate.DefUnit, 1.0, false);
    [Description("Mean Transit time.")]
    public TParameter MTT = new TParameter(TQuantity.Time.DefUnit, 1.0, false);
    [Description("Signal in transit compartment.")]
    protected TDifVariable[] S = new TDifVariable[20];

    public ZCytostaticD()
    {
      // S is an array, so the helper and this class share the same compartment array.
      transit = new Transit(Ncomp, DParm, ttr, ktr, MTT, S);
    }

    public override void Connect()
    {
      base.Connect();
      transit.Connect();
    }

    public override void Final()
    {
      base.Final();
      transit.Final();
    }

    public override void CalcNorm()
    {
      base.CalcNorm();
      // Replaces the Ig value that base.CalcNorm has just set to E with the signal of the last
      // transit compartment.
      Ig.Value = S[transit.N - 1].Value;
    }

    public override void CalcDiff()
    {
      // The inhibition E, as last computed in CalcNorm, drives the chain input.
      transit.CalcDiff(E.Value);
    }
  }
}
