/*
 * Simulates plasma insulin and its remote effect Ex for the minimal model. XInsulin reads glucose
 * concentration and threshold from its target compartment. It lets insulin decay toward basal,
 * adds secretion while glucose stays above the threshold, and integrates Ex, which XGlucose reads
 * as its uptake driver. XInsulinEx turns the secretion constant k0i into a sigmoid function of a
 * drug concentration from its source and sets it before the base normalization. CalcNorm caches
 * values in private fields that CalcDiff reads, so it must run first in each step.
 */
using System;

using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
[MaxInOut(0, 0)]
[Description("Insuline compartment (insulin minimal model).")]
[Target(typeof(XGlucose), typeof(BOutput), typeof(BTransfer), typeof(BTool))]
[Source(typeof(BInput), typeof(BTransfer))]
[Direction(EDirection.UniDirectional, typeof(TCompartment))]
public class XInsulin : TCompLinked
{
    [Description("Glucose concentration in target compartment.")]
    public TVariable      Cg  = new TVariable("C", ExtLocation.Target, true, null);

    [Description("Glucose threshold concentration in target compartment.")]
    public TParameter     Cgh = new TParameter("Ch", ExtLocation.Target, true, null);

    [Description("Insulin effect.")]
    public TDifVariable   Ex  = new TDifVariable();

    [Description("Basal insuline plasma concentration.")]
    public TParameter     Css = new TParameter();

    [Description("Glucose dependent insuline production rate.")]
    public TParameter     k0i = new TParameter();

    [Description("Plasma insuline elimination rate.")]
    public TParameter     ki0 = new TParameter();

    [Description("Interstitial insuline output rate.")]
    public TParameter     kx0 = new TParameter();

    [Description("Interstitial insuline input rate.")]
    public TParameter     kix = new TParameter();

    [Description("Insuline sensitivity.")]
    public TVariable      Si  = new TVariable(true); 
  
    private double I, X, G, Ib, dI, dX, P2, P3, n, gama, h, th, t;

    // initializes the external links & properties
    public XInsulin()
    {
        A.Unit   = new TUnit(TQuantity.Amount.Units["U"]);
        C.Unit   = new TUnit(TQuantity.Conc.Units["mU/L"]);

        Css.Unit = new TUnit(TQuantity.Conc.Units["mU/L"]);
        Ex.Unit  = new TUnit(TQuantity.FRate.Units["1/h"]);
        k0i.Unit = new TUnit(TQuantity.FRate.Units["1/h"]);
        ki0.Unit = new TUnit(TQuantity.FRate.Units["1/h"]);
        kx0.Unit = new TUnit(TQuantity.FRate.Units["1/h"]);
        kix.Unit = new TUnit(TQuantity.FRate.Units["1/h"]);

        Css.Value = 5;
        V.Value   = 17.5;
        k0i.Value = 50;
        ki0.Value = 5;
        kx0.Value = 0.8;
        kix.Value = 0.015;

        FixedSubstance = true;
    } 

    // initializes the object
    public override void Init()
    {
        Substance = new TSubstance("Insulin", 144.0);
    }

    // finalizes the object
    public override void Final()
    {
        // The initial amount is basal concentration times volume, so insulin starts at its basal
        // level.
        A.Vini = Css.Value * V.Value;
    }

    public override void CalcNorm()
    {
        base.CalcNorm();

        X   = Ex.Value;

        I   = C .Value;                            // insuline concentration [mU/L]
        G   = Cg.Value / 10;                       // glucose concentration [mmol/L]
        h   = Cgh.Value / 10;                      // glucose threshold [mmol/L]
        Ib  = Css.Value;                           // basal insuline plama concentration [mU/L]
        n   = ki0.Value;                           // elimination rate [1/h]
        gama= k0i.Value;                           // proportionality constant [(mU/L)/(mmol/L*min)] 
        P2  = kx0.Value;                           // elimination rate [1/h]
        P3  = kix.Value;                           // output  [(L/mU)/h^2]
        t   = Sys.Tsim.Value;
   
        // th keeps the last simulated time at which glucose was at or below the threshold. Once G
        // rises above h, th stops changing, so t - th measures how long glucose has stayed above
        // it. If G starts above h, th keeps its default of 0.
        if (G <= h)                                //  time t when glucose increases over the threshold
        {
            th = t;               
        }
        // Recomputed every step from the current kx0 and kix; if kx0 is zero the result is
        // infinite.
        Si.Value = P3 / P2;                        // insulin sensitivity
    }

    // calculates the derivatives
    public override void CalcDiff()
    {
        // Decay toward basal: n = 5, I = 7 and Ib = 5 give -10.
        dI  = - n * (I-Ib);                        // MIM P19 [mU/L/h]

        if (G > h)                                 // MIM P34 
        {
            // Secretion grows with both the excess and its duration: gama = 50, G - h = 2 and t -
            // th = 0.1 add 10.
            dI += gama * (G - h) * (t - th);       
        }

        // Ex decays at rate P2 and is fed by insulin above basal; at I = Ib it only decays.
        dX  = - P2 * X + P3 * (I - Ib);            // MIM P17 [h-2]

        // Concentration rate times volume gives the amount rate for the compartment.
        A.Delta  += dI * V.Value;
        Ex.Delta += dX;
    }
}

[MaxInOut(0, 0)]
[Description("Drug modulated insulin compartment object (extended insulin minimal model).")]
[Target(typeof(XGlucose), typeof(BOutput), typeof(BTransfer), typeof(BTool))]
[Source(typeof(TCompartment), typeof(BInput), typeof(BTransfer))]
public class XInsulinEx : XInsulin 
{
    [Description("Drug concentration in source compartment.")]
    public TVariable  Ce = new TVariable("C", ExtLocation.Source, true, null); 
    [Description("Effect in absence of drug.")]
    public TParameter E0 = new TParameter(TQuantity.None.DefUnit, 0.5, false);
    [Description("Maximum effect.")]
    public TParameter Emax = new TParameter(TQuantity.None.DefUnit, 50.0, false);
    [Description("Concentration of half-maximal effect.")]
    public TParameter EC50 = new TParameter(TQuantity.Conc.DefUnit, 100.0, false);
    [Description(" Hill-coefficient.")]
    public TParameter j    = new TParameter(TQuantity.None.DefUnit, 1, false);

    public XInsulinEx()
    {
        // k0i is derived from the drug effect in CalcNorm, so it is not entered directly.
        k0i.ReadOnly = true;
    }

    // connects with the parent object
    public override void Connect() 
    {
        // copy the substance to ex. (not binding)
        TObject tobj = new TObject();
        tobj.Name = Name;
        // A new object named like this compartment receives the substance of the drug's source
        // compartment, and EC50 is then attached to it.
        CopySubstance(Ce.Object, tobj);

        // connect the external link
        EC50.Object = tobj;
    }
    // calculates normalized variables & constants
    public override void CalcNorm()
    {
        double e0   = E0.Value;                              // nonstimulated portion
        double es   = Emax.Value - E0.Value;                 // max stimulated portion
        double q    = Math.Pow(Ce.Value, j.Value);
        double qmax = Math.Pow(EC50.Value, j.Value) + Math.Pow(Ce.Value, j.Value); 
        // Emax model: with the defaults E0 = 0.5, Emax = 50, EC50 = 100 and j = 1, a Ce of 100
        // gives q = 100, qmax = 200 and k0i = 25.25, while a Ce of 0 leaves k0i at E0.
        k0i.Value   = e0 + es * q / qmax;

        // This runs after k0i is set, so the base CalcNorm copies the updated value into gama for
        // the same step.
        base.CalcNorm();
    }
}

}
