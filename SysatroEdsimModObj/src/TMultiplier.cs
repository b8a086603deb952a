/*
 * Produces MUL as factor times the linked symbol M on each normal calculation. Connect gives MUL
 * the unit of M, since the factor is dimensionless.
 */
using Sysatro.Edsim.ModLib;


namespace Sysatro.Edsim.ModObj
{
   [Description("Tool class for applying a multiplication factor.")]
   public class TMultiplier : TTool
   {
      public override void Connect()
      {
         base.Connect();
         if (M != null && M.Unit != null)
         {
            MUL.Unit = new TUnit(M.Unit);
            MUL.Unit.IsFixed = true;
         }
      }

      public override void CalcNorm()
      {
         // With factor = 1, the default, MUL simply follows M.
         MUL.Value = factor.Value * M.Value;
      }

      [Description("Result of multiplication.")]
      public TVariable MUL = new TVariable(TQuantity.None.DefUnit, 0, true);
      [Description("Multiplication factor.")]
      public TConstant factor  = new TConstant(TQuantity.None.DefUnit, 1, false);
   }
}
