/*
 * Models a gate compartment that fills from its source like a sink. It drains its own amount A
 * into the target compartment's amount Ay at rate kyz * A, but only while the gate state S is
 * nonzero. Events write S: EventOn sets it to Eval and EventOff restores the default S0. SetEvent
 * and GetEvent copy the event timing between a TEvent and the TEvtConstant fields. Mode picks
 * whether kyz or the half-life tyz is the input, and CalcNorm derives the other.
 */
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    [Description("Gate compartment object."),
    MaxInOut(1, 0),
    Source(typeof(TCompartment)),
    Target(typeof(TCompartment), typeof(BTransfer), typeof(BOutput), typeof(BTool), typeof(BEffect), typeof(TInputEV))]
    public class TPortal : TSink
    {
        /// <summary>
        /// Visual toggle helper, built from OnOff and its two toggle values; SetEvent and Reset
        /// pass work to it.
        /// </summary>
        private EvtVis evtVis;

        [Description("On event state toggle.")]
        public TVariable OnOff = new TVariable(TQuantity.None.DefUnit, 0.05, true);

        [Description("On event state toggle value 1.")]
        public TConstant OnOff1 = new TConstant(TQuantity.None.DefUnit, 0.05);

        [Description("On event state toggle value 2.")]
        public TConstant OnOff2 = new TConstant(TQuantity.None.DefUnit, 0.95);

        [Description("Amount in target compartment.")]
        public TDifVariable Ay = new TDifVariable("A", ExtLocation.Target, true);

        [Description("Gate fractional output rate constant (1/h).")]
        public TParameter kyz = new TParameter(TQuantity.FRate.DefUnit, 1);

        [Description("Half-Life.")]
        public TParameter tyz = new TParameter(TQuantity.Time.DefUnit, ln2 / 0.1);

        [Description("Gate transport rate.")]
        public TVariable R0 = new TVariable(TQuantity.Rate.DefUnit, 0, true);

        [Description("Default gate state (0 = off, 1 = on (default)).")]
        public TConstant S0 = new TConstant(TQuantity.None.DefUnit, 1);

        [Description("Current gate state (event controlled).")]
        public TVariable S = new TVariable(TQuantity.None.DefUnit, 1, true);

        [Description("Gate state (0 = off, 1 = on (default).")]
        public TEvtConstant Eval = new TEvtConstant(TQuantity.None.DefUnit, 1, EvtConstantType.Eval);

        [Description("Start time.")]
        public TEvtConstant Tnul = new TEvtConstant(TQuantity.Time.DefUnit, 0, EvtConstantType.Tnul);

        [Description("Gate state duration.")]
        public TEvtConstant Tdur = new TEvtConstant(TQuantity.Time.DefUnit, 1, EvtConstantType.Tdur);

        [Description("Gate state interval.")]
        public TEvtConstant Tint = new TEvtConstant(TQuantity.Time.DefUnit, 24, EvtConstantType.Tint);

        [Description("Number of gate state changes.")]
        public TEvtConstant Nevt = new TEvtConstant(TQuantity.None.DefUnit, 1, EvtConstantType.Nevt);

        public TPortal()
        {
            // The helper is built in the constructor, so it refers to the field instances that
            // exist at construction time.
            evtVis = new EvtVis(OnOff, OnOff1, OnOff2);
        }

        public override void SetEvent(TEvent evt, bool stdUnit = true)
        {
            // The visual state is toggled first, and then each event parameter is stored,
            // converted according to stdUnit.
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
            // The event count is stored as an integer, so any fractional part is dropped.
            evt.Nevt = (int)Nevt.GetValue(stdUnit);
        }

        public override void Connect()
        {
            // The sink base sets up the inflow from the source before the outflow ratio to the
            // target is computed.
            base.Connect();

            MWRi = MolRatio(Ay.Object, this);
        }

        public override void Final()
        {
            // The gate always starts each run in its default state S0.
            S.Vini = S0.Value;
            // Only Mode 2 (Half-Life) makes tyz the input; modes 0 and 1 both make kyz the input.
            kyz.ReadOnly = Mode.Value == 2;
            tyz.ReadOnly = !(Mode.Value == 2);
            // TSink.Final applies its own read-only flags and conversions first; kyz and tyz are
            // converted after it.
            base.Final();
            ConvertParameters(kyz, tyz);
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

            if (!kyz.ReadOnly)
            {
                // The read-only constant is recomputed on every call. For example, kyz = 0.5 gives
                // tyz = ln2 / 0.5, about 1.386.
                tyz.Value = ln2 / kyz.Value;
            }
            else if (!tyz.ReadOnly)
            {
                kyz.Value = ln2 / tyz.Value;
            }

            R0.Value = 0;
            // A gate state of zero stops the outflow entirely. Any nonzero state, not only 1,
            // allows the full rate kyz * A. For example, kyz = 1 and A = 3 give R0 = 3.
            if (S.Value != 0)
            {
                R0.Value = kyz.Value * A.Value;
            }
        }

        public override void CalcDiff()
        {
            // The base step handles the inflow from the source; the gated outflow is added on top.
            base.CalcDiff();

            A.Delta += -R0.Value;
            // Only the gained amount is scaled by MWRi, while the loss from A is not.
            Ay.Delta += R0.Value * MWRi;
        }
    }
}
