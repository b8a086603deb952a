/*
 * Copies the value of any linked symbol M into the observable variable Var on each normal
 * calculation. Connect also takes over M's substance and fixes Var's unit to match M.
 */
using System;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
   [Description("Tool class for monitoring an arbitrary symbol.")]
   public class TMonitor : BTool
   {
      public override void Connect()
      {
         CopySubstance(M.Object, this);
         SetUnits(M);

      }

      public override void CalcNorm()
      {
         Var.Value = M.Value;
      }

      private void SetUnits(TSymbol S)
      {
         if (S != null && S.Unit != null)
         {
            // For a parameter, the base unit is used rather than the display unit. The unit is
            // fixed so that it cannot be changed independently of M.
            if (M is TParameter)
               Var.Unit = new TUnit(((TParameter)M).BaseUnit);
            else if (M != null)
              Var.Unit = new TUnit(M.Unit);
            Var.Unit.IsFixed = true;
         }
      }

      [Description("Any variable, parameter or constant.")]
      public TSymbol M = new TSymbol("C", ExtLocation.Source, false);
      [Description("Expose as variable that can be observed.")]
      public TVariable Var = new TVariable(true);
   }
}
