/*
 * Computes an incremental recovery value: the rise in an attached concentration above its level at
 * the last event, divided by the dose per body weight. Event(pre) records the baseline and the
 * dose. CalcNorm then updates IVR each time a new peak is reached, so IVR tracks the peak rise
 * since the event. A static constructor registers the "Recovery" quantity, whose two units differ
 * by a factor of 10.
 */
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    [MaxInOut(2, 0)]
    [Description("Tool class for establishing the in vivo incremental recovery.")]
    public class TRecovery : BTool
    {
        [Description("Concentration in attached compartment.")]
        public TVariable C = new TVariable("C", ExtLocation.Source);

        [Description("Patient body weight.")]
        public TVariable Bw = new TVariable("Bw", ExtLocation.Source, true);

        [Description("In Vivo Incremental Recovery.")]
        public TVariable IVR = new TVariable(true);

        static TRecovery()
        {  // add units and their properties
            TQuantity q = new TQuantity("Recovery", "In Vivo Incremental Recovery");
            // The second unit has factor 10 against the first, matching the 10 between litres and
            // decilitres.
            q.Add(new TUnit(q, "[U/L]/[U/kg]", 1), true, false);
            q.Add(new TUnit(q, "[U/dL]/[U/kg]", 10), false, true);
            TQuantity.Add(q);
        }

        public TRecovery()
        {
            IVR.Unit = new TUnit(TQuantity.Quantities["Recovery"].Units["[U/dL]/[U/kg]"]);
            IVR.Unit.IsFixed = true;
        }
        public override void Init()
        {
            if (EventObject == null)
                EventObject = Model.Sys;
        }
        public override void Connect()
        {
            CopySubstance(C.Object, this);
        }

        double Dose = 0, Cmin, Cmax;
        public override void Event(bool pre)
        {
            if (pre)
            {
                if (EventObject != null && EventObject is TInput)
                    Dose = ((TInput)EventObject).Dose.Value;
                // The concentration at the event becomes both the baseline and the starting peak,
                // and IVR restarts at 0.
                Cmin = Cmax = C.Value;
                IVR.Value = 0;
            }
        }

        public override void CalcNorm()
        {
            // Only strictly higher concentrations move the peak, so IVR reflects the highest rise
            // reached; with a zero dose nothing is computed.
            if (Dose > 0 && C.Value > Cmax)
            {
                Cmax = C.Value;
                // Example: Dose 2000, Bw 50 gives 40 per kg; Cmin 0.1 and Cmax 0.9 give IVR =
                // 0.8/40 = 0.02.
                IVR.Value = (Cmax - Cmin) / (Dose / Bw.Value);
            }
        }
    }
}
