/*
 * First-order transport of amount from a source compartment to a target. The rate is R = kxy·Ax,
 * with kxy given directly, as a clearance or as a half-life. Final selects which of the three
 * inputs is editable, and CalcNorm derives the other two from it. CalcDiff removes R from the
 * source and adds it to the target, scaled by their mole ratio. XTransport reads kxy from its
 * source, and XSplitter divides an incoming rate between two targets.
 */
using System;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
   [Description("Transfer class describing unidirectional first order material transport using rate constant kxy as parameter.")]
   [Target(typeof(TCompartment), typeof(TInputEV), typeof(XTransport))]
   [Source(typeof(TCompartment))]
   public class TTransport : BTransfer
   {
      /// <summary>
      /// Options 0, 1 and 2 choose whether kxy, CL or txy is the editable input.
      /// </summary>
      [Description("Operational mode.")]
      public TOptConstant Mode = new TOptConstant();
      [Description("Amount in source compartment.")]
      public TDifVariable Ax = new TDifVariable("A", ExtLocation.Source, true);
      [Description("Amount in destination compartment.")]
      public TDifVariable Ay = new TDifVariable("A", ExtLocation.Target, true);
      [Description("Volume connected compartment.")]
      public TParameter Vx = new TParameter("V", ExtLocation.Source, true);
      [Description("Volume of peripheral compartment.")]
      public TParameter Vy = new TParameter("V", ExtLocation.Target, true);
      [Description(" Forward fractional rate constant.")]
      public TParameter kxy = new TParameter(TQuantity.FRate.DefUnit, 0.1, false);
      [Description("Transport clearance.")]
      public TParameter CL = new TParameter(TQuantity.Flow.DefUnit, 0.1, true);
      /// <summary>
      /// The default half-life ln2/0.1 ≈ 6.93 matches the default kxy of 0.1.
      /// </summary>
      [Description("Forward half-life.")]
      public TParameter txy = new TParameter(TQuantity.Time.DefUnit, ln2 / 0.1, true);
      [Description("Transport rate.")]
      public TVariable R = new TVariable(TQuantity.Rate.DefUnit, 0, true);

      public TTransport()
         : base()
      {
         Mode.AddOption(0, "Rate");
         Mode.AddOption(1, "Clearance");
         Mode.AddOption(2, "Half-Life");
      }

      public override void Connect()
      {
         CopySubstance(Ax.Object, this);
         // The mole ratio converts the amount lost by the source into the amount gained by the
         // target when the two substances differ.
         MWR = MolRatio(Ay.Object, Ax.Object);
      }

      public override void Final()
      {
         // Exactly one of kxy, CL and txy stays editable. CalcNorm uses that one to choose its
         // branch, so Final must run before CalcNorm.
         kxy.ReadOnly = (Mode.Value != 0);
         CL.ReadOnly = (Mode.Value != 1);
         txy.ReadOnly = (Mode.Value != 2);
         ConvertParameters(kxy, CL, txy);
      }

	  /// <summary>
	  /// Example: kxy = 0.2 and Vx = 5 give CL = 1 and txy = ln2/0.2 ≈ 3.47. With CL = 1 as the
	  /// input, the same kxy is recovered as 1/5.
	  /// </summary>
	  public override void CalcNorm()
      {
         if (!kxy.ReadOnly)
         {
            CL.Value = kxy.Value * Vx.Value;
            txy.Value = ln2 / kxy.Value;
         }

         else if (!CL.ReadOnly)
         {
            kxy.Value = CL.Value / Vx.Value;
            txy.Value = ln2 / kxy.Value;
         }

         else if (!txy.ReadOnly)
         {
            kxy.Value = ln2 / txy.Value;
            CL.Value = kxy.Value * Vx.Value;
         }

         R.Value = kxy.Value * Ax.Value;
      }

      public override void CalcDiff()
      {
         // Uses += so that several transfers on the same compartment add their contributions.
         Ax.Delta += -R.Value;
         Ay.Delta += R.Value * MWR;
      }

      public override double Rate(TObject obj)
      {
         return R.Value;
      }
   }

   [Target(typeof(TCompartment), typeof(TInputEV))]
   [Source(typeof(TCompartment), typeof(TTransport))]
   [Description("Transfer proxy class describing unidirectional first order material transport using rate constant kxy as parameter (shared).")]
   public class XTransport : TTransport
   {
      public XTransport()
         : base()
      {
         // Replaces the local rate constant with the source's kxy, so the proxy shares the rate
         // constant of the transport it is attached to.
         kxy = new TParameter("kxy", ExtLocation.Source, true);
      }
   }

   [Description("Class for splitting a TInputEV/TInputDist input stream into 2 streams.")]
   [Source(typeof(TInputEV), typeof(TInputDist))]
   [Target(typeof(TCompartment))]
   [MaxInOut(1, 2)]
   public class XSplitter : BTransfer
   {
      /// <summary>
      /// Both targets take the mole ratio against the substance of the source's rate, each computed
      /// separately.
      /// </summary>
      public override void Connect()
      {
         CopySubstance(R.Object, this);
         MWR = MolRatio(Ay.Object, R.Object);
         MWRi = MolRatio(AAy.Object, R.Object);
      }

      public override void CalcDiff()
      {
         // The fraction F goes to the main target and 1−F to the auxiliary one. For example, R =
         // 10 and F = 0.3 send 3 and 7, each times its mole ratio. With the default F = 0,
         // everything goes to the auxiliary target.
         Ay.Delta += R.Value * F.Value * MWR;
         AAy.Delta += R.Value * (1 - F.Value) * MWRi;
      }

      [Description("Source transport rate.")]
      public TVariable R = new TVariable("R", ExtLocation.Source, true);
      [Description("Amount in target compartment.")]
      public TDifVariable Ay = new TDifVariable("A", ExtLocation.Target, true, false);
      [Description("Amount in auxilliairy target compartment.")]
      public TDifVariable AAy = new TDifVariable("A", ExtLocation.Target, true, true);
      [Description("Amount received.")]
      public TDifVariable A = new TDifVariable(TQuantity.Amount.DefUnit, 0, false);
      [Description("Split fraction.")]
      public TParameter F = new TParameter(TQuantity.Fraction.DefUnit, 0, false);
   }
}
