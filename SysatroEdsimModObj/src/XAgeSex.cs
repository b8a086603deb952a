/*
 * Covariate tool that sets CoFactor from age and sex and then hands it to the base covariate
 * calculation. The standard mode leaves the factor at 1 up to the age threshold and lets it grow
 * linearly after that. The alternative mode measures age effects against the population value of
 * Age, using four threshold cases. When Sex is nonzero, the result is also multiplied by SexF.
 * Connect computes the factor once from Vini and stores the result back as Vini.
 */
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PatLib;
namespace Sysatro.Edsim.ModObj
{
    [Description("Tool class defining age as a covariate")]
    public class XAgeSex : XCovariate
    {
        [Description("Patient age.")]
        public TVariable Age = new TVariable("Age", ExtLocation.Source, true);

        [Description("Gender.")]
        public TOptConstant Sex = new TOptConstant("Sex", ExtLocation.Source, true);

        [Description("Aging threshold.")]
        public TParameter AgeTH = new TParameter(TQuantity.Age.DefUnit, PatLib.Patient.Standard.Age);

        [Description("Aging rate.")]
        public TParameter AgeR = new TParameter(TQuantity.FRate.DefUnit, 0);

        [Description("Female factor.")]
        public TParameter SexF = new TParameter(TQuantity.None.DefUnit, 1);

        [Description("Operational mode.")]
        public TOptConstant Mode = new TOptConstant();

        static XAgeSex()
        {
            TQuantity q = new TQuantity("AgeRate", "Fractional age rate.");
            // The rate unit's factor is the reciprocal of the year factor, so a rate given per
            // year stays consistent with age stored in the default age unit.
            q.Add(new TUnit(q, "1/year", 1 / TQuantity.Age.Units["year"].Factor), true, true);
            TQuantity.Add(q);
        }

        public XAgeSex() : base()
        {
            Mode.AddOption(0, "Standard"); // default 
            Mode.AddOption(1, "MwPharm");

            AgeR.Unit = new TUnit(TQuantity.Quantities["AgeRate"].Units["1/year"]);
            AgeR.Unit.IsFixed = true;
            // A linear distribution with the range mirrored around zero lets the aging rate be
            // negative, so the factor can also fall with age.
            AgeR.LogDist = false;
            AgeR.MinValue = -AgeR.MaxValue;
        }

        public override void Connect()
        {
            // link
            CoFactor.Value = CoFactor.Vini;
            // compute
            CalcNorm();
            // store
            CoFactor.Vini = CoFactor.Value;
        }

        public override void CalcNorm()
        {   // general covariate function 
            if (Mode.Option == "MwPharm")
            {
                // The exact-equality check comes first, so a population-median individual always
                // gets 1 before any threshold case is tested.
                if (Age.Value == Age.PopValue) // this individual is the popmed individual
                    CoFactor.Value = 1;
                else if (Age.Value < AgeTH.Value && AgeTH.Value < Age.PopValue) // if the population mediane > age threshold
                    CoFactor.Value = 1 + AgeR.Value * (AgeTH.Value - Age.PopValue); // age before threshold exluded (includes estimation of popmed for PBPK...)

                else if (Age.Value < AgeTH.Value && AgeTH.Value >= Age.PopValue) // if population mediane <= age threshold
                    CoFactor.Value = 1;

                else if (Age.Value >= AgeTH.Value && AgeTH.Value < Age.PopValue)
                    CoFactor.Value = 1 + AgeR.Value * (Age.Value - Age.PopValue); // age before threshold exluded (includes estimation of popmed for PBPK...)

                else if (Age.Value >= AgeTH.Value && AgeTH.Value >= Age.PopValue)
                    CoFactor.Value = 1 + AgeR.Value * (Age.Value - AgeTH.Value); // same but popmed age not included in PBPK
            }
            else
            { // default model
                // Example: AgeTH 40, AgeR 0.01, Age 60 give 1 + 20·0.01 = 1.2; any age of 40 or
                // below gives 1.
                if (Age.Value <= AgeTH.Value)
                    CoFactor.Value = 1;
                else
                    CoFactor.Value = 1 + (Age.Value - AgeTH.Value) * AgeR.Value;
            }
            // A SexF of 0 is ignored rather than zeroing the factor, and a Sex value of 0 leaves
            // the factor unchanged.
            if (Sex.Value != 0 && SexF.Value != 0) // the female factor
                CoFactor.Value = CoFactor.Value * SexF.Value;
            base.CalcNorm();
        }
    }
}
