/*
 * Two-way first-order transport in which the base transfer supplies the forward rate and
 * parameters, and this class subtracts a backward flow from the target at rate kyx. Final uses
 * Mode to pick which of kyx, Vy and tyx is entered, and CalcNorm derives the other two from it.
 * Disconnect resets the target's values when that compartment is removed.
 */
using System;

using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
  [Source(typeof(TCompartment))]
  [Target(typeof(TCompartment))]

  [MaxInOut(1, 1)]
  [Description("Transfer class describing bidirectional first order material transport using clearance CL and volume V as parameters.")]
  [Direction(EDirection.BiDirectional)]

  public class TDistribution : TTransport
  {

    [Description("Target initial concentration.")]
    public TParameter C0y = new TParameter("C0", ExtLocation.Target, true);

    [Description("Target baseline concentration.")]
    public TParameter Cby = new TParameter("Cb", ExtLocation.Target, true);

    [Description("Backward fractional rate constant.")]
    public TParameter kyx = new TParameter(TQuantity.FRate.DefUnit, 0.1);

    [Description("Backward half-life.")]
    public TParameter tyx = new TParameter(TQuantity.Time.DefUnit,
      ln2 / 0.1, true);

    public override void Connect()
    {
      CopySubstance(Ax.Object, Ay.Object);
      base.Connect();
    }

    public override void Final()
    {
      if (Vy.Object is TCompartment) (Vy.Object as TCompartment).IsPeripheral
        = true;
      // Mode 0 leaves kyx editable, 1 leaves Vy editable and 2 leaves tyx editable. Any other
      // value locks all three, and CalcNorm then recomputes none of them.
      kyx.ReadOnly = !(Mode.Value == 0.0);
      Vy.ReadOnly = !(Mode.Value == 1.0);
      tyx.ReadOnly = !(Mode.Value == 2.0);
      C0y.ReadOnly = true;
      Cby.ReadOnly = true;
      ConvertParameters(kyx, Vy, tyx);
      base.Final();
    }

    public override void Disconnect(TObject obj)
    {
      if (Vy.Object == obj)
      {
        if (Vy.Object is TCompartment)
          (Vy.Object as TCompartment).IsPeripheral = false;
        Vy.ReadOnly = false;
        Vy.Value = 1.0;
        C0y.ReadOnly = false;
        C0y.Value = 0.0;
        Cby.ReadOnly = false;
        Cby.Value = 0.0;
      }
    }

    public override void CalcNorm()
    {
      base.CalcNorm();
      if (!kyx.ReadOnly)
      {
        // Example: kxy 0.2, kyx 0.1 and Vx 10 give Vy 20 and tyx ln2/0.1 ≈ 6.93.
        Vy.Value = (kxy.Value / kyx.Value) * Vx.Value;
        tyx.Value = ln2 / kyx.Value;
      }
      else if (!Vy.ReadOnly)
      {
        kyx.Value = CL.Value / Vy.Value;
        tyx.Value = ln2 / kyx.Value;
      }
      else if (!tyx.ReadOnly)
      {
        kyx.Value = ln2 / tyx.Value;
        Vy.Value = (kxy.Value / kyx.Value) * Vx.Value;
      }
      // Adding the backward term makes R the net flow. For example, Ay 5 with kyx 0.1 subtracts
      // 0.5.
      R.Value += -kyx.Value * Ay.Value;
    }

    public override double Rate(TObject obj)
    {
      return 0.0;
    }

  }
}
