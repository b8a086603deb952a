using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// CRRT base class.
    /// </summary>
    [Description("CRRT base class.")]
    [NoInstance]
    public class TCRRTBase : TDialysis
    {
        /// <summary>
        /// Hematocrit.
        /// </summary> 
        [Description("Hematocrit.")]
        public TIntVariable Ht = new TIntVariable(TQuantity.Fraction.DefUnit, 0.3);

        /// <summary>
        /// Operational mode of connected compartment.
        /// </summary> 
        [Description("Operational mode of connected compartment.")]
        public TOptConstant PKModex = new TOptConstant("PKMode", ExtLocation.Source);

        /// <summary>
        /// Fraction unbound in connected compartment.
        /// </summary> 
        [Description("Fraction unbound in connected compartment.")]
        public TParameter fux = new TParameter("fu", ExtLocation.Source);

        /// <summary>
        /// Blood flow.
        /// </summary> 
        [Description("Blood flow.")]
        public TEvtConstant Flow = new TEvtConstant(TQuantity.Flow.Units["mL/min"], 0);

        /// <summary>
        /// Blood flow.
        /// </summary> 
        [Description("Blood flow.")]
        public TVariable Qb = new TVariable(TQuantity.Flow.Units["mL/min"], 0, true);

        /// <summary>
        /// Plasma flow.
        /// </summary> 
        [Description("Plasma flow.")]
        public TVariable Qp = new TVariable(TQuantity.Flow.Units["mL/min"], 0, true);

        /// <summary>
        /// Effluent flow.
        /// </summary> 
        [Description("Effluent flow.")]
        public TVariable Qef = new TVariable(TQuantity.Flow.Units["mL/h"], 0, true);

        /// <summary>
        /// Ultrafiltrate flow.
        /// </summary> 
        [Description("Ultrafiltrate flow.")]
        public TIntVariable Quf = new TIntVariable(TQuantity.Flow.Units["mL/h"], 0);

        /// <summary>
        /// Replacement flow.
        /// </summary> 
        [Description("Replacement flow.")]
        public TIntVariable Qrep = new TIntVariable(TQuantity.Flow.Units["mL/h"], 0);

        /// <summary>
        /// Dialysate flow.
        /// </summary> 
        [Description("Dialysate flow.")]
        public TIntVariable Qd = new TIntVariable(TQuantity.Flow.Units["mL/h"], 0);

        /// <summary>
        /// Volume of effluent.
        /// </summary> 
        [Description("Volume of effluent.")]
        public TParameter V = new TParameter(new TUnit(TQuantity.Volume.DefUnit), 0.2);

        /// <summary>
        /// Volume of filter.
        /// </summary> 
        [Description("Volume of filter.")]
        public TParameter Vf = new TParameter(new TUnit(TQuantity.Volume.DefUnit), 0.2);

        /// <summary>
        /// Total volume of connected compartment.
        /// </summary> 
        [Description("Total volume of connected compartment.")]
        public TParameter Vtx = new TParameter(new TUnit(TQuantity.Volume.DefUnit), 1, true);

        /// <summary>
        /// Amount in effluent.
        /// </summary> 
        [Description("Amount in effluent.")]
        public TDifVariable A = new TDifVariable(TQuantity.Amount.DefUnit, 0);

        /// <summary>
        /// Amount in filter.
        /// </summary> 
        [Description("Amount in filter.")]
        public TDifVariable Af = new TDifVariable(TQuantity.Amount.DefUnit, 0);

        /// <summary>
        /// Concentration in effluent.
        /// </summary> 
        [Description("Concentration in effluent.")]
        public TVariable C = new TVariable(TQuantity.Conc.DefUnit, 0, "A", true);

        /// <summary>
        /// Concentration in filter.
        /// </summary> 
        [Description("Concentration in filter.")]
        public TVariable Cf = new TVariable(TQuantity.Conc.DefUnit, 0, "Af", true);

        /// <summary>
        /// Fractional rate constant e → 0.
        /// </summary> 
        [Description("Fractional rate constant e → 0.")]
        public TParameter k = new TParameter(TQuantity.FRate.DefUnit, 0.1, true);

        /// <summary>
        /// Fractional rate constant f → e.
        /// </summary> 
        [Description("Fractional rate constant f → e.")]
        public TParameter kfe = new TParameter(TQuantity.FRate.DefUnit, 0.1, true);

        /// <summary>
        /// Fractional rate constant x → f.
        /// </summary> 
        [Description("Fractional rate constant x → f.")]
        public TParameter kxf = new TParameter(TQuantity.FRate.DefUnit, 0.1, true);

        /// <summary>
        /// Clearance.
        /// </summary> 
        [Description(" Clearance.")]
        public TVariable CL = new TVariable(TQuantity.Flow.DefUnit, 0, true);

        /// <summary>
        /// Create a TCRRTBase object.
        /// </summary>
        public TCRRTBase()
        {
            // These three are excluded from integration, so they hold whatever value is set and
            // are not advanced by the solver.
            Quf.NoInt = true;
            Qrep.NoInt = true;
            Qd.NoInt = true;
        }

        /// <summary>
        /// Set an event with a blood flow.
        /// </summary>
        /// <param name="evt">Event to set</param>
        /// <param name="stdUnit">Standard output units</param>
        public override void SetEvent(TEvent evt, bool stdUnit = true)
        {
            // The event value is taken as a blood flow and stored in Flow before the base class
            // handles the rest of the event.
            Flow.SetValue(evt.Eval, stdUnit);
            base.SetEvent(evt, stdUnit);
        }

        /// <summary>
        /// Get an event with a blood flow.
        /// </summary>
        /// <param name="evt">Event to get</param>
        /// <param name="stdUnit">Standard output units</param>
        public override void GetEvent(TEvent evt, bool stdUnit = true)
        {
            // The mirror of SetEvent: Flow is written into the event value before the base class
            // fills in the rest.
            evt.Eval = Flow.GetValue(stdUnit);
            base.GetEvent(evt, stdUnit);
        }

        /// <summary>
        /// Event on.
        /// </summary>
        public override void EventOn()
        {
            // Flows add up, so overlapping events stack. For example, events of 100 and 50 mL/min
            // that are both on give Qb = 150.
            Qb.Value += Flow.Value;
        }

        /// <summary>
        /// Event off.
        /// </summary>
        public override void EventOff()
        {
            // This undoes exactly what EventOn added, so Qb only returns to its earlier value if
            // Flow has not changed while the event was on.
            Qb.Value -= Flow.Value;
        }

        /// <summary>
        /// Execute the model calculations for each simulation step.
        /// </summary>
        public override void CalcNorm()
        {
            // Effluent is the sum of ultrafiltrate, replacement and dialysate flows. For example,
            // 1000 + 500 + 1500 mL/h gives Qef = 3000 mL/h.
            Qef.Value = Quf.Value + Qrep.Value + Qd.Value;

            // In mode 0 the full compartment volume is used. In any other mode the volume is
            // scaled by the unbound fraction, so fu = 0.2 with Vx = 10 gives Vtx = 2.
            if (PKModex.Value == 0)
                Vtx.Value = Vx.Value;
            else
                Vtx.Value = Vx.Value * fux.Value;

            // Plasma flow is the non-cellular part of blood flow. For example, Qb = 200 mL/min
            // with Ht = 0.3 gives Qp = 140.
            Qp.Value = Qb.Value * (1 - Ht.Value);
            // The effluent volume V must be non-zero. Qef is in mL/h, so k comes out as a per-hour
            // fraction of the effluent amount.
            k.Value = Qef.Value / V.Value;
            // With no blood flow (all events off) the output rate is forced to zero even if
            // effluent still holds drug.
            if (Qb.Value == 0)
                R.Value = 0;
            else
                R.Value = k.Value * A.Value;
            // Amounts are clamped at zero so that integration overshoot cannot produce negative
            // concentrations below.
            if (Af.Value < 0) Af.Value = 0;
            if (A.Value < 0) A.Value = 0;
            // V and Vf must be non-zero here, because the concentrations divide by them.
            C.Value = A.Value / V.Value;
            Cf.Value = Af.Value / Vf.Value;
        }
    }
}
