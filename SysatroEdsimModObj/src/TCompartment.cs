/*
 * Holds one compartment's amount A, volume V and the concentrations derived from them. Connect and
 * PreSim set a starting amount from the initial concentration C0 or the baseline concentration Cb.
 * A peripheral compartment copies both of these from the nearest non-peripheral compartment
 * upstream. When a baseline is set, PreSim sums the outgoing rates of the linked targets at the
 * baseline amount. It stores that sum in P, and CalcDiff adds P back to A every step.
 */
using System.Collections.Generic;
using System.Linq;

using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    [Description("Standard compartment object (defines A, V, C)."),
    MaxInOut(0, 0),
    Source(typeof(BTransfer), typeof(BInput), typeof(TPortal)),
    Target(typeof(BTransfer), typeof(BOutput), typeof(BTool), typeof(BEffect), typeof(TCompLinked), typeof(TVirtualLinked))]

    public class TCompartment : BCompartment, IAmountVolume, IAmount, IConcentration
    {
        public bool IsPeripheral { get; set; }

        [Description("Amount in compartment.")]
        public TDifVariable A = new TDifVariable(TQuantity.Amount.DefUnit, 0, false);

        [Description("Volume of distribution.")]
        public TParameter V = new TParameter(new TUnit(TQuantity.Volume.DefUnit), 1);

        [Description("Fraction unbound.")]
        public TParameter fu = new TParameter(TQuantity.Fraction.DefUnit, 1);

        [Description("Initial concentration.")]
        public TParameter C0 = new TParameter(TQuantity.Conc.DefUnit, 0);

        [Description("Baseline concentration.")]
        public TParameter Cb = new TParameter(TQuantity.Conc.DefUnit, 0);

        [Description("Concentration.")]
        public TVariable C = new TVariable(TQuantity.Conc.DefUnit, 0, "A", true);

        [Description("Unbound concentration.")]
        public TVariable Cu = new TVariable(TQuantity.Conc.DefUnit, 0, "A", true);

        [Description("Baseline production rate.")]
        public TVariable P = new TVariable(TQuantity.Rate.DefUnit, 0, false);

        public TCompartment()
        {
            IsPeripheral = false;

            C.Observed = true;
            A.DetectPeak = true;

            // Fraction unbound is capped at 1.
            fu.MaxValue = 1;
            FixedSubstance = false;
        }

        public override void Init()
        {
            // Only compartments whose name ends in "1", such as "X1", get steady-state detection
            // on A.
            bool ss = this.Name.EndsWith("1");
            A.DetectSS = ss;
        }

        public override void Connect()
        {
            // A zero volume is replaced by 1 so that the C = A / V step in CalcNorm never divides
            // by zero.
            if (V.Value == 0)
                V.Value = 1;

            if (IsPeripheral)
            {
                var comp = SourceComp(this);
                // With no non-peripheral compartment upstream, C0 and Cb keep their own values and
                // no initial amount is set here.
                if (comp == null)
                    return;

                C0.Value = comp.C0.Value;
                Cb.Value = comp.Cb.Value;
            }

            if (C0.Value > 0 || Cb.Value > 0)
                InitialAmount();
        }

        public override void PreSim()
        {
            // A fitted C0 of zero is replaced by the member small, so that it starts at a nonzero
            // value.
            if (C0.Fitted && C0.Value == 0)
                C0.Value = small;

            if (Cb.Value > 0)
            {
                // Order matters: P is computed while A holds the baseline amount, and only after
                // that does InitialAmount overwrite A with C0 * V.
                BaselineAmount();
                BaseLineProduction();
            }

            if (C0.Value > 0 || Cb.Value > 0)
                InitialAmount();
        }

        public override void CalcNorm()
        {
            // Example: A = 10 and V = 5 give C = 2; with fu = 0.2, Cu = 0.4.
            C.Value = A.Value / V.Value;
            Cu.Value = fu.Value * C.Value;
        }

        public override void CalcDiff()
        {
            A.Delta += P.Value;
        }

        private void InitialAmount()
        {
            // C0 takes priority over Cb. For example, C0 = 2 and V = 5 give A = 10 whatever Cb is.
            if(C0.Value > 0)
                A.Value = C0.Value * V.Value;
            else
                A.Value = Cb.Value * V.Value;

            CalcNorm();
        }

        private void BaselineAmount()
        {
            A.Value = Cb.Value * V.Value;
            CalcNorm();
        }

        private void BaseLineProduction()
        {
            P.Value = 0;
            // Only outgoing links count here, to compartments, outputs or transfers whose
            // direction is not Source.
            List<Link> links = Model.Links.Where(lnk => lnk.source == this && lnk.target.Direction != EDirection.Source
                && (lnk.target is BCompartment || lnk.target is BOutput || lnk.target is BTransfer)).ToList();
            foreach (Link lnk in links)
            {
                // Each target is refreshed before its rate is read, so that the rate reflects this
                // compartment's current amount.
                lnk.target.CalcNorm();
                lnk.target.CalcDiff();
                P.Value += lnk.target.Rate(this);
            }
        }

        private TCompartment SourceComp(TObject obj)
        {
            // Follows the first incoming link from a compartment or transfer. It recurses upstream
            // past peripheral compartments and transfers until it reaches a non-peripheral
            // TCompartment, and returns null when the chain ends.
            var link = obj.Model.Links.Where(lnk => lnk.target == obj && (lnk.source is BCompartment || lnk.source is BTransfer)).FirstOrDefault();
            if (link != null)
            {
                if (link.source is TCompartment)
                {
                    var comp = link.source as TCompartment;
                    if (!comp.IsPeripheral)
                        return comp;
                }
                return SourceComp(link.source);
            }
            return null;
        }
    }
}
