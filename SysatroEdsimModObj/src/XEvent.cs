/*
 * Event-driven covariate that switches CoFactor between an active value and the neutral 1.
 * SetEvent and GetEvent copy an event's value, start, duration, interval and count between a
 * TEvent and the TEvtConstant fields, optionally in standard units. An EvtVis helper built over
 * OnOff and its two toggle values tracks the on/off state. EventOn and EventOff set CoFactor and
 * then apply the inherited ExFactor chaining.
 */
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    [Description("Tool class defining an event covariate (e.g. effect of ventilation).")]
    public class XEvent : XCovariate
    {
        [Description("On event state toggle.")]
        public TVariable OnOff = new TVariable(TQuantity.None.DefUnit, 0.05, true);

        [Description("On event state toggle value 1.")]
        public TConstant OnOff1 = new TConstant(TQuantity.None.DefUnit, 0.05, false);

        [Description("On event state toggle value 2.")]
        public TConstant OnOff2 = new TConstant(TQuantity.None.DefUnit, 0.95, false);

        // Covariate dosing event constants
        [Description("Event value (0: not used, > 0: multiplier, 1: typical neutral value (default).")]
        public TEvtConstant Eval = new TEvtConstant(TQuantity.None.DefUnit, 1, EvtConstantType.Eval);

        [Description("Start time.")]
        public TEvtConstant Tnul = new TEvtConstant(TQuantity.Time.DefUnit, 0, EvtConstantType.Tnul);

        [Description("Event duration.")]
        public TEvtConstant Tdur = new TEvtConstant(TQuantity.Time.DefUnit, 1, EvtConstantType.Tdur);

        [Description("Event interval.")]
        public TEvtConstant Tint = new TEvtConstant(TQuantity.Time.DefUnit, 24, EvtConstantType.Tint);

        [Description("Number of events.")]
        public TEvtConstant Nevt = new TEvtConstant(TQuantity.None.DefUnit, 1, EvtConstantType.Nevt);

        [Description("Factor.")]
        public TParameter Factor = new TParameter(TQuantity.None.DefUnit, 1, false);

        public XEvent() : base()
        {
            // The helper is built in the constructor, after the field initializers have created
            // the toggle variables it wraps.
            evtVis = new EvtVis(OnOff, OnOff1, OnOff2);
        }

        public override void SetEvent(TEvent evt, bool stdUnit = true)
        {
            // The toggle state is updated from the incoming event before the timing constants are
            // copied.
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
            // The event count is truncated to an integer when it is written back to the event.
            evt.Nevt = (int)Nevt.GetValue(stdUnit);
        }

        public override void Reset()
        {
            evtVis.Reset();
        }

        public override void EventOn()
        {
            // The active CoFactor starts at Factor; a positive Eval multiplies it, e.g. Factor 1
            // and Eval 0.7 give 0.7, while Eval of 0 or less leaves Factor unchanged.
            CoFactor.Value = Factor.Value;

            if (Eval.Value > 0) // Cumulative threshold
                CoFactor.Value *= Eval.Value;

            // XEvent has no CalcNorm of its own, so this is the XCovariate step that applies
            // ExFactor to the new value.
            base.CalcNorm();
        }

        public override void EventOff()
        {
            CoFactor.Value = 1; // Neutral
            base.CalcNorm();
        }

        private EvtVis evtVis;
    }
}
