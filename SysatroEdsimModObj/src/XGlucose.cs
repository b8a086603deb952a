/*
 * Models plasma glucose as a compartment whose amount is pulled toward a basal level by a
 * first-order term and lowered by an insulin effect Ex read from its source compartment. CalcNorm
 * converts concentrations and caches the private values that CalcDiff then uses, so CalcNorm must
 * run first in each step.
 */
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
[MaxInOut(0, 0)]
[Description("Insuline compartment (glucose minimal model).")]
[Target(typeof(BOutput), typeof(BTransfer), typeof(BTool))]
[Source(typeof(XInsulin), typeof(BInput), typeof(BTransfer))]
[Direction(EDirection.UniDirectional, typeof(XInsulin))]
public class XGlucose : TCompartment
{
    public TVariable    Ex  = new TVariable("Ex", ExtLocation.Source, true, null);
    [Description("Basal glucose plasma concentration.")]
    public TParameter   Css = new TParameter();
    [Description("Glucose plasma threshold concentration.")]
    public TParameter   Ch  = new TParameter();
    [Description("Glucose utilization rate")]
    public TParameter   kgu = new TParameter();
    [Description("Glucose effectiveness.")]
    public TVariable    Sg  = new TVariable(true); 

    private double X, G, Gb, dG, P1;

    public XGlucose()
    {
        FixedSubstance = true;

        A.Unit   = new TUnit(TQuantity.Amount.Units["mg"]);
        C.Unit   = new TUnit(TQuantity.Conc.Units["mg/dL"]);
        Css.Unit = new TUnit(TQuantity.Conc.Units["mg/dL"]);
        Ch .Unit = new TUnit(TQuantity.Conc.Units["mg/dL"]); 
        kgu.Unit = new TUnit(TQuantity.FRate.Units["1/h"]);
        Sg .Unit = new TUnit(TQuantity.FRate.Units["1/h"]);

        Css.UnitValue = 90.0;
        Ch .UnitValue = 100;
        V  .UnitValue = 9.8;
        kgu.UnitValue = 2.75;
    }

    // initializes the object
    public override void Init()
    {
        Substance = new TSubstance("Glucose", 180.16);
    }

    // finalizes the object
    public override void Final()
    {
        // Starts the amount at basal concentration times volume, so the model begins at steady
        // state while Ex is zero.
        A.Vini = Css.Value * V.Value;
    }

    public override void CalcNorm()
    {
        base.CalcNorm();

        X   = Ex.Value;

        G   = C.Value / 10;                        // mmol/L
        Gb  = Css.Value / 10;                      // mmol/L
        P1  = kgu.Value;                           // 1/h
        Sg.Value = P1;                             // glucose effectiveness [1/hr]
    }

    public override void CalcDiff()
    {
        // At G = Gb with X = 0 the derivative is zero; a positive insulin effect X pulls G below
        // basal.
        dG   = - (P1 + X) * G + P1 * Gb;           // MIM P18 [mmol/L/h]
        // Multiplying by 10 undoes the division made in CalcNorm, and scaling by volume turns the
        // concentration rate into an amount rate.
        A.Delta += dG * V.Value * 10;
    }
}
}
