/*
 * Defines three compartment objects for the simulation library. TVirtual holds a concentration C
 * and, on each normalization step, derives the unbound concentration Cu as fu times C.
 * TVirtualLinked reads its source compartment's concentration through Cx and moves C toward it at
 * first-order rate k. Mode decides whether k or the half-life th is entered, and the other is
 * derived. TPeripheral, built on TSink, uses Mode to choose which of backward rate, volume or
 * half-life is entered and derives the rest. In both derived types, Final sets the ReadOnly flags
 * that CalcNorm later branches on.
 */
using System;

using Sysatro.Edsim.ModLib;


namespace Sysatro.Edsim.ModObj
{
[Target(typeof(TLink), typeof(BEffect), typeof(BTool), typeof(TVirtualLinked), typeof(TVirtualElim))]
[Description("Virtual compartment object (only defines C).")]
[Source(typeof(TLink))]
public class TVirtual : BCompartment 
{
    [Description("Concentration.")]
    public TDifVariable C = new TDifVariable(TQuantity.Conc.DefUnit, 0, false);	
    [Description("Unbound concentration.")]
    public TVariable    Cu = new TVariable(TQuantity.Conc.DefUnit, 0, "C", true);
    [Description("Fraction unbound.")] 
    public TParameter   fu = new TParameter(TQuantity.Fraction.DefUnit, 1.0, false);

    // initializes the object
    public TVirtual()  
    { 
        C.Observed = true;
        fu.MaxValue= 1;
    }
    // calculates normalized variables & constants
    public override void CalcNorm()
    {
        // With the default fu of 1, Cu equals C; fu = 0.2 and C = 5 give Cu = 1.
        Cu.Value = fu.Value * C.Value;
    }
}

[Direction(EDirection.Causal)]
[Description("Virtual linked compartment object.")]
[Target(typeof(TLink), typeof(BEffect), typeof(BTool), typeof(TVirtualLinked), typeof(TVirtualElim))]
[Source(typeof(TCompartment), typeof(TVirtual), typeof(BTool))]
public class TVirtualLinked : TVirtual
{
    [Description("Operational mode.")]
    public TOptConstant Mode = new TOptConstant(); 
    [Description("Concentration in source compartment.")]
    public TVariable    Cx   = new TVariable("C", ExtLocation.Source, true, null); 
    [Description("Equilibrium rate constant.")]
    public TParameter   k    = new TParameter(TQuantity.FRate.DefUnit, 0.1, false);
    [Description("Half-Life.")]
    public TParameter   th   = new TParameter(TQuantity.Time.DefUnit,  TObject.ln2 / 0.1, false);
  
    public TVirtualLinked() : base() 
    {
        Mode.AddOption((int)ECompTPK.Rate    , "Rate");
        Mode.AddOption((int)ECompTPK.HalfLife, "Half-Life");
    }  
    public override void Connect()
    {
        CopySubstance(Cx.Object, this) ; 
    }
    public override void Final()
    {
        // convert parameters
        k .ReadOnly =  Mode.Value != (int)ECompTPK.Rate    ;
        th.ReadOnly =  Mode.Value != (int)ECompTPK.HalfLife;
        ConvertParameters(new TParameter[] {k, th});
    } 
    public override void CalcNorm()
    {
        base.CalcNorm();

        if (!k.ReadOnly)
        {
            // The default k of 0.1 gives th = ln2 / 0.1, about 6.93 in the time unit.
            th.Value = TObject.ln2 / k.Value;
        }
        else if (!th.ReadOnly)
        {
            k.Value = TObject.ln2 / th.Value;
        }
    }
    public override void CalcDiff()
    {
        // This is a first-order approach to the source level: k = 0.1, Cx = 10 and C = 4 add 0.6
        // to the derivative, and the term is zero once C equals Cx.
        C.Delta += k.Value * (Cx.Value - C.Value);
    }
}

[MaxInOut(1, 0)]
[Description("Peripheral compartment object.")]
[Direction(EDirection.BiDirectional)]
[Source(typeof(TCompartment))]
[Target(typeof(BTransfer), typeof(BOutput), typeof(BTool), typeof(BEffect), typeof(TPeripheral), typeof(TSink))]
public class TPeripheral : TSink
{
    [Description("Backward fractional rate constant.")]
    public TParameter   kyx = new TParameter(TQuantity.FRate.DefUnit, 0.1, false);
    [Description("Backward half-life.")]
    public TParameter   tyx = new TParameter(TQuantity.Time.DefUnit, TObject.ln2 / 0.1, false);

    public TPeripheral()
    { 
        IsPeripheral = true;
        C.Observed   = true; 
        FixedSubstance = true; 
    }
    // connects with the parent object
    public override void Connect()
    {
        CopySubstance(Ax.Object, this);
        base.Connect();
    }
    // finalizes the object
    public override void Final()
    {
        // convert parameters
        kyx.ReadOnly =  Mode.Value != (int)ECompZCK.Clearance;
        V  .ReadOnly =  Mode.Value != (int)ECompZCK.Volume   ;
        tyx.ReadOnly =  Mode.Value != (int)ECompZCK.HalfLife ;
        C0 .ReadOnly =  true;
        Cb .ReadOnly =  true;
        ConvertParameters(new TParameter[] {kyx, V, tyx});

        base.Final();
    }
    // calculates normalized variables & constants
    public override void CalcNorm()
    {
        base.CalcNorm();

        if (!kyx.ReadOnly)               // rate constant of backtransport known
        {
            // Volume follows from the ratio of forward to backward rate: kxy = 0.2, kyx = 0.1 and
            // Vx = 10 give V = 20.
            V.Value   = kxy.Value / kyx.Value * Vx.Value;
            tyx.Value = TObject.ln2 / kyx.Value;
        }
        else if (!CL.ReadOnly)
        {
            // This branch is reached only when kyx is read-only and CL is writable; kyx is then
            // clearance per volume, so V must be nonzero.
            kyx.Value = CL.Value / V.Value;
            tyx.Value = TObject.ln2 / kyx.Value;
        }
        else if (!tyx.ReadOnly)          // half-life of backtransport known
        {
            kyx.Value = TObject.ln2 / tyx.Value; 
            V.Value   = kxy.Value / kyx.Value * Vx.Value;
        }
        // Runs after whichever branch was taken, so the backward flow kyx times A is subtracted
        // from R using the kyx just derived.
        R.Value  += -kyx.Value * A.Value;
    }
    public override double Rate(TObject obj)
    {
        return 0.0;
    }
}
}
