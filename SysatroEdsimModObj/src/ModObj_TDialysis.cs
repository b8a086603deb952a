/*
 * Models dialysis as event-driven elimination outputs. The peritoneal classes add a bag volume to
 * the distribution volume V while an event is on, and exchange substance both ways through a
 * clearance. The hemodialysis classes add extraction ratio times flow to a clearance while on, and
 * eliminate one way only. SetEvent and GetEvent map each event's Eval value onto the bag volume or
 * the flow; EventOn and EventOff change V, Ae or CL, and CalcNorm turns these into the rate R. The
 * P subclasses add a second, parallel transport from a source amount into a separately tracked
 * eliminated amount Acr, summed into the derivatives in CalcDiff.
 */
using System.Runtime.InteropServices;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.NumLib;

namespace Sysatro.Edsim.ModObj {
    //
    // Batch controlled peritoneal dialysis elimination output class.
    //
    [Description("Batch controlled peritoneal dialysis elimination output class.")]
    public class TPeriDialysis : TDialysis {

        [Description("Bag volume.")]
        public TEvtConstant Volume = new TEvtConstant(TQuantity.Volume.DefUnit, 1, EvtConstantType.Eval); //evaluate [L]

        [Description("Optional dose.")]
        public TConstant Dose = new TConstant(TQuantity.Amount.DefUnit, 0, false); //[mmol]

        [Description("Peritoneal clearance.")]
        public TParameter CL = new TParameter(TQuantity.Flow.DefUnit, 0.1, false); //[L/min], [250 mL/min/70 kg]

        [Description("Distribution volume.")]
        public TVariable V = new TVariable(TQuantity.Volume.DefUnit, 0, true); //[L]

        [Description("Forward  fractional rate constant.")]
        public TVariable kxy = new TVariable(TQuantity.FRate.DefUnit, 0, true);

        [Description("Backward fractional rate constant.")]
        public TVariable kyx = new TVariable(TQuantity.FRate.DefUnit, 0, true);

        public override void SetEvent(TEvent evt, bool stdUnit = true) {
            // The event's Eval value is stored as the bag volume before the base class handles the
            // rest of the event.
            Volume.SetValue(evt.Eval, stdUnit);
            base.SetEvent(evt, stdUnit);
        }

        public override void GetEvent(TEvent evt, bool stdUnit = true) {
            // Mirrors SetEvent by writing the current bag volume back into the event's Eval.
            evt.Eval = Volume.GetValue(stdUnit);
            base.GetEvent(evt, stdUnit);
        }

        /// <summary>
        /// Two-way exchange: R = CL/Vx*Ax - CL/V*Ae. For example, CL 0.1 L/min, Vx 10 L, V 2 L, Ax
        /// 50 mmol and Ae 5 mmol give R = 0.5 - 0.25 = 0.25 mmol/min.
        /// </summary>
        public override void CalcNorm() {
            // V stays zero until EventOn adds a bag volume, so this guard avoids dividing by zero
            // and also stops the exchange while no bag is in.
            if (V.Value != 0) {
                kxy.Value = CL.Value / Vx.Value;
                kyx.Value = CL.Value / V.Value;
                R.Value = kxy.Value * Ax.Value - kyx.Value * Ae.Value;
            }
            else {
                R.Value = 0;
            }
        }

        public override void EventOn() {
            // Each bag starts with Dose as its dialysate amount, replacing whatever amount was
            // there before.
            Ae.Value = Dose.Value;
            // V is added to rather than set; EventOff subtracts the same Volume field, so V
            // returns to its prior value only if Volume is unchanged between the two calls.
            V.Value += Volume.Value;
        }

        public override void EventOff() {
            // Draining the bag discards the dialysate amount.
            Ae.Value = 0;
            V.Value -= Volume.Value;
        }

    } //TPeriDialysis

    //
    // Batch controlled peritoneal dialysis elimination output class (compartment and patient).
    //
    [Description("Batch controlled peritoneal dialysis elimination output class (compartment and patient).")]
    [MaxInOut(2, 0)]
    public class TPeriDialysisP : TPeriDialysis {

        /// <summary>
        /// Vxcr and Axcr are looked up by the names V and A at the source location, giving the
        /// volume and amount for the parallel exchange.
        /// </summary>
        [Description("Volume of source compartment.")]
        public TSymbol Vxcr = new TSymbol("V", ExtLocation.Source, true, true);

        [Description("Amount in Source compartment.")]
        public TDifVariable Axcr = new TDifVariable("A", ExtLocation.Source, true, true);

        [Description("Amount eliminated.")]
        public TDifVariable Acr = new TDifVariable(TQuantity.Amount.DefUnit, 0, false);

        [Description("Transport rate.")]
        public TVariable Rcr = new TVariable(TQuantity.Rate.DefUnit, 0, true);

        [Description("Peritoneal clearance.")]
        public TParameter CLcr = new TParameter(TQuantity.Flow.DefUnit, 0.1, false); //[L/min], [250 mL/min/70 kg]

        [Description("Forward  fractional rate constant.")]
        public TVariable kxycr = new TVariable(TQuantity.FRate.DefUnit, 0, true);

        [Description("Backward fractional rate constant.")]
        public TVariable kyxcr = new TVariable(TQuantity.FRate.DefUnit, 0, true);

        /// <summary>
        /// Both objects are created in Connect; obj carries R and Ae, and objcr carries Rcr and
        /// Acr.
        /// </summary>
        protected TObject obj, objcr;

        public override void Connect() {
            base.Substance = null;

            obj = new TObject();
            objcr = new TObject();

            obj.Name = base.Name;
            objcr.Name = base.Name;

            // Each new object takes the substance of its own source amount, so the two exchanges
            // carry different substances even though both objects share this element's name.
            base.CopySubstance(Ax.Object, obj);
            base.CopySubstance(Axcr.Object, objcr);

            Ae.Object = obj;
            Acr.Object = objcr;

            // Acr is shown in mmol and Rcr in µmol/min, rather than in the default units of their
            // quantities.
            Acr.Unit = new TUnit(TQuantity.Amount.Units["mmol"]);

            R.Object = obj;
            Rcr.Object = objcr;

            Rcr.Unit = new TUnit(TQuantity.Rate.Units["µmol/min"]);
        }

        public TPeriDialysisP() {
            Ax.ExtInt = false;
            Vx.ExtInt = false;
        }

        public override void CalcNorm() {
            base.CalcNorm();
            // The guard tests the same V as the base exchange, so both exchanges stop together
            // with no bag in. For example, CLcr 0.1, Vxcr 5, V 2, Axcr 20 and Acr 1 give kxycr
            // 0.02, kyxcr 0.05 and Rcr 0.4 - 0.05 = 0.35.
            if (V.Value != 0) {
                kxycr.Value = CLcr.Value / Vxcr.Value;
                kyxcr.Value = CLcr.Value / V.Value;
                Rcr.Value = kxycr.Value * Axcr.Value - kyxcr.Value * Acr.Value;
            }
            else {
                Rcr.Value = 0;
            }
        }

        public override void CalcDiff() {
            base.CalcDiff();
            // Rcr leaves the source and enters Acr in equal measure, so Axcr + Acr is unchanged by
            // this term; a negative Rcr moves amount back to the source.
            Axcr.Delta += -Rcr.Value;
            Acr.Delta += Rcr.Value;
        }

        public override void EventOff() {
            base.EventOff();
            // Only Acr is cleared here; the base call already clears Ae and removes the bag volume
            // from V.
            Acr.Value = 0;
        }

    } //TPeriDialysisP

    //
    // Flow controlled dialysis elimination output class using extraction ratio Eec as constant.
    //
    [Description("Flow controlled dialysis elimination output class using extraction ratio Eec as constant.")]
    public class THemoDialysis : TDialysis {

        [Description("Dialysis flow.")]
        public TEvtConstant Flow = new TEvtConstant(TQuantity.Flow.DefUnit, 1, EvtConstantType.Eval); //[L/min]

        [Description("Extraction ratio.")]
        public TParameter Eec = new TParameter(TQuantity.None.DefUnit, 1, false);

        [Description("Fractional elimination rate constant.")]
        public TVariable k = new TVariable(TQuantity.FRate.DefUnit, 0, true);

        [Description(" Clearance.")]
        public TVariable CL = new TVariable(TQuantity.Flow.DefUnit, 0, true);

        public THemoDialysis() {
            // Caps the extraction ratio at 1, the whole of the dialysis flow.
            Eec.MaxValue = 1;
        }

        public override void SetEvent(TEvent evt, bool stdUnit = true) {
            Flow.SetValue(evt.Eval, stdUnit);
            base.SetEvent(evt, stdUnit);
        }

        public override void GetEvent(TEvent evt, bool stdUnit = true) {
            evt.Eval = Flow.GetValue(stdUnit);
            base.GetEvent(evt, stdUnit);
        }

        public override void CalcNorm() {
            // CL is zero outside events, so k and R are zero too. For example, Eec 0.8 and Flow
            // 0.2 L/min give CL 0.16; with Vx 40 L, k is 0.004 /min, and with Ax 100 mmol, R is
            // 0.4 mmol/min.
            k.Value = CL.Value / Vx.Value;
            R.Value = k.Value * Ax.Value;
        }

        public override void EventOn() {
            // Overlapping events stack; CL returns to its prior value on EventOff only if Eec and
            // Flow are unchanged in between.
            CL.Value += Eec.Value * Flow.Value;
        }

        public override void EventOff() {
            CL.Value -= Eec.Value * Flow.Value;
        }

    } //THemoDialysis

    //
    // Flow controlled dialysis elimination output class using extraction ratio Eec as constant (compartment and patient).
    //
    [Description("Flow controlled dialysis elimination output class using extraction ratio Eec as constant (compartment and patient).")]
    [MaxInOut(2, 0)]
    public class THemoDialysisP : THemoDialysis {

        [Description("Volume of source compartment.")]
        public TSymbol Vxcr = new TSymbol("V", ExtLocation.Source, true, true);

        [Description("Amount in Source compartment.")]
        public TDifVariable Axcr = new TDifVariable("A", ExtLocation.Source, true, true);

        [Description("Amount eliminated.")]
        public TDifVariable Acr = new TDifVariable(TQuantity.Amount.DefUnit, 0, false);

        [Description("Transport rate.")]
        public TVariable Rcr = new TVariable(TQuantity.Rate.DefUnit, 0, true);

        [Description("Extraction ratio.")]
        public TParameter Eecr = new TParameter(TQuantity.None.DefUnit, 1, false);

        [Description("Fractional elimination rate constant.")]
        public TVariable kcr = new TVariable(TQuantity.FRate.DefUnit, 0, true);

        [Description(" Clearance.")]
        public TVariable CLcr = new TVariable(TQuantity.Flow.DefUnit, 0, true);

        protected TObject obj, objcr;

        public override void Connect() {
            base.Substance = null;

            obj = new TObject();
            objcr = new TObject();

            obj.Name = base.Name;
            objcr.Name = base.Name;

            base.CopySubstance(Ax.Object, obj);
            base.CopySubstance(Axcr.Object, objcr);

            Ae.Object = obj;
            Acr.Object = objcr;

            Acr.Unit = new TUnit(TQuantity.Amount.Units["mmol"]);

            R.Object = obj;
            Rcr.Object = objcr;

            Rcr.Unit = new TUnit(TQuantity.Rate.Units["µmol/min"]);
        }

        public THemoDialysisP() {
            Eecr.MaxValue = 1;
            Ax.ExtInt = false;
            Vx.ExtInt = false;
        }

        public override void CalcNorm() {
            base.CalcNorm();
            // CLcr is built from the same Flow as the base clearance but with its own ratio Eecr,
            // so one flow event drives both eliminations.
            kcr.Value = CLcr.Value / Vxcr.Value;
            Rcr.Value = kcr.Value * Axcr.Value;
        }

        public override void CalcDiff() {
            base.CalcDiff();
            // Moves Rcr from the source amount into Acr, so their sum is unchanged by this term.
            Axcr.Delta += -Rcr.Value;
            Acr.Delta += Rcr.Value;
        }

        public override void EventOn() {
            base.EventOn();
            // Adds the parallel clearance from the same flow, mirrored by the subtraction in
            // EventOff.
            CLcr.Value += Eecr.Value * Flow.Value;
        }

        public override void EventOff() {
            base.EventOff();
            CLcr.Value -= Eecr.Value * Flow.Value;
        }

    } //THemoDialysisP

} //Sysatro.Edsim.ModObj
