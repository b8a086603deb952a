/*
 * Michaelis-Menten transfers between compartments: TEnzymatic computes a saturable rate R from the
 * source amount and volume, and its two subclasses bring in a second, interacting substance.
 * CalcNorm sets the rates and CalcDiff adds them to the amount derivatives, so CalcDiff relies on
 * CalcNorm having run first. The destination's gain is scaled by the ratio MWR taken in Connect.
 * TInhibition lets the interactant's concentration slow R in one of three modes. TCompetition also
 * moves the interactant itself at rate Ri, with the two substances inhibiting each other.
 */
using System;

using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
  [Target(typeof(TCompartment), typeof(XSplitter))]
  [Description("Transfer class for enzymatic transformation of drugs (non-linear equivalent of TMetabolism).")]
  [Source(typeof(TCompartment))]


  public class TEnzymatic : BTransfer
  {

    [Description("Amount in source compartment.")]
    public TDifVariable Ax = new TDifVariable("A", ExtLocation.Source, true);

    [Description("Amount in destination compartment.")]
    public TDifVariable Ay = new TDifVariable("A", ExtLocation.Target, true);

    [Description("Volume in source compartment.")]
    public TParameter Vx = new TParameter("V", ExtLocation.Source, true);

    [Description("Maximal elimination rate constant.")]
    public TParameter Vmax = new TParameter(TQuantity.Rate.DefUnit, 1.0);

    [Description("Michaelis-Menten constant.")]
    public TParameter Km = new TParameter(TQuantity.Conc.DefUnit, 1.0);

    [Description("Transport rate.")]
    public TVariable R = new TVariable(TQuantity.Rate.DefUnit, 0.0, true);

    public override void Connect()
    {
      CopySubstance(Ax.Object, this);
      MWR = MolRatio(Ay.Object, Ax.Object);
    }

    public override void CalcNorm()
    {
      // Km is a concentration, so Km*Vx turns it into an amount and the rate equals Vmax*C/(C+Km)
      // with C = Ax/Vx. Example: Vmax 1, Km 1, Vx 2, Ax 2 gives Vm 1/(2+2) = 0.25 and R 0.5.
      double Vm = Vmax.Value / (Ax.Value + (Km.Value * Vx.Value));
      R.Value = Vm * Ax.Value;
    }

    public override void CalcDiff()
    {
      // Amount leaves the source at R and arrives at the destination scaled by MWR from Connect.
      Ax.Delta += -R.Value;
      Ay.Delta += R.Value * MWR;
    }

    public override double Rate(TObject obj)
    {
      return R.Value;
    }

  }

  [Description("Inhibition interaction model model for enzymatic transformation of drugs.")]

  [MaxInOut(2, 1)]
  [Source(typeof(TCompartment))]
  [Direction(EDirection.Interactive, typeof(TCompartment), true)]

  [Target(typeof(TCompartment))]

  public class TInhibition : TEnzymatic
  {

    [Description("Amount in interactant source compartment.")]
    public TDifVariable Aix = new TDifVariable("A", ExtLocation.Source, true, true);

    [Description("Volume in interactant source compartment.")]
    public TParameter Vix = new TParameter("V", ExtLocation.Source, true, true);

    [Description("Operational mode.")]
    public TOptConstant Mode = new TOptConstant();

    [Description("Operational state.")]
    public TOptConstant State = new TOptConstant();

    [Description("Inhibition constant.")]
    public TParameter Ki = new TParameter(TQuantity.Conc.DefUnit, 1.0);

    protected TObject obj;
    protected TObject obji;

    public TInhibition()
    {
      Ax.ExtInt = false;
      Vx.ExtInt = false;
      Ay.ExtInt = false;
      // Mode.Value selects the branch in CalcNorm. State 0 lets CalcDiff apply the rates, while 1
      // stops all transfer even though the rates are still computed.
      Mode.AddOption(0, "no-interaction");
      Mode.AddOption(1, "competitive");
      Mode.AddOption(2, "non-competitive");
      Mode.AddOption(3, "un-competitive");
      State.AddOption(0, "On");
      State.AddOption(1, "Off");
    }

    public override void Connect()
    {
      base.Connect();
      // After base.Connect, this transfer's own substance is cleared and its parameters are
      // regrouped under two fresh objects sharing its Name. obj carries the substrate's substance
      // with R, Vmax and Km, and obji carries the interactant's substance with Ki.
      this.Substance = null;
      obj = new TObject();
      obji = new TObject();
      obj.Name = Name;
      obji.Name = Name;
      R.Object = obj;
      Vmax.Object = obj;
      Km.Object = obj;
      Ki.Object = obji;
      CopySubstance(Ax.Object, obj);
      CopySubstance(Aix.Object, obji);
    }

    public override void CalcNorm()
    {
      // Mode is truncated to int. A value outside 0 to 3 matches no case and leaves R at its
      // previous value.
      switch ((int)(Mode.Value))
      {

        case 0:
          R.Value = RNone(Vmax.Value, Km.Value, Vx.Value, Ax.Value);
          break;

        case 1:
          R.Value = RComp(Vmax.Value, Km.Value, Vx.Value, Ax.Value,
            Vix.Value, Aix.Value, Ki.Value);
          break;

        case 2:
          R.Value = RNonComp(Vmax.Value, Km.Value, Vx.Value, Ax.Value,
            Vix.Value, Aix.Value, Ki.Value);
          break;

        case 3:
          R.Value = RUnComp(Vmax.Value, Km.Value, Vx.Value, Ax.Value,
            Vix.Value, Aix.Value, Ki.Value);
          break;

      }

    }

    public override void CalcDiff()
    {
      if (State.Value == 0)
      {
        base.CalcDiff();
      }
    }

    protected double RNone(double Vmax, double Km, double V, double A)
    {
      return (Vmax / (A + (Km * V))) * A;
    }

    /// <summary>
    /// The inhibited forms scale part of the denominator by 1 + Ci/Ki, with Ci = Ai/Vi. Example:
    /// Vmax 1, Km 1, V 2, A 2, Ai 2, Vi 1, Ki 2 give a factor of 2. Competitive then gives 2/(2+4)
    /// ≈ 0.33, non-competitive 2/8 = 0.25 and un-competitive 2/(4+2) ≈ 0.33, against 0.5 with no
    /// interaction.
    /// </summary>
    protected double RComp(double Vmax, double Km, double V, double A,
      double Vi, double Ai, double Ki)
    {
      return (Vmax / (A + ((Km * V) * (1.0 + (Ai / (Ki * Vi)))))) * A;
    }

    protected double RNonComp(double Vmax, double Km, double V, double A,
      double Vi, double Ai, double Ki)
    {
      return (Vmax / ((A + (Km * V)) * (1.0 + (Ai / (Ki * Vi))))) * A;
    }

    protected double RUnComp(double Vmax, double Km, double V, double A,
      double Vi, double Ai, double Ki)
    {
      return (Vmax / ((A * (1.0 + (Ai / (Ki * Vi)))) + (Km * V))) * A;
    }

    public override double Rate(TObject obj)
    {
      // The interactant only inhibits here and is not moved, so its rate is reported as zero.
      if (obj.Interactant) return 0.0;
      return R.Value;
    }

  }

  [Description("Competitive interaction model model for enzymatic transformation of drugs.")]

  [MaxInOut(2, 2)]
  [Direction(EDirection.Interactive)]

  public class TCompetition : TInhibition
  {

    [Description("Amount in interactant destination compartment.")]
    public TDifVariable Aiy = new TDifVariable("A", ExtLocation.Target, true, true);

    [Description("Maximal elimination rate constant inhibitor.")]
    public TParameter Vimax = new TParameter(TQuantity.Rate.DefUnit, 1.0);

    [Description("Transport rate inhibitor.")]
    public TVariable Ri = new TVariable(TQuantity.Rate.DefUnit, 0.0, true);

    public override void Connect()
    {
      base.Connect();
      Ri.Object = obji;
      Vimax.Object = obji;
      // MWRi plays the role of MWR for the interactant's own transfer from Aix to Aiy.
      MWRi = MolRatio(Aiy.Object, Aix.Object);
    }

    public override void CalcNorm()
    {
      // base.CalcNorm sets R, and the switch then computes Ri with the roles swapped. The
      // interactant becomes the substrate with Ki as its Michaelis constant, and the original
      // substrate inhibits it with Km as the inhibition constant, so each substance slows the
      // other.
      base.CalcNorm();
      switch ((int)(Mode.Value))
      {

        case 0:
          Ri.Value = RNone(Vimax.Value, Ki.Value, Vix.Value, Aix.Value);
          break;

        case 1:
          Ri.Value = RComp(Vimax.Value, Ki.Value, Vix.Value, Aix.Value,
            Vx.Value, Ax.Value, Km.Value);
          break;

        case 2:
          Ri.Value = RNonComp(Vimax.Value, Ki.Value, Vix.Value, Aix.Value,
            Vx.Value, Ax.Value, Km.Value);
          break;

        case 3:
          Ri.Value = RUnComp(Vimax.Value, Ki.Value, Vix.Value, Aix.Value,
            Vx.Value, Ax.Value, Km.Value);
          break;

      }

    }

    public override void CalcDiff()
    {
      if (State.Value == 0)
      {
        // base.CalcDiff repeats the State check and moves the substrate; the interactant's own
        // transfer is added after it.
        base.CalcDiff();
        Aix.Delta += -Ri.Value;
        Aiy.Delta += Ri.Value * MWRi;
      }
    }

    public override double Rate(TObject obj)
    {
      if (obj.Interactant)
        return Ri.Value;
      else
        return R.Value;
    }

  }

}
