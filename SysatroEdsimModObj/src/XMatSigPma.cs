/*
 * Maturation covariate that sets CoFactor with a sigmoid (Hill) curve of post-menstrual age. That
 * age is derived from postnatal age plus a term correction and a fixed offset. Connect evaluates
 * it once from Vini and stores the result as the new Vini.
 */
using System;
using Sysatro.Edsim.ModLib;
namespace Sysatro.Edsim.ModObj
{
    [Description("Tool class defining a post menstrual age driven clearance maturation covariate using an Sigmoid model.")]
    //Ref: Rhodin NEJM 2009;361:1289-300 
    //Ref: Anderson PBPK BCP 1994;28:463
    public class XMatSigPma : XCovariate
    {
        [Description("Postnatal (chronological) age.")]
        public TVariable Pna = new TVariable("Age", ExtLocation.Source, true);

        [Description("Post menstrual age.")]
        public TVariable Pma = new TVariable(TQuantity.Age.DefUnit, 0, true);

        [Description("Pma of half-maximal maturation.")]
        public TParameter Pma50 = new TParameter(TQuantity.Age.DefUnit, 1.115);

        [Description("Term correction (Preterm<0, Full Term=0, Postterm>0).")]
        public TConstant Term = new TConstant(TQuantity.Age.DefUnit, 0);

        [Description("Hill-coefficient.")]
        public TParameter j = new TParameter(TQuantity.None.DefUnit, 3.6);

        public override void Connect()
        {
            // Starting from Vini and storing the result back keeps the initial value matched to
            // the covariate at connect time.
            CoFactor.Value = CoFactor.Vini;
            // compute
            CalcNorm();
            // store
            CoFactor.Vini = CoFactor.Value;
        }

        public override void CalcNorm()
        {
            // Term shifts preterm infants down and postterm infants up, in the default age unit.
            Pma.Value = Pna.Value + Term.Value + (10.0 / 13.0); // using Dubowitz (this is (10/13))
            double y = Math.Pow(Pma.Value, j.Value);
            double z = Math.Pow(Pma50.Value, j.Value);
            // CoFactor = Pma^j/(Pma^j + Pma50^j) rises from 0 toward 1 and is exactly 0.5 when Pma
            // equals Pma50. Example: j = 1, Pma = Pma50 give 0.5, and Pma = 3·Pma50 gives 0.75.
            CoFactor.Value = y / (y + z);
            base.CalcNorm();
        }
    }
}
