/*
 * Extends the polyexponential model with exposure outputs: average concentration and area under
 * the curve, each for the current interval and cumulatively. Connect derives their units from C1.
 * Final gathers the sorted, distinct dose times of all polyexponential terms. CalcNorm sums each
 * term's integral up to the simulation time using those times, so Final must run before CalcNorm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.NumLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.PatLib;
using Sysatro.Edsim.PolExp;
using Sysatro.Edsim.MatLib;

namespace Sysatro.Edsim.ModObj
{
    [Description("Tool class representing an extended polyexponential model (Auc, Ave).")]
    public class TPolyAuc : TPolyExp
    {
        [Description("Average plasma concentration.")]
        public TVariable AVE =  new TVariable(TQuantity.Conc.DefUnit, 0, true);
        [Description("Average plasma concentration (cumulative).")]
        public TVariable AVEC = new TVariable(TQuantity.Conc.DefUnit, 0, true);
        [Description("Area under the plasma curve.")]
        public TVariable AUC = new TVariable(TQuantity.Auc.DefUnit, 0, true);
        [Description("Cumulative area under the plasma curve (cumulative).")]
        public TVariable AUCC = new TVariable(TQuantity.Auc.DefUnit, 0, true);

        public override void Connect()
        {
            AVE.Unit = new TUnit(C1.Unit);
            // The AUC unit is the concentration unit times hours with the same factor, so a C1
            // unit named mg/L gives mg/L.h.
            AUC.Unit = new TUnit(TQuantity.Auc, C1.Unit.Name + ".h", C1.Unit.Factor);
            AVEC.Unit = new TUnit(AVE.Unit);
            AUCC.Unit = new TUnit(AUC.Unit);
        }

        public override void Final()
        {
            base.Final();
            times = EventTimes(polyList);
        }

        public override void CalcNorm()
        {
            base.CalcNorm();

            // The outputs are reset here because each term's integral is added to them below.
            AVE.Value = AVEC.Value = 0;
            AUC.Value = AUCC.Value = 0;

            foreach (PolyExp pe in polyList)
            {
                // Only observed outputs are integrated; an unobserved output stays at zero. AUCC is
                // also integrated for AVEC, which is derived from it.
                if (AVE.Observed)
                    AVE.Value += pe.Auc(Sys.Tsim.Value, N: 0, all: false, idx: 1, free: false, Tsta: 0, times: times, ave: true);
                if (AUC.Observed)
                    AUC.Value += pe.Auc(Sys.Tsim.Value, N: 0, all: false, idx: 1, free: false, Tsta: 0, times: times, ave: false);
                if (AUCC.Observed || AVEC.Observed)
                    AUCC.Value += pe.Auc(Sys.Tsim.Value, N: 0, all: true, idx: 1, free: false, Tsta: 0, times: times, ave: false);
            }

            // The cumulative average is the cumulative area divided by elapsed time, e.g. 120 over
            // 24 h gives 5. At time zero the current concentration is used instead, avoiding a
            // division by zero.
            if (Sys.Tsim.Value > 0)
                AVEC.Value = AUCC.Value / Sys.Tsim.Value;
            else
                AVEC.Value = C1.Value;

            // The interval outputs are scaled by fu1 only after all terms are summed.
            AUC.Value = fu1.Value * AUC.Value;
            AVE.Value = fu1.Value * AVE.Value;
        }

        /// <summary>Helper to find time moments when polyexponential functions are reset.</summary>
        private double[] EventTimes(List<PolyExp> models)
        {
            List<double> etimes = new List<double>();

            foreach (PolyExp pm in models)
            {
                for (int ndo = 0; ndo < pm.Ndos; ndo++)
                {
                    // Each dose starts at Tnul plus whole intervals, e.g. Tnul 0, Tint 12 and
                    // three doses give 0, 12 and 24. Extravascular doses are shifted by t0.
                    double et = pm.Tnul + ndo * pm.Tint;

                    if (pm.Roa == ERoa.EV)
                        et += pm.t0;

                    etimes.Add(et);
                }
            }

            // Doses that fall at the same time in different terms collapse to one entry, and the
            // list is then sorted ascending.
            etimes = etimes.Distinct().ToList();
            etimes.Sort();

            return etimes.ToArray();
        }

        private double[] times;
    }
}
