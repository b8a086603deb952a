using System;
using System.Collections.Generic;
using System.Linq;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PolExp;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Closed-form model of up to four compartments: each of its own dose events becomes a PolyExp
    /// in polyList, and C, C1..C4 are their summed concentrations.
    /// </summary>
    [Description("Tool class representing a polyexponential model.")]
    public class TPolyExp : BTool
    {
        [Description("Automatic initialization of the polyexponential model.")]
        public TOptConstant AutoInit = new TOptConstant(TQuantity.None.DefUnit, 0, false);
        [Description("Number of compartments.")]
        public TOptConstant Nc = new TOptConstant(TQuantity.None.DefUnit, 1, false);
        [Description("Route of administration.")]
        public TOptConstant Roa = new TOptConstant(TQuantity.None.DefUnit, 0, false);

        [Description("Elimination rate constant of the central compartment.")]
        public TParameter k10 = new TParameter(TQuantity.FRate.DefUnit, 0.1, false);
        [Description("Transfer rate constant from compartment 1 to 2.")]
        public TParameter k12 = new TParameter(TQuantity.FRate.DefUnit, 0, false);
        [Description("Transfer rate constant from compartment 2 to 1.")]
        public TParameter k21 = new TParameter(TQuantity.FRate.DefUnit, 0, false);
        [Description("Transfer rate constant from compartment 1 to 3.")]
        public TParameter k13 = new TParameter(TQuantity.FRate.DefUnit, 0, false);
        [Description("Transfer rate constant from compartment 3 to 1.")]
        public TParameter k31 = new TParameter(TQuantity.FRate.DefUnit, 0, false);
        [Description("Transfer rate constant from compartment 1 to 4.")]
        public TParameter k14 = new TParameter(TQuantity.FRate.DefUnit, 0, false);
        [Description("Transfer rate constant from compartment 4 to 1.")]
        public TParameter k41 = new TParameter(TQuantity.FRate.DefUnit, 0, false);
        [Description("Volume of the central compartment.")]
        public TParameter V1 = new TParameter(TQuantity.Volume.DefUnit, 1, false);
        [Description("Volume of compartment 2.")]
        public TParameter V2 = new TParameter(TQuantity.Volume.DefUnit, 1, true);
        [Description("Volume of compartment 3.")]
        public TParameter V3 = new TParameter(TQuantity.Volume.DefUnit, 1, true);
        [Description("Volume of compartment 4.")]
        public TParameter V4 = new TParameter(TQuantity.Volume.DefUnit, 1, true);
        [Description("Fraction unbound in the central compartment.")]
        public TParameter fu1 = new TParameter(TQuantity.Fraction.DefUnit, 1, false);

        [Description("Dose.")]
        public TEvtConstant Dose = new TEvtConstant(TQuantity.Amount.DefUnit, 1, EvtConstantType.Eval);
        [Description("Start time.")]
        public TEvtConstant Tnul = new TEvtConstant(TQuantity.Time.DefUnit, 0, EvtConstantType.Tnul);
        [Description("Infusion duration.")]
        public TEvtConstant Tdur = new TEvtConstant(TQuantity.Time.DefUnit, 0, EvtConstantType.Tdur);
        [Description("Dosing interval.")]
        public TEvtConstant Tint = new TEvtConstant(TQuantity.Time.DefUnit, 24, EvtConstantType.Tint);
        [Description("Number of dosages.")]
        public TEvtConstant Ndos = new TEvtConstant(TQuantity.None.DefUnit, 1, EvtConstantType.Nevt);

        [Description("Unbound concentration in the central compartment.")]
        public TVariable C = new TVariable(TQuantity.Conc.DefUnit, 0, true);
        [Description("Concentration in compartment 1.")]
        public TVariable C1 = new TVariable(TQuantity.Conc.DefUnit, 0, true);
        [Description("Concentration in compartment 2.")]
        public TVariable C2 = new TVariable(TQuantity.Conc.DefUnit, 0, true);
        [Description("Concentration in compartment 3.")]
        public TVariable C3 = new TVariable(TQuantity.Conc.DefUnit, 0, true);
        [Description("Concentration in compartment 4.")]
        public TVariable C4 = new TVariable(TQuantity.Conc.DefUnit, 0, true);

        protected List<PolyExp> polyList = new List<PolyExp>();

        public TPolyExp()
        {
            AutoInit.AddOption(0, "No");
            AutoInit.AddOption(1, "Yes");
            // Nc offers 1 to 4, one option per concentration output C1..C4.
            for (int i = 1; i <= 4; i++)
                Nc.AddOption(i, i.ToString());
            Roa.AddOption(0, "Fixed");
            // The option values are the ERoa values, so Roa.Value compares directly with
            // (int)ERoa.IN and (int)ERoa.IF.
            Roa.AddOption((int)ERoa.IN, "Injection");
            Roa.AddOption((int)ERoa.IF, "Infusion");
            // fu1 is a fraction, so it is capped at 1.
            fu1.MaxValue = 1;
            C.Observed = true;
        }

        public override void SetEvent(TEvent evt, bool stdUnit = true)
        {
            Dose.SetValue(evt.Eval, stdUnit);
            Tnul.SetValue(evt.Tnul, stdUnit);
            Tdur.SetValue(evt.Tdur, stdUnit);
            Tint.SetValue(evt.Tint, stdUnit);
            Ndos.SetValue(evt.Nevt, stdUnit);
        }

        public override void GetEvent(TEvent evt, bool stdUnit = true)
        {
            evt.Eval = Dose.GetValue(stdUnit);
            evt.Tnul = Tnul.GetValue(stdUnit);
            evt.Tdur = Tdur.GetValue(stdUnit);
            evt.Tint = Tint.GetValue(stdUnit);
            // Nevt is an int, so a fractional Ndos is truncated, e.g. 2.7 becomes 2.
            evt.Nevt = (int)Ndos.GetValue(stdUnit);
        }

        public override void Final()
        {
            // With AutoInit the parameters are taken from the compartment model around it.
            PolyExp pe = AutoInit.Value == 1 ? PolCnv.MakePolyExp(Model) : null;
            // pe stays null when AutoInit is off or no model could be built; the typed parameters
            // are then used as they are.
            if (pe != null)
            {
                Nc.Value = pe.Nc;
                k10.Value = pe.k10; V1.Value = pe.V1;
                k12.Value = pe.k12; k21.Value = pe.k21;
                k13.Value = pe.k13; k31.Value = pe.k31;
                k14.Value = pe.k14; k41.Value = pe.k41;
            }
            // This runs after AutoInit may have changed Nc. Rate constants of compartments beyond
            // Nc are locked, e.g. with Nc = 2, k13, k31, k14 and k41 become read-only.
            k12.ReadOnly = k21.ReadOnly = Nc.Value < 2;
            k13.ReadOnly = k31.ReadOnly = Nc.Value < 3;
            k14.ReadOnly = k41.ReadOnly = Nc.Value < 4;
            BuildPolyList();
        }

        public override void PreSim()
        {
            // Parameters may have changed since Final (sliders, fitting).
            BuildPolyList();
        }

        /// <summary>
        /// The doses enter through polyList; the event only stops the simulator at the dose.
        /// </summary>
        public override void EventOn() { }

        public override void CalcNorm()
        {
            double t = Sys.Tsim.Value;
            // Each dose event has its own PolyExp, and their concentrations are added; the true
            // flag selects the unbound central concentration.
            C.Value = polyList.Sum(pe => pe.Conc(t, 0, 1, true));
            C1.Value = polyList.Sum(pe => pe.Conc(t, 0, 1, false));
            // Compartments beyond Nc report 0 and are never evaluated.
            C2.Value = Nc.Value < 2 ? 0 : polyList.Sum(pe => pe.Conc(t, 0, 2, false));
            C3.Value = Nc.Value < 3 ? 0 : polyList.Sum(pe => pe.Conc(t, 0, 3, false));
            C4.Value = Nc.Value < 4 ? 0 : polyList.Sum(pe => pe.Conc(t, 0, 4, false));
        }

        void BuildPolyList()
        {
            // The list is rebuilt from scratch so that removed, excluded or edited events leave
            // nothing behind.
            polyList.Clear();
            foreach (TEvent evt in Events.Where(e => !e.Exclude))
            {
                // Ndos is at least 1, so a count of 0 still gives one dose. With Roa set to
                // Infusion and Tdur = 0, the route still falls back to injection.
                var pe = new PolyExp
                {
                    Nc = (int)Nc.Value, V1 = V1.Value, fu1 = fu1.Value, k10 = k10.Value,
                    k12 = k12.Value, k21 = k21.Value, k13 = k13.Value, k31 = k31.Value, k14 = k14.Value, k41 = k41.Value,
                    Dose = evt.Eval, Tnul = evt.Tnul, Tinf = evt.Tdur, Tint = evt.Tint, Ndos = Math.Max(1, evt.Nevt),
                    // "Fixed" takes the route from the dose: an infusion when it has a duration.
                    Roa = Roa.Value == (int)ERoa.IN || evt.Tdur == 0 ? ERoa.IN : ERoa.IF
                };
                pe.UpdateModel();
                // Every event overwrites V2..V4, so the last event's values remain; with no events
                // they keep their previous values.
                V2.Value = pe.V2; V3.Value = pe.V3; V4.Value = pe.V4;
                polyList.Add(pe);
            }
        }
    }
}
