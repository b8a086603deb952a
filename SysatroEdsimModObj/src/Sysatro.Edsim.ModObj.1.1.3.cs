
/*
 * Transport that events can switch on and off. SetEvent copies an event's settings into the event
 * constants and GetEvent reads them back. EventOn sets the gate state S to Eval, and EventOff
 * returns it to the default S0. CalcNorm zeroes the inherited rate whenever S is exactly zero.
 */
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
  [Description("TTransport variant that can be switched on/off using events.")]
  public class TGate : TTransport
  {

    [Description("On event state toggle.")]
    public TVariable OnOff = new TVariable(TQuantity.None.DefUnit, 0.05,
      true);
    [Description("On event state toggle value 1.")]
    public TConstant OnOff1 = new TConstant(TQuantity.None.DefUnit, 0.05);
    [Description("On event state toggle value 2.")]
    public TConstant OnOff2 = new TConstant(TQuantity.None.DefUnit, 0.95);
    [Description("Default gate state (0 = off, 1 = on).")]
    public TConstant S0 = new TConstant(TQuantity.None.DefUnit, 1.0, false);
    [Description("Current gate state (event controlled).")]
    public TVariable S = new TVariable(TQuantity.None.DefUnit, 1.0, true);
    [Description("Eval.")]
    public TEvtConstant Eval = new TEvtConstant(TQuantity.None.DefUnit, 1.0,
      EvtConstantType.Eval);
    [Description("Time.")]
    public TEvtConstant Tnul = new TEvtConstant(TQuantity.Time.DefUnit, 0.0,
      EvtConstantType.Tnul);
    [Description("Duration.")]
    public TEvtConstant Tdur = new TEvtConstant(TQuantity.Time.DefUnit, 1.0,
      EvtConstantType.Tdur);
    [Description("Interval.")]
    public TEvtConstant Tint = new TEvtConstant(TQuantity.Time.DefUnit, 24.0,
      EvtConstantType.Tint);
    [Description("Number.")]
    public TEvtConstant Nevt = new TEvtConstant(TQuantity.None.DefUnit, 1.0,
      EvtConstantType.Nevt);

    private EvtVis evtVis;

    public TGate()
    {
      evtVis = new EvtVis(OnOff, OnOff1, OnOff2);
    }

    public override void SetEvent(TEvent evt, bool stdUnit = true)
    {
      // The toggle in evtVis flips before the event's fields are copied; GetEvent reads the fields
      // back without toggling.
      evtVis.ToggleState(evt);
      Eval.SetValue(evt.Eval, stdUnit);
      Tnul.SetValue(evt.Tnul, stdUnit);
      Tdur.SetValue(evt.Tdur, stdUnit);
      Tint.SetValue(evt.Tint, stdUnit);
      Nevt.SetValue(evt.Nevt, stdUnit);
    }

    public override void GetEvent(TEvent evt, bool stdUnit = true)
    {
      evt.Eval = Eval.GetValue(stdUnit);
      evt.Tnul = Tnul.GetValue(stdUnit);
      evt.Tdur = Tdur.GetValue(stdUnit);
      evt.Tint = Tint.GetValue(stdUnit);
      // Nevt is held as a double and truncated here, so 2.7 becomes 2.
      evt.Nevt = (int)Nevt.GetValue(stdUnit);
    }

    public override void Final()
    {
      // Each run starts with S at the default state S0.
      S.Vini = S0.Value;
    }

    public override void Reset()
    {
      evtVis.Reset();
    }

    public override void EventOn()
    {
      S.Value = Eval.Value;
    }

    public override void EventOff()
    {
      S.Value = S0.Value;
    }

    public override void CalcNorm()
    {
      base.CalcNorm();
      // Only an exact zero stops the flow. An S of 0.5 leaves the rate from base.CalcNorm
      // unchanged rather than halving it.
      if (S.Value == 0.0)
        R.Value = 0.0;
    }

  }

}
