/*
 * Renal function covariate that turns observed creatinine levels into a time series of clearance
 * factors. RefObservations builds age- and sex-dependent reference creatinine observations in Cref
 * from a built-in table. It then adds one Factor observation for each interpolated creatinine
 * observation, computed either as the reference-to-observed ratio (Direct) or as the ratio of two
 * Patient.CalcCLcr clearance estimates (Indirect). Connect and PreSim both call it, and CalcNorm
 * copies the current Factor into CoFactor before ExFactor chaining.
 */
using System;
using System.Linq;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.NumLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.PatLib;

namespace Sysatro.Edsim.ModObj
{
    [Description("Tool class defining a renal function covariate.")]
    public class XRenalFunc : XCovariate
    {
        [Description("Postnatal (chronological) age.")]
        public TVariable Age = new TVariable("Age");
        [Description("Gender.")]
        public TOptConstant Sex = new TOptConstant("Sex");
        [Description("Race.")]
        public TOptConstant Race = new TOptConstant("Race");
        [Description("Body weight.")]
        public TIntVariable Bw = new TIntVariable("Bw");
        [Description("Body height.")]
        public TIntVariable Bh = new TIntVariable("Bh");
        [Description("Observed creatinine levels.")]
        public TIntVariable Ccr = new TIntVariable("Ccr");
        [Description("Previous observed creatinine levels.")]
        public TIntVariable Ccr0 = new TTabVariable("Ccr0");
        [Description("Renal function calculation method.")]
        public TOptConstant RFunc = new TOptConstant("RFunc");
        [Description("Weight type used in renal function calculation method.")]
        public TOptConstant RFuncW = new TOptConstant("RFuncW");
        [Description("Factor k in Schwartz childeren formula.")]
        public TConstant KChild = new TConstant("KChild");
        /// <summary>
        /// Cref starts from Patient.Standard.Ccr1 and is switched to micromolar in the constructor;
        /// its value at time 0 seeds the baseline reference.
        /// </summary>
        [Description("Reference creatinine level.")]
        public TIntVariable Cref = new TIntVariable(TQuantity.Conc.DefUnit, Patient.Standard.Ccr1, true);
        [Description("Factor.")]
        public TIntVariable Factor = new TIntVariable(TQuantity.None.DefUnit, 1, false);

        [Description("Operational mode.")]
        public TOptConstant Mode = new TOptConstant();

        public XRenalFunc()
        {
            // Direct computes the factor from creatinine ratios; any other option takes the
            // clearance-based path in RefObservations.
            Mode.AddOption(0, "Direct");
            Mode.AddOption(1, "Indirect");

            Cref.Unit = new TUnit(TQuantity.Conc.Units["µmol/L"]); // Micromolar instead of standard millimolar
        }

        public override void Init()
        {
            // Gives the tool a creatinine substance with molecular weight 113.12, the same figure
            // behind the 0.11312 conversion factor used below.
            Substance = new TSubstance("Creatinine", 113.12); // Use actual molecular weight (mg/µmol)
        }

        /// <summary>
        /// Resets the variables to their initial values, rebuilds the reference and factor
        /// observations, then saves the resulting values as the new initial values.
        /// </summary>
        public override void Connect()
        {
            // Initialize substance variables
            foreach (TSymbol symbol in Symbols.Values.Where(s => s is TVariable))
                symbol.Value = symbol.Vini;

            // Calculate operational reference observations
            RefObservations();

            Cref.ResetObservations(true);
            Factor.ResetObservations(true);

            // Save current values of substance variables (possibly updated by creatinine model)
            foreach (TSymbol symbol in Symbols.Values.Where(s => s is TVariable))
                symbol.Vini = symbol.Value;
        }

        public override void PreSim()
        {
            // Not necessary: ZeroClear in BModel.NewSim, AddEvent
            Cref.ObservationIndex = -1;
            Factor.ObservationIndex = -1;

            if (Cref.Observations.Count == 0) // Activate again: obs may have changed
                RefObservations();
        }

        public override void CalcNorm()
        {
            CoFactor.Value = Factor.Value;
            base.CalcNorm();
        }
        
        /// <summary>Calculate renal function factor obeservations and reference creatinine values.</summary>
        private void RefObservations()
        {
            // Add reference population function observations
            double[,] refvalues = RefValues();
            // Each table row pairs an age in years with a reference creatinine value, and
            // AddReference turns the pair into an observation time and concentration.
            int len = refvalues.GetLength(0);
            for (int i = 0; i < len; i++)
                AddReference(refvalues[i, 0], refvalues[i, 1]);

            // The baseline is read at time 0 before observations at negative times, meaning table
            // ages below the current Age, are removed.
            double refCcr0 = Cref.ValueEx(0) / 0.11312; // Convert to mg/dL
            Cref.Observations.RemoveAll(obs => obs.Tobs < 0);

            if (Cref.Observations.Count > 0)
            {
                // When the first remaining observation is not at time 0, the baseline value is
                // inserted there and the list is sorted again.
                if (Cref.Observations[0].Tobs != 0) // Use baseline ccreatinine observation
                {
                    Cref.AddObservation(0, refCcr0, userUnit: true);
                    Cref.Observations.Sort();
                }
            }
            else // Copy last reference observation
                AddReference(0, refvalues[len - 1, 1]);

            // Each interpolated creatinine observation yields one Factor observation at the same
            // time.
            foreach (TObservation obs in Ccr.IntObservations)
            {
                // Calculate regression coefficient (may have changed due to model)
                double k = 1.0;

                double tobs = obs.Tobs;
                double crt = obs.Value;

                double ccr0 = this.Ccr0.ValueEx(tobs);
                double cref = this.Cref.ValueEx(tobs);
                double Cbw = Bw.ValueEx(tobs);
                double bh = this.Bh.ValueEx(tobs);
                double FCk = KChild.Value;
                Patient.ESex sex = (Patient.ESex)(int)Sex.Value;
                Patient.ERace race = (Patient.ERace)(int)Race.Value;
                Patient.ERFunc rfunc = (Patient.ERFunc)(int)RFunc.Value;
                Patient.ERFuncW rfuncw = (Patient.ERFuncW)(int)RFuncW.Value;

                // Age advances by the observation time converted from hours to 365-day years, e.g.
                // tobs 4380 adds 0.5 years.
                double age = Age.Value + tobs / (365.0 * 24.0);

                // Direct mode divides the reference level by the observed level, e.g. reference 80
                // and observed 100 give 0.8.
                if (Mode.Option == "Direct") // Implies constant reference??
                    k = cref / crt;
                else // Indexed
                {
                    // Indirect mode estimates clearance twice from the same patient data: once
                    // from the observed and previous creatinine, once with the reference level in
                    // both slots, and uses their ratio.
                    double CLcrSS = Patient.CalcCLcr(Cbw, bh, age, sex, crt, ccr0, 24, rfunc, rfuncw, FCk, race);
                    double CLref = Patient.CalcCLcr(Cbw, bh, age, sex, cref, cref, 24, rfunc, rfuncw, FCk, race);

                    k = CLcrSS / CLref;
                }

                Factor.AddObservation(tobs, k, userUnit: false);
            }

            // The current Cref and Factor values are taken from their series at time 0, and both
            // observation indexes are then set to -1.
            this.Cref.Value = Cref.ValueEx(0);
            Factor.Value = Factor.ValueEx(0);

            base.Model.ExpandObservations(); // Note: This is an added operation to ZeroClear

            this.Cref.ObservationIndex = -1;
            Factor.ObservationIndex = -1;

            // CoFactor is refreshed immediately from the new Factor value.
            this.CalcNorm();
        }

        /// <summary>Add reference creatinine concentration.</summary>
        /// <param name="time">Age at which the concentration is observed.</param>
        /// <param name="cref">Reference creatinine concentration in mg/dL.</param>
        /// <returns>The new reference observation.</returns>
        private TObservation AddReference(double time, double cref)
        {
            // Converts an age in years to hours relative to the current Age, e.g. table age 2 with
            // Age 1.5 gives 4380 h; table ages below Age give negative times that RefObservations
            // discards.
            double tobs = (time - Age.Value) * 365 * 24; // Age to difference in hours
            // For example, a table value of 77 becomes about 8.71.
            double tref = cref * 0.11312; // Convert mg/dL to uM using standard molecular weight of 113.12
            return Cref.AddObservation(tobs, tref, userUnit: false);
        }

        private double[,] RefValues()
        {
            // The Female option selects the female table; any other option uses the male table.
            switch (Sex.Option)
            {
                case "Female":
                    return RefValuesFemale();
                default:
                    return RefValuesMale();
            }
        }

        private double[,] RefValuesMale()
        {
            // Rows pair an age in years with a reference creatinine level in ascending age, and
            // the last row is the fallback used when no reference remains after removal.
            double[,] values = {
                {(0.5/365),77}, {(2.0/365),68}, {(3.0/365),55}, {(4.0/365),50}, {(6.0/365),40}, {(9.5/365),34},
                {(13.5/365),32}, {(20.0/365),26}, {(28.0/365),23}, {(6.5/12),20}, {1,21}, {2,23}, {3,27}, {4,29}, {5,32},
                {6,34}, {7,37}, {8,39}, {9,42}, {10,44}, {11,46}, {12,47}, {13,52}, {14,59}, {15,65}, {16,70},
                {17,72}, {17.5,74}, {18.5,75}, {19.5,77}, {22.5,78}, {27.5,79}, {32.5,78}, {37.5,79}, {42.5,78}, {47.5,77}, {52.5,79},
                {57.5,78}, {62.5,82}, {67.5,81}, {72.5,83}, {77.5,86}, {82.5,87}, {87.5,90}, {92.5,92}
            };

            return values;
        }

        private double[,] RefValuesFemale()
        {
            // Matches the male table through age 12, differs after that, and ends with an extra
            // row at age 97.5.
            double[,] values = {
                {(0.5/365),77}, {(2.0/365),68}, {(3.0/365),55}, {(4.0/365),50}, {(6.0/365),40}, {(9.5/365),34},
                {(13.5/365),32}, {(20.0/365),26}, {(28.0/365),23}, {(6.5/12),20}, {1,21}, {2,23}, {3,27}, {4,29}, {5,32},
                {6,34}, {7,37}, {8,39}, {9,42}, {10,44}, {11,46}, {12,47}, {13,51}, {14,54}, {15,57}, {16,58},
                {17,59}, {17.5,62}, {18.5,61}, {19.5,61}, {22.5,59}, {27.5,57}, {32.5,58}, {37.5,59}, {42.5,60}, {47.5,61}, {52.5,62},
                {57.5,62}, {62.5,63}, {67.5,64}, {72.5,64}, {77.5,65}, {82.5,69}, {87.5,71}, {92.5,73}, {97.5,76}
            };

            return values;
        }
    }
}
