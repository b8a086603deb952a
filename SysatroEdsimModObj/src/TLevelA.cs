/*
 * Measures how long the observed symbol M stays above a set level. Only one instance of this tool
 * can exist. Connect registers M with the system as its level variable and gives LEVEL the same
 * unit as M. The integrated time TAL goes up at rate Delta, which Event and Level switch between 0
 * and 1. RTAL reports TAL as a share of the input interval.
 */
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.MatLib;

namespace Sysatro.Edsim.ModObj
{
   [Description("Tool class for establishing the time above a certain level. This alternative implementation allows only 1 instance of this class.")]
   [OneInstance]
   public class TLevelA : TTool
   {
      public TLevelA()
         : base()
      {
         LEVEL.Observed = true;
      }

      public override void Init()
      {
         EventObject = Model.Sys;
      }

      public override void Connect()
      {
         base.Connect();

         // The interval comes from the system's input object when it is a TInput; otherwise 1 is
         // used, so RTAL equals TAL.
         if ((EventObject != null) && (EventObject is TInput))
            Tint = ((TInput)EventObject).Tint.Value;
         else
            Tint = 1;

         SetUnits(M);
         Model.Sys.LevelVariable = M;
         M.Level = LEVEL.Value;

         Delta = 0;
      }

      /// <summary>
      /// Before an event TAL is reset to 0. After the event, counting starts at once if M already
      /// starts above the level, since no upward crossing would be reported.
      /// </summary>
      public override void Event(bool pre)
      {
         if (pre)
            TAL.Value = 0;
         else
         {
            if (M.Value > M.Level)
               Level(true);
         }
      }

      public override void Level(bool up)
      {
         if (up)
            Delta = 1;
         else
            Delta = 0;
      }

      public override void CalcNorm()
      {
         RTAL.Value = TAL.Value / Tint;
      }

      public override void CalcDiff()
      {
         // TAL's derivative is 1 while above the level and 0 otherwise, so integrating it gives
         // the elapsed time above the level.
         TAL.Delta = Delta;
      }

      private void SetUnits(TSymbol S)
      {
         if (S != null && S.Unit != null)
         {
            LEVEL.Unit = new TUnit(S.Unit);
            LEVEL.Unit.IsFixed = true;
         }
      }

      [Description("Level value.")]
      public TVariable LEVEL = new TVariable(TQuantity.None.DefUnit, 0, false);
      [Description("Time Above Level.")]
      public TDifVariable TAL = new TDifVariable(TQuantity.Time.DefUnit, 0, false);
      [Description("Relative Time Above Level.")]
      public TVariable RTAL = new TVariable(TQuantity.Fraction.Units["%"], 0, false);

      private double Tint;
      private double Delta;
   }
}
