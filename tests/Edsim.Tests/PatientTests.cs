using System;
using Sysatro.Edsim.PatLib;
using Xunit;

namespace Edsim.Tests {

   // The patient's rules: body measures and renal function.
   public class PatientTests {

      [Fact]
      public void BodyMeasuresFollowTheirFormulas() {
         Assert.Equal(1.848, Patient.CalcBsa(70, 1.75), 3);
         Assert.Equal(22.86, Patient.CalcBmi(70, 1.75), 2);
         // fat-free mass (Janmahasatian): 9270·Bw/(6680 + 216·Bmi) for men
         Assert.Equal(9270 * 70 / (6680 + 216 * (70 / (1.75 * 1.75))), Patient.CalcFfm(70, 70 / (1.75 * 1.75)), 6);
         Assert.Equal(0, Patient.CalcBsa(0, 1.75));
      }

      [Fact]
      public void CockcroftGaultClearanceFromSerumCreatinine() {
         // Scr 1 mg/dL (88.4 µmol/L): CLcr = (140 − age)·Bw/72 mL/min, given in L/h per m² of body surface;
         // women 0.85 of it
         double bsa = Patient.CalcBsa(70, 1.75);
         double male = Patient.CalcCLcr(70, 1.75, 55, Patient.ESex.MALE, -88.4, -88.4, 24,
            Patient.ERFunc.COCKCROFT, Patient.ERFuncW.BW);
         double female = Patient.CalcCLcr(70, 1.75, 55, Patient.ESex.FEMALE, -88.4, -88.4, 24,
            Patient.ERFunc.COCKCROFT, Patient.ERFuncW.BW);
         Assert.Equal((140 - 55) * 70 / 72.0 * 0.06 / bsa, male, 3);
         Assert.Equal(0.85, female / male, 6);
      }

      [Fact]
      public void RenalFunctionMethodFollowsAge() {
         Assert.Equal(Patient.ERFunc.SCHWARTZ, Patient.ValidRFunc(Patient.ERFunc.COCKCROFT, 10));
         Assert.Equal(Patient.ERFunc.SCHWARTZ, Patient.ValidRFunc(Patient.ERFunc.SCHWARTZ, 19));
         Assert.Equal(Patient.Standard.RFunc, Patient.ValidRFunc(Patient.ERFunc.SCHWARTZ, 30));
         Assert.Equal(Patient.ERFunc.USER, Patient.ValidRFunc(Patient.ERFunc.USER, 10));
      }
   }
}
