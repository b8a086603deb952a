/*
 * Models drug movement and dosing for a compartment simulation: a chain of transit compartments,
 * metabolite formation, a two-way concentration link, and infusion, injection and absorption
 * inputs. Each class overrides framework hooks: Connect adjusts substances and symbols, Final
 * picks which parameter is editable, CalcNorm derives dependent values, CalcDiff adds rates into
 * the Delta of state variables, and event hooks change rates or amounts at dose times. Values set
 * in CalcNorm, such as R and RT, are the ones CalcDiff reads.
 */
using System;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PolExp;

namespace Sysatro.Edsim.ModObj
{
	[Description("Transfer base class describing unidirectional first order material transport via a number of transit compartments.")]
  [Source(typeof(TCompartment))]
	[Target(typeof(TCompartment),typeof(TInputEV))]
  public class TTransit : TTransport
  {
    private const int Nmax = 20;

    [Description("Number of transit compartments.")]
    public TConstant Ncomp = new TConstant(TQuantity.None.DefUnit,1.0);
    [Description("Mean transit time.")]
    public TParameter MTT = new TParameter(TQuantity.Time.DefUnit,1.0,true);
    [Description("Amount in all transit compartments.")]
    public TVariable A = new TVariable(TQuantity.Amount.DefUnit,0.0);
    [Description("Amount in transit compartment.")]
    protected TDifVariable[] AA = new TDifVariable[Nmax];
    [Description("Transit rate.")]
    protected TVariable[] RT = new TVariable[Nmax];

    /// <summary>
    /// Count of active transit compartments; the arrays hold Nmax entries but only the first N are
    /// used.
    /// </summary>
    protected int N = Nmax;

    public TTransit() : base()
    {
      Mode.AddOption(3,"Mean Transit Time (MTT)");
      for (int I=0; I<Nmax; I++)
      {
        AA[I] = new TDifVariable(TQuantity.Amount.DefUnit,0.0);
        RT[I] = new TVariable(TQuantity.Rate.DefUnit,0.0,true);
      }
      Ncomp.MinValue = 1;
      Ncomp.MaxValue = Nmax;
    }

    public override void Connect()
	  {
		  base.Connect();
      // Clamps the setting to 1..Nmax, e.g. Ncomp 3.7 gives 3, 0 gives 1 and 25 gives 20.
      N = Math.Min(Math.Max(1,(int)Ncomp.Value),Nmax);
      // Drops the unused entries from index N upward from the model's symbols.
      Model.RemoveSymbol(AA,N,Nmax-1);
      Model.RemoveSymbol(RT,N,Nmax-1);
	  }

    public override void Final()
    {
      // MTT is editable only in mode 3, the option added in the constructor.
      MTT.ReadOnly = (Mode.Value != 3);
      base.Final();
      ConvertParameters(kxy,CL,txy,MTT);
    }

    public override void CalcNorm()
    {
      base.CalcNorm();
      if (!MTT.ReadOnly)
      {
        // Counts Ncomp+1 steps, e.g. Ncomp 3 and MTT 8 give kxy 0.5 and txy = ln2/0.5 ≈ 1.39.
        kxy.Value = (Ncomp.Value+1)/MTT.Value;
        CL.Value = kxy.Value*Vx.Value;
        txy.Value = ln2/kxy.Value;
      }
      else
      {
        // When MTT is read-only, it is derived back from kxy by the same relation.
        MTT.Value = (Ncomp.Value+1)/kxy.Value;
      }

      R.Value = kxy.Value*Ax.Value;

      A.Value = 0.0;
      for (int i=0; i < N; i++)
      {
        A.Value += AA[i].Value;
        RT[i].Value = kxy.Value*AA[i].Value;
      }
    }

    public override void CalcDiff()
    {
      // Source material enters AA[0], passes down the chain at rate RT[i], and leaves the last
      // slot into Ay, scaled by the mole ratio MWR.
      Ax.Delta   -= R.Value;
      AA[0].Delta  += R.Value;
      for (int i=0; i < N-1; i++)
      {
        AA[i].Delta   -= RT[i].Value;
        AA[i+1].Delta  += RT[i].Value;
      }
      AA[N-1].Delta  -= RT[N-1].Value;
      Ay.Delta       += RT[N-1].Value*MWR;
    }
  }

	[Target(typeof(TCompartment))]
	[Source(typeof(TOutput))]
	[Description("Transfer class describing unidirectional first order metabolism using metabolized fraction fm as parameter.")]
	public class TMetabolism : BTransfer
	{
		[Description("Source elimination rate.")]
		public TVariable R=new TVariable("R",ExtLocation.Source,true);
		[Description("Metabolite amount.")]
		public TDifVariable Ay=new TDifVariable("A",ExtLocation.Target,true);
		[Description("Fraction metabolized.")]
		public TParameter fm=new TParameter(TQuantity.None.DefUnit,1.0);

		public TMetabolism() : base()
		{
		}			

	  public override void Connect()
	  {
		  CopySubstance(R.Object,this);
		  // Mole ratio between target and source substances, used to scale the metabolite amount.
		  MWR=MolRatio(Ay.Object,R.Object);
	  }

		public override void CalcDiff()
		{
      // Only the fraction fm of the source elimination rate appears as metabolite.
      Ay.Delta += R.Value*fm.Value*MWR;
		}
  }

  [Description("Transfer class describing bidirectional first order concentration gradient driven transport using rate constant k as parameter.")]
  [Source(typeof(TCompartment),typeof(TVirtual),typeof(BTool))]
  [Target(typeof(TVirtual))]
  [Direction(EDirection.BiDirectional)]
  public class TLink : BTransfer
  {
    [Description("Operational mode.")]
    public TOptConstant Mode=new TOptConstant();
    [Description("Concentration in source compartment.")]
    public TVariable Cx=new TVariable("C",ExtLocation.Source,true);
    [Description("Concentration in destination compartment.")]
    public TDifVariable Cy=new TDifVariable("C",ExtLocation.Target,true);
    [Description("Equilibrium rate constant.")]
    public TParameter k=new TParameter(TQuantity.FRate.DefUnit,0.1);
    [Description("Half-Life.")]
    public TParameter th=new TParameter(TQuantity.Time.DefUnit,TLink.ln2/0.1,true);

    public TLink() : base()
    {
      Mode.AddOption(0,"Rate");
      Mode.AddOption(1,"Half-Life");
    }

    public override void Connect()
	  {
      CopySubstance(Cx.Object,this);
		  CopySubstance(Cx.Object,Cy.Object);
	  }

    public override void Final()
    {
      k.ReadOnly = (Mode.Value != 0);
      th.ReadOnly = (Mode.Value != 1);
      ConvertParameters(k,th);
    }

    public override void CalcNorm()
    {
      // Whichever parameter is editable drives the other, e.g. k 0.1 gives th ≈ 6.93.
      if (!k.ReadOnly) th.Value = TLink.ln2/k.Value;
      else if (!th.ReadOnly) k.Value = TLink.ln2/th.Value;
    }

    public override void CalcDiff()
    {
      // Moves Cy toward Cx at rate k; Cx gets no opposite term here.
      Cy.Delta += k.Value*(Cx.Value-Cy.Value);
    }
  }

  [NoInstance]
  [Description("EV absorption input class (1-st-order alternative implementation).")]
  public class TAbsorptionA : TAbsorption
  {
    public override void PreStep()
    {
      // Clears the rate at each step so that EventRun can rebuild it from the active doses.
      R.Value = 0.0;
    }

    public override void CalcNorm()
    {
      // Keeps the remaining amount from going below zero.
      if (A.Value < 0)
      {
        A.Value = 0.0;
      }
    }

    public override void CalcDiff()
    {
      A.Delta   -= R.Value;
	    Ay.Delta  += R.Value*MWR;
    }

    public override void EventRun()
    {
      // Adds each dose's first-order absorption rate, e.g. k 1, F 1, Dose 100 and zero elapsed
      // time give 100.
      R.Value += k.Value*F.Value*Dose.Value*Math.Exp(-k.Value*(Sys.Tsim.Value-Tnul.Value-t0.Value));
    }

  }

  [Description("IV infusion input class.")]
  public class TInfusion : TInput
  {
    [Description("Infusion rate.")]
    public TVariable R = new TVariable(TQuantity.Rate.DefUnit,0.0,true);

    public override void CalcDiff()
    {
      Ay.Delta += R.Value*MWR;
    }

    public override void EventOn()
    {
      // A positive duration adds Dose/Tdur to the rate, e.g. 100 over 2 gives 50, and EventOff
      // takes the same amount off, so overlapping infusions stack; a zero duration adds the whole
      // dose at once.
      if (Tdur.Value > 0) R.Value += Dose.Value/Tdur.Value; else Ay.Value += Dose.Value*MWR;
    }

    public override void EventOff()
    {
      if (Tdur.Value > 0) R.Value -= Dose.Value/Tdur.Value;
    }
  }

  [NoInstance]
  [Description("IV infusion input class (alternative implementation).")]
  public class TInfusionA : TInput
  {
    [Description("Infusion rate.")]
    public TVariable R = new TVariable(TQuantity.Rate.DefUnit,0.0,true);

    public override void PreStep()
    {
      // Unlike TInfusion, the rate is rebuilt each step from the running events rather than kept
      // between on and off events.
      R.Value = 0.0;
    }

    public override void CalcDiff()
    {
      Ay.Delta += R.Value*MWR;
    }

    public override void EventRun()
    {
      if (Tdur.Value > 0) R.Value += Dose.Value/Tdur.Value;
    }

    public override void EventOn()
    {
      if (Tdur.Value == 0) Ay.Value += Dose.Value*MWR;
    }
  }

  [Description("IV bolus injection input class.")]
  public class TInjection : TInput
  {
    public override void EventOn()
    {
      // Adds the whole dose to the target at once, scaled by MWR.
      Ay.Value = Ay.Value + Dose.Value*MWR;
    }
  }
}
