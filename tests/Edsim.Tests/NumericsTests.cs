using System;
using Sysatro.Edsim.NumLib;
using Xunit;

namespace Edsim.Tests {

   // The numerical rules that the kinetics rest on, at their branches and error paths.
   public class NumericsTests {

      [Fact]
      public void RootSolveTakesEitherOrderAndRefusesAnIntervalWithoutSignChange() {
         Assert.True(Root.Solve(out double x, 0, 2, 1e-10, v => v * v - 2));
         Assert.Equal(Math.Sqrt(2), x, 9);
         Assert.True(Root.Solve(out x, 2, 0, 1e-10, v => v * v - 2));
         Assert.Equal(Math.Sqrt(2), x, 9);
         Assert.False(Root.Solve(out x, 2, 3, 1e-10, v => v * v - 2));
         Assert.False(Root.Bracket(1, 0.01, 10, out _, out _, v => v * v + 1));
      }

      [Fact]
      public void StudentQuantilesFallBackToTheNormalWithoutDegreesOfFreedom() {
         Assert.Equal(2.228, Distributions.tCrit(0.025, 10), 3);
         Assert.Equal(12.706, Distributions.TableT(1), 3);
         Assert.Equal(1.960, Distributions.TableT(0), 3);
      }

      [Fact]
      public void DerivativeStaysInsideItsBounds() {
         // a kink at 1: left of it the slope is 1, right of it 3
         FuncProc f = v => v < 1 ? v : 3 * v - 2;
         Assert.Equal(3, Differentation.Deriv(f, 1, 1, 5), 6);
         Assert.Equal(1, Differentation.Deriv(f, 1, 0, 1), 6);
         Assert.Equal(Math.E, Differentation.Deriv(Math.Exp, 1, 0, 0), 8);
      }
   }
}
