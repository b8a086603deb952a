/*
 * Models absorption through a chain of transit compartments, each emptying at rate k into the
 * next. The last one feeds Ay. Connect fixes the chain length N as Ncomp+1, from 1 to 21, and
 * removes the unused AA and RT symbols. Final links k and MAT through MAT=(Ncomp+1)/k. A dose
 * enters the first compartment on EventOn.
 */
using System;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;

namespace Sysatro.Edsim.ModObj {
[DescriptionAttribute("EV absorption input class (1st-order via a number of transit compartments).")]
public class TAbsorptionN : TAbsorption {

  const int Nmax = 21;

  [DescriptionAttribute("Mean transit time.")]
  public TParameter MAT = new TParameter(TQuantity.Time.DefUnit, 1, true);

  [DescriptionAttribute("Number of transit compartments.")]
  public TConstant Ncomp = new TConstant(TQuantity.None.DefUnit, 0, false);

  [DescriptionAttribute("Amount in transit compartment.")]
  protected TDifVariable[] AA = new TDifVariable[Nmax];  

  [DescriptionAttribute("Transit rate.")]
  protected TVariable[] RT = new TVariable[Nmax];  

  protected int N = Nmax;

  public TAbsorptionN()
  {
    Mode.AddOption(3, "Mean Absorption Time (MAT)");
    for(int i=0; i<Nmax; i++)
    {
      AA[i] = new TDifVariable(TQuantity.Amount.DefUnit, 0);
      RT[i] = new TVariable(TQuantity.Rate.DefUnit, 0, true);
    }
    Ncomp.MinValue = 0;
    Ncomp.MaxValue = 20;
  }
 
  public override void Connect()
  {
    // Ncomp is clamped to 0..20 and one is added, so Ncomp=3 gives N=4 active compartments.
    N = Math.Min(Math.Max(0, (int)Ncomp.Value), 20) + 1;
    Model.RemoveSymbol((TSymbol[]) AA, N,    20);
    Model.RemoveSymbol((TSymbol[]) RT, N,    20);
    base.Connect();
  }
 
  public override void Final()
  {
    base.Final();
    MAT.ReadOnly = !(Mode.Value == 3);
    if (!MAT.ReadOnly)
    {
      // For example, Ncomp=3 and MAT=2 give k=2 and th≈0.347.
      k.Value = (Ncomp.Value + 1)/MAT.Value;
      th.Value = ln2/k.Value;
    } else
      MAT.Value = (Ncomp.Value + 1)/k.Value;
    ConvertParameters(new TParameter[] {k, th, MAT});
  }

  public override void CalcNorm()
  {
    // A is the total amount still in the chain, summed over the N active compartments.
    A.Value = 0;
    for(int i=0; i<N; i++)
    {
      A.Value += AA[i].Value;
      RT[i].Value = k.Value*AA[i].Value;
    }
    R.Value = RT[N-1].Value;
  }

  public override void CalcDiff()
  {
    // Each compartment passes its rate to the next, so amounts move along the chain without loss.
    for(int i=0; i<N-1; i++)
    {
      AA[i].Delta   += -RT[i].Value;
      AA[i+1].Delta += +RT[i].Value;
    }
    AA[N-1].Delta  += -RT[N-1].Value;
    // Only the last compartment delivers to Ay, scaled by MWR.
    Ay.Delta += RT[N-1].Value*MWR;
    R.Value = RT[N-1].Value;
  }

  public override void EventOn()
  {
    AA[0].Value += F.Value*Dose.Value;
  }

  public override void EventOff()
  {
    // Removes F*Dose*e^(-k*Tdur), the part of the dose that first-order loss at rate k would still
    // leave in AA[0] after Tdur.
    AA[0].Value -= F.Value * Dose.Value * Math.Exp(-k.Value*Tdur.Value);
  }
} 


}
