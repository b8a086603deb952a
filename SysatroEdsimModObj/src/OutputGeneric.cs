/*
 * Defines outputs that take an amount out of a source compartment at rate R. TOutput books R each
 * step as a loss from the source amount Ax and a gain in the eliminated amount Ae, so the two
 * changes cancel. TElimination computes R as k*Ax. Its Mode decides which of rate constant,
 * clearance or half-life is entered, and CalcNorm derives the other two from it. XElimination
 * handles a second source amount, AAx, and reports each source's share separately. TDialysis adds
 * event timing whose values pass to and from TEvent objects, and its Rate reports zero.
 */
using System;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;

namespace Sysatro.Edsim.ModObj {
//=== Generic Output Class ===================================================

[TargetAttribute(typeof(BTool))]
[SourceAttribute(typeof(TCompartment))]
[DescriptionAttribute("Elimination output base class. You cannot create TElimination objects.")]
[NoInstance]
public class TOutput : BOutput, IRate {

  public override void Connect()
  {
    // Gives this output the substance settings of the source compartment it is attached to.
    CopySubstance(Ax.Object, this);
  }

  public override void CalcDiff()
  {
    // Equal and opposite deltas keep Ax+Ae constant.
    Ax.Delta += -R.Value;
    Ae.Delta += +R.Value;
  }

  public override double Rate(TObject obj) { 
    return R.Value; 
  }

  [DescriptionAttribute("Volume of source compartment.")]
  public TSymbol Vx = new TSymbol("V", ExtLocation.Source, true);

  [DescriptionAttribute("Amount in Source compartment.")]
  public TDifVariable Ax = new TDifVariable("A", ExtLocation.Source, true);

  [DescriptionAttribute("Amount eliminated.")]
  public TDifVariable Ae = new TDifVariable(TQuantity.Amount.DefUnit, 0);

  [DescriptionAttribute("Transport rate.")]
  public TVariable R = new TVariable(TQuantity.Rate.DefUnit, 0, true);  

}

//=== 1st Order Elimination ==================================================

[SourceAttribute(typeof(TCompartment))]
[TargetAttribute(typeof(BTool), typeof(TMetabolism), typeof(TExcretion))]
[DescriptionAttribute("Generic elimination output class (1st-order).")]
public class TElimination : TOutput {

  [DescriptionAttribute("Operational mode.")]
  public TOptConstant Mode = new TOptConstant();

  [DescriptionAttribute("Fractional elimination rate constant.")]
  public TParameter k = new TParameter(TQuantity.FRate.DefUnit, 1/10.0, false);

  [DescriptionAttribute("Clearance.")]
  public TParameter CL = new TParameter(new TUnit(TQuantity.Flow.DefUnit), 1/10.0, true);

  [DescriptionAttribute("Half-Life.")]
  public TParameter th = new TParameter(TQuantity.Time.DefUnit, ln2/(1/10.0), true);

  public TElimination()
  {
    Mode.AddOption(0, "Rate");
    Mode.AddOption(1, "Clearance");
    Mode.AddOption(2, "Half-Life");
  }

  public override void Final()
  {
    // Mode 0, 1 and 2 leave exactly one of k, CL and th editable.
    k.ReadOnly =  !(Mode.Value == 0);
    CL.ReadOnly = !(Mode.Value == 1);
    th.ReadOnly = !(Mode.Value == 2);
    ConvertParameters(new TParameter[] {k, CL, th});
  }

  public override void CalcNorm()
  {
    // The editable parameter drives the others. For example, k=0.1 and Vx=5 give CL=0.5 and
    // th=ln2/0.1≈6.93.
    if(!k.ReadOnly) {
        CL.Value = k.Value * Vx.Value;
        th.Value = ln2/k.Value;
    }
    else if (!CL.ReadOnly) {
        k.Value = CL.Value / Vx.Value;
        th.Value = ln2/k.Value;
    }
    else if (!th.ReadOnly) {
        k.Value = ln2 / th.Value;
        CL.Value = k.Value * Vx.Value;
    }
    // First-order loss, proportional to the current source amount.
    R.Value = k.Value*Ax.Value;
  }
}

//=== Merged 1st Order Elimination ==================================================

[DescriptionAttribute("Merged elimination output class (1st-order).")]
[MaxInOut(2,0)]
public class XElimination : TElimination {
    
  [DescriptionAttribute("Amount in auxilliary source compartment.")]
  public TDifVariable AAx = new TDifVariable("A", ExtLocation.Source, true, true);

  /// <summary>
  /// Rx and RRx are set in CalcNorm and used in CalcDiff and Rate. CalcNorm must therefore run
  /// before either of them within a step.
  /// </summary>
  protected double Rx, RRx;

  public override void CalcNorm()
  {
    // The base call derives k, CL and th. Its R is then replaced by the two-source sum.
    base.CalcNorm();
    Rx = k.Value*Ax.Value; // normal input
    RRx = k.Value*AAx.Value; // 'merged' extra input
    R.Value = Rx + RRx; // total metabolism rate
  }

  public override void CalcDiff()
  {
    // The base CalcDiff is not called, so Ax loses only its own share Rx rather than the total R.
    Ax.Delta  += -Rx; // normal metabolism
    AAx.Delta += -RRx; // extra metabolism
    Ae.Delta += +R.Value; // total metabolism
  }

  public override double Rate(TObject obj)
  { 
    // Objects flagged as interactants see only the share from AAx. All others see the share from
    // Ax.
    if (obj.Interactant) {
      return RRx; // 'merged' extra interaction info
    }
    else {
      return Rx; // normal interaction info
    }
  }

}

//=== Dialysis =============================================================

[TargetAttribute(typeof(BTool))]
[DescriptionAttribute("Dialysis elimination output base class. You cannot create TDialysis objects.")]
[NoInstance]
[SourceAttribute(typeof(TCompartment), typeof(BPatient))]
public class TDialysis : TOutput {

  /// <summary>
  /// Built over OnOff and its two constants in the constructor. SetEvent and Reset delegate to it.
  /// </summary>
  private EvtVis evtVis;

  [DescriptionAttribute("On event state toggle.")]
  public TVariable OnOff = new TVariable(TQuantity.None.DefUnit, 0.05, true);
  
  [DescriptionAttribute("On event state toggle value 1.")]
  public TConstant OnOff1 = new TConstant(TQuantity.None.DefUnit, 0.05, false);
  
  [DescriptionAttribute("On event state toggle value 2.")]
  public TConstant OnOff2 = new TConstant(TQuantity.None.DefUnit, 0.95, false);

  [DescriptionAttribute("Start time.")]
  public TEvtConstant Tnul = new TEvtConstant(TQuantity.Time.DefUnit, 0.0, EvtConstantType.Tnul);

  [DescriptionAttribute("Dialysis duration.")]
  public TEvtConstant Tdur = new TEvtConstant(TQuantity.Time.DefUnit, 1.0, EvtConstantType.Tdur);

  [DescriptionAttribute("Dialysis interval.")]
  public TEvtConstant Tint = new TEvtConstant(TQuantity.Time.DefUnit, 24.0, EvtConstantType.Tint);

  [DescriptionAttribute("Number of dialyses.")]
  public TEvtConstant Nevt = new TEvtConstant(TQuantity.None.DefUnit, 1, EvtConstantType.Nevt);

  public TDialysis() : base()
  {
    evtVis = new EvtVis(OnOff, OnOff1, OnOff2);
  }

  public override void SetEvent(TEvent evt, bool stdUnit = true)
  {
    // The event is handed to evtVis before its timing values are copied into the constants.
    evtVis.ToggleState(evt);
    Tnul.SetValue(evt.Tnul, stdUnit);
    Tdur.SetValue(evt.Tdur, stdUnit);
    Tint.SetValue(evt.Tint, stdUnit);
    Nevt.SetValue(evt.Nevt, stdUnit);
  }

  public override void GetEvent(TEvent evt, bool stdUnit = true)
  {
    evt.Tnul = Tnul.GetValue(stdUnit);
    evt.Tdur = Tdur.GetValue(stdUnit);
    evt.Tint = Tint.GetValue(stdUnit);
    // The count is cast to int, so any fractional part is truncated.
    evt.Nevt = (int)Nevt.GetValue(stdUnit);
  }

  public override void Reset()
  {
    evtVis.Reset();
  }

  public override double Rate(TObject obj) 
  { 
    // Always reports zero, whatever the object asking.
    return 0; 
  }

}

}
