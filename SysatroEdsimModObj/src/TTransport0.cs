/*
 * Zero-order transport: moves a constant rate v from a source compartment to a target until the
 * source is empty. CalcNorm sets R and clamps a near-empty source to zero, and CalcDiff applies R
 * to both sides with the mole ratio of their substances.
 */
using System;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
   [Source(typeof(TCompartment))]
   [Target(typeof(TCompartment), typeof(TInputEV))]
   [Description("Transfer class describing unidirectional zero order material transport using rate constant Vnul as parameter.")]
   public class TTransport0 : BTransfer
   {
      [Description("Amount in source compartment.")]
      public TDifVariable Ax = new TDifVariable("A", ExtLocation.Source, true);
      [Description("Amount in destination compartment.")]
      public TDifVariable Ay = new TDifVariable("A", ExtLocation.Target, true);
      [Description("Zero order elimination rate.")]
      public TParameter v = new TParameter(TQuantity.Rate.DefUnit, 1, false);
      [Description("Transport rate.")]
      public TVariable R = new TVariable(TQuantity.Rate.DefUnit, 0, true);

      public override void Connect()
      {
         CopySubstance(Ax.Object, this);
         MWR = MolRatio(Ay.Object, Ax.Object);
      }

      public override void CalcNorm()
      {
         // Amounts below the threshold small, negative ones included, are set to exactly 0. This
         // stops a constant outflow from driving the source further below zero.
         if (Ax.Value < small)
            Ax.Value = 0;

         if (Ax.Value == 0)
         {
            R.Value = 0;
            return;
         }

         // The rate does not depend on Ax, so the source drains linearly at v while any amount
         // remains.
         R.Value = v.Value;
      }

      public override void CalcDiff()
      {
         Ax.Delta += -R.Value;
         Ay.Delta += R.Value * MWR;
      }

      /// <summary>
      /// Returns 0 here, whereas the first-order transport returns its current rate R.
      /// </summary>
      public override double Rate(TObject obj)
      {
         return 0;
      }
   }
}
