/*
 * Models a sink that pulls amount from its connected source compartment by a first-order rate R =
 * kxy * Ax and adds it to its own amount. Mode picks which of kxy, the clearance CL or the
 * half-life txy the user sets. Final makes the other two read-only, and CalcNorm recomputes them
 * from the chosen one using the source volume Vx. Rate reports R to callers such as the baseline
 * production sum of the source compartment.
 */
using System;

using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    [Description("Sink compartment object."),
    MaxInOut(1, 0),
    Source(typeof(TCompartment)),
    Target(typeof(BTransfer), typeof(BOutput), typeof(BTool), typeof(BEffect), typeof(TSink), typeof(TCompLinked), typeof(TVirtualLinked))]
    public class TSink : TCompLinked
    {
        [Description("Operational mode.")]
        public TOptConstant Mode = new TOptConstant();

        [Description("Amount in connected source compartment.")]
        public TDifVariable Ax = new TDifVariable("A", ExtLocation.Source, true);

        [Description("Volume of connected source compartment.")]
        public TParameter Vx = new TParameter("V", ExtLocation.Source, true, null);

        [Description(" Forward fractional rate constant.")]
        public TParameter kxy = new TParameter(TQuantity.FRate.DefUnit, 0.1);

        [Description("Transport clearance.")]
        public TParameter CL = new TParameter(TQuantity.Flow.DefUnit, 0.1);

        [Description("Forward half-life.")]
        public TParameter txy = new TParameter(TQuantity.Time.DefUnit, ln2 / 0.1);

        [Description("Transport rate.")]
        public TVariable R = new TVariable(TQuantity.Rate.DefUnit, 0, true);

        public TSink()
        {
            Mode.AddOption(0, "Rate");
            Mode.AddOption(1, "Clearance");
            Mode.AddOption(2, "Half-Life");

            // This overrides the true value set by the TCompartment constructor, which runs first.
            C.Observed = false;

            FixedSubstance = false;
        }

        public override void Connect()
        {
            base.Connect();

            MWR = MolRatio(this, Ax.Object);
        }

        public override void Final()
        {
            // Exactly one of the three constants stays editable, chosen by Mode 0, 1 or 2.
            kxy.ReadOnly = !(Mode.Value == 0);
            CL.ReadOnly = !(Mode.Value == 1);
            txy.ReadOnly = !(Mode.Value == 2);
            ConvertParameters(kxy, CL, txy);

            base.Final();
        }

        public override void CalcNorm()
        {
            base.CalcNorm();

            if (!kxy.ReadOnly)
            {
                CL.Value = kxy.Value * Vx.Value;
                txy.Value = ln2 / kxy.Value;
            }
            else if (!CL.ReadOnly)
            {
                // Clearance mode: CL = 0.1 and Vx = 2 give kxy = 0.05 and txy = ln2 / 0.05, about
                // 13.86.
                kxy.Value = CL.Value / Vx.Value;
                txy.Value = ln2 / kxy.Value;
            }
            else if (!txy.ReadOnly)
            {
                kxy.Value = ln2 / txy.Value;
                // Half-life mode derives kxy first, because CL depends on it.
                CL.Value = kxy.Value * Vx.Value;
            }

            // The rate always uses kxy, whichever constant was the input.
            R.Value = kxy.Value * Ax.Value;
        }

        public override void CalcDiff()
        {
            base.CalcDiff();

            Ax.Delta += -R.Value;
            // The source loses R unscaled, while this sink gains R scaled by MWR.
            A.Delta += R.Value * MWR;
        }

        public override double Rate(TObject obj)
        {
            // The same rate is returned whatever object asks for it.
            return R.Value;
        }
    }

    [Description("Sink compartment proxy object (shared rate).")]
    public class XSink : TSink
    {
        public XSink()
        {
            // Replaces the local kxy built by the field initializer with a parameter bound to
            // "kxy" at the source location.
            kxy = new TParameter("kxy", ExtLocation.Source, true);
        }
    }
}
