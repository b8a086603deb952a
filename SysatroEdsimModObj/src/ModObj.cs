/*
 * Pharmacodynamic models that turn a drug concentration C into an effect through baseline E0,
 * maximum Emax, half-maximal EC50 and Hill coefficient j. TBacteria integrates a bacterial count N
 * with dN = (BGR − BKR)·N, and each subclass sets the two rates in CalcNorm after calling
 * base.CalcNorm, so pN and E are refreshed first. TResponse integrates an indirect response, and
 * the TInteraction subclasses combine two drugs into one effect E. In Final, shared values are
 * copied from the a side to the b side and locked read-only; Disconnect lifts those locks when the
 * object feeding a locked value is detached.
 */
using System;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.NumLib.Fitting;
using Sysatro.Edsim.NumLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Two-drug base: each drug quantity is declared twice under the same external name, and the
    /// member ending in a differs from the one ending in b only in the last constructor argument.
    /// </summary>
    [Source(typeof(TEffect))]
    [Description("Interaction base class. You cannot create TInteraction objects.")]
    [NoInstance]
    [MaxInOut(2, 0)]
    [Target(typeof(TEffect), typeof(BTool))]
    public class TInteraction: BEffect {

        [Description("Operational mode.")]
        public TOptConstant Modea = new TOptConstant("Mode", ExtLocation.Source, true, false);

        [Description("Operational mode.")]
        public TOptConstant Modeb = new TOptConstant("Mode", ExtLocation.Source, true, true);

        [Description("Concentration drug A in attached effect object.")]
        public TVariable Ca = new TVariable("C", ExtLocation.Source, true, false);

        [Description("Concentration drug B in attached interactant effect object.")]
        public TVariable Cb = new TVariable("C", ExtLocation.Source, true, true);

        [Description("Concentration of drug A of half-maximal effect.")]
        public TParameter EC50a = new TParameter("EC50", ExtLocation.Source, true, false);

        [Description("Concentration of drug B of half-maximal interactant effect.")]
        public TParameter EC50b = new TParameter("EC50", ExtLocation.Source, true, true);

        [Description("Effect in absence of drug A and drug B.")]
        public TParameter E0a = new TParameter("E0", ExtLocation.Source, true, false);

        [Description("Effect in absence of drug A and drug B.")]
        public TParameter E0b = new TParameter("E0", ExtLocation.Source, true, true);

        [Description("Maximum effect drug A.")]
        public TParameter Emaxa = new TParameter("Emax", ExtLocation.Source, true, false);

        [Description("Maximum effect interactant drug B.")]
        public TParameter Emaxb = new TParameter("Emax", ExtLocation.Source, true, true);

        [Description("Hill-coefficient drug A.")]
        public TParameter ja = new TParameter("j", ExtLocation.Source, true, false);

        [Description("Hill-coefficient drug B (interactant).")]
        public TParameter jb = new TParameter("j", ExtLocation.Source, true, true);

        [Description("Combined effect of drug A and drug B.")]
        public TVariable E = new TVariable(TQuantity.None.DefUnit, 0, true);

        public TInteraction()
        {
            // A symmetric range (MinValue = −MaxValue) with a linear distribution lets the
            // combined effect go below zero.
            E.LogDist = false;
            E.MinValue = -E.MaxValue;
            E.Weighting = EWeighting.OLSA;
        }

        public override void Connect()
        {
            // Unlike TEffect.Connect, which copies the substance from its concentration source, an
            // interaction keeps no substance.
            base.Substance = null;
        }

        public override void Final()
        {
            // The b side is forced to the a side's mode and baseline, so both drugs share one E0,
            // and it is then locked so the two cannot be edited apart.
            Modeb.Value = Modea.Value;
            E0b.Value = E0a.Value;

            Modeb.ReadOnly = true;
            E0b.ReadOnly = true;
        }

        public override void Disconnect(TObject obj)
        {
            // The locks are lifted only when the object feeding E0b is detached; detaching any
            // other object leaves them in place.
            if (E0b.Object == obj)
            {
                Modeb.ReadOnly = false;
                E0b.ReadOnly = false;
            }
        }

    }

    [Source(typeof(TCompartment), typeof(TVirtual), typeof(TEffect), typeof(BTool))]
    [Description("Effect base class. You cannot create TEffect objects.")]
    [NoInstance]
    [Target(typeof(BEffect), typeof(BTool))]
    public class TEffect : BEffect
    {
        public TEffect()
        {
            // E0 gets a symmetric range, but Emax's lower bound is taken from its current value,
            // so with the default 100 it becomes −100.
            E0.LogDist = false;
            E0.MinValue = -E0.MaxValue;
            Emax.LogDist = false;
            Emax.MinValue = -Emax.Value;
        }

        [Description("Concentration in attached compartment.")]
        public TVariable C = new TVariable("Cu", ExtLocation.Source, false, null);

        [Description("Effect in absence of drug.")]
        public TParameter E0 = new TParameter(TQuantity.None.DefUnit, 00, false);

        [Description("Maximum effect.")]
        public TParameter Emax = new TParameter(TQuantity.None.DefUnit, 100, false);

        [Description("Concentration of half-maximal effect.")]
        public TParameter EC50 = new TParameter(TQuantity.Conc.DefUnit, 50, false);

        [Description("Hill-coefficient.")]
        public TParameter j = new TParameter(TQuantity.None.DefUnit, 1, false);
        
        public override void Connect()
        {
            // The substance comes from the object that supplies C, and EC50 takes a copy of C's
            // unit when the two quantities differ, so C and EC50 are in comparable units in the
            // Hill terms.
            CopySubstance(C.Object, this);

            if (C.Unit != null && C.Unit.Quantity.Name != EC50.Quantity.Name)
            {
                EC50.Unit = new TUnit(C.Unit);
            }
        }
    }

    [Source(typeof(TCompartment), typeof(TVirtual), typeof(TEffect), typeof(BTool))]
    [Description("Bacterial growth model used as base class for antibiotic models. You cannot create TBacteria objects.")]
    [NoInstance, Target(typeof(BEffect), typeof(BTool))]
    public class TBacteria : TEffect
    {
        [Description("Number of bacteria.")]
        public TDifVariable N = new TDifVariable(TQuantity.None.DefUnit, 0, false);

        [Description("Logarithm of the number of bacteria.")]
        public TVariable pN = new TVariable(TQuantity.None.DefUnit, 0, "N", true);

        [Description("Generic effect (equals pN)")]
        public TVariable E = new TVariable(TQuantity.None.DefUnit, 0, true);

        [Description("Bacterial growth rate.")]
        public TVariable BGR = new TVariable(TQuantity.FRate.DefUnit, 1, true);

        [Description("Bacterial killing rate.")]
        public TVariable BKR = new TVariable(TQuantity.FRate.DefUnit, 1, true);

        [Description("Initial number of bacteria.")]
        public TParameter pN0 = new TParameter(TQuantity.None.DefUnit, 0, false);

        public override void Final()
        {
            base.Final();
            // pN0 is a base-10 logarithm: pN0 = 6 starts N at 1,000,000.
            N.Vini = Math.Pow(10, pN0.Value);
        }

        public override void CalcNorm()
        {
            // The clamp reports pN = 0 for any N below 1, including N = 0, where Log10 gives
            // negative infinity.
            pN.Value = Math.Max(Math.Log10(N.Value), 0);
            E.Value = pN.Value;
        }

        public override void CalcDiff()
        {
            // Net exponential growth or decline, with the rates set by the subclass CalcNorm; with
            // BGR = BKR the count stays constant.
            N.Delta = (BGR.Value - BKR.Value) * N.Value;
        }
    }

    [Description("Mic based bacterial killing model (Meagher).")]
    public class TKillMic : TBacteria
    {
        [Description("Log value of maximal velocity of bacterial growth.")]
        public TParameter pVmax = new TParameter(TQuantity.None.DefUnit, 0, false);

        [Description("Log value of CFU at which rate of replication is half-maximal.")]
        public TParameter pNh = new TParameter(TQuantity.None.DefUnit, 0, false);

        [Description("Non-drug related bacterial killing rate.")]
        public TParameter Kd = new TParameter(TQuantity.FRate.DefUnit, 0.1, false);

        [Description("Minimal inhibitory concentration.")]
        public TParameter Mic = new TParameter(TQuantity.Conc.DefUnit, 0.1, false);

        public override void CalcNorm()
        {
            base.CalcNorm();

            // Vmax and Nh are stored as base-10 logarithms.
            var Vmax = Math.Pow(10, pVmax.Value);
            var Nh = Math.Pow(10, pNh.Value);

            // The concentration is scaled by Mic before the Hill term, so EC50 is compared against
            // C/Mic rather than against C.
            var c = Math.Pow(C.Value / Mic.Value, j.Value);
            var ec = Math.Pow(EC50.Value, j.Value);

            // Killing is Kd plus a drug part that saturates at Kd·Emax. Example: C = Mic, EC50 =
            // 1, j = 1 gives a Hill term of 0.5, and Kd = 0.1 with Emax = 100 gives BKR = 0.1·51 =
            // 5.1.
            BKR.Value = Kd.Value * (1 + Emax.Value * c / (ec + c));
            // Growth slows as N rises, and is halved when N equals Nh.
            BGR.Value = Vmax / (Nh + N.Value);
        }
    }

    [Description("Static bacterial killing model (Zhi).")]
    public class TKillStatic : TBacteria
    {
        [Description("Maximal number of bacteria.")]
        public TParameter pNmax = new TParameter(TQuantity.None.DefUnit,10, false);

        [Description("Bacterial growth rate constant.")]
        public TParameter lambda = new TParameter(TQuantity.FRate.DefUnit, 1, false);

        [Description("Pharmacodynamic MIC.")]
        public TParameter zMIC = new TParameter(TQuantity.Conc.DefUnit, 1, false);

        [Description("Operational mode.")]
        public TOptConstant Mode = new TOptConstant();

        public TKillStatic()
        {
            Mode.AddOption(0, "EC50");
            Mode.AddOption(1, "zMIC");
        }

        public override void Final()
        {
            base.Final();
            // Mode picks whether EC50 (0) or zMIC (1) is the input; the other is read-only and
            // derived in CalcNorm.
            EC50.ReadOnly = !(Mode.Value == 0);
            zMIC.ReadOnly = !(Mode.Value == 1);
            ConvertParameters(EC50, zMIC);
        }

        public override void CalcNorm()
        {
            base.CalcNorm();

            // g is the factor for which C = EC50·g makes Emax·C^j/(EC50^j + C^j) equal lambda.
            // Example: lambda = 1, Emax = 3, j = 1 gives g = 0.5, and EC50 = 2 gives zMIC = 1. g
            // stays 0 when Emax equals lambda or j is 0.
            var g = 0D;
            if (Emax.Value != lambda.Value && j.Value != 0)
            {
                g = Math.Pow(lambda.Value / (Emax.Value - lambda.Value), 1 / j.Value);
            }

            if (!zMIC.ReadOnly)
            {
                if (g != 0)
                {
                    EC50.Value = zMIC.Value / g;
                }
                else
                {
                    // When g is 0 the ratio cannot be inverted, so in zMIC mode EC50 falls to 0.
                    EC50.Value = 0;
                }
            }
            else
            {
                zMIC.Value = EC50.Value * g;
            }

            var Nmax = Math.Pow(10, pNmax.Value);

            var c = Math.Pow(C.Value, j.Value);
            var ec = Math.Pow(EC50.Value, j.Value);

            BKR.Value = Emax.Value * c / (ec + c);
            // Logistic growth: the rate is lambda at N = 0 and reaches zero at Nmax = 10^pNmax.
            BGR.Value = lambda.Value * (1 - N.Value / Nmax);
        }

    }

    [Description("Adaptive bacterial killing model (resistance).")]
    public class TKillAdaptive : TKillStatic
    {
        [Description("Bacterial adaptation rate constant.")]
        public TParameter alpha = new TParameter(TQuantity.FRate.DefUnit, 1, false);

        public override void CalcNorm()
        {
            base.CalcNorm();
            // Growth is scaled by 1 − exp(−alpha·Tsim), which is 0 when Tsim is 0 and approaches 1
            // as Tsim grows.
            BGR.Value *= (1 - Math.Exp(-alpha.Value * Sys.Tsim.Value));
        }
    }

    [Description("Indirect response model (Jusko).")]
    public class TResponse : TEffect
    {
        [Description("Effector zero order formation rate.")]
        public TParameter Ksyn = new TParameter(TQuantity.FRate.DefUnit, 1, false);

        [Description("Effector zero order degradation rate.")]
        public TParameter Kout = new TParameter(TQuantity.FRate.DefUnit, 1, false);

        [Description("Effect.")]
        public TDifVariable E = new TDifVariable(TQuantity.None.DefUnit, 0, false);

        public TResponse()
        {
            E.LogDist = false;
            E.MinValue = -E.MaxValue;
            E.Weighting = EWeighting.OLSA;
        }

        public override void Final()
        {
            base.Final();
            // The integrated effect starts at the baseline E0.
            E.Vini = E0.Value;
        }

        public override void CalcDiff()
        {
            // The local E0 shadows the field of the same name, so the field is reached through
            // this.E0.
            double E0 = this.E0.Value;
            double Er = Emax.Value - this.E0.Value;

            double c = Math.Pow(C.Value, j.Value);
            double ec = Math.Pow(EC50.Value, j.Value) + Math.Pow(C.Value, j.Value);

            // e rises from E0 at C = 0 toward Emax as C grows, and is halfway between them at C =
            // EC50.
            var e = E0 + Er * c / ec;

            // Formation is scaled by e and loss is first order in E, so at steady state E =
            // Ksyn·e/Kout; with Ksyn = Kout, E tends to e.
            E.Delta = Ksyn.Value * e - Kout.Value * E.Value;
        }
    }



    [Description("'Greco Interaction Model.")]
    public class TSynergism : TInteraction
    {
        [Description("Greco a(lpha) parameter, indifferent (a=0), synergism (a>0), antagonism (a<0).")]
        public TParameter a = new TParameter(TQuantity.None.DefUnit, 0, false);

        public TSynergism()
        {
            // A symmetric range is needed because a is negative for antagonism.
            a.LogDist = false;
            a.MinValue = -a.MaxValue;
        }

        public override void Final()
        {
            base.Final();
            // The Greco solution uses one Emax for both drugs and fixes mode 1 on both sides, so
            // these values are locked.
            Modea.Value = Modeb.Value = 1;
            Emaxb.Value = Emaxa.Value;

            Modea.ReadOnly = Modeb.ReadOnly = true;
            Emaxb.ReadOnly = true;
        }

        public override void Disconnect(TObject obj)
        {
            base.Disconnect(obj);

            // Each side is unlocked separately, depending on which object feeds its Emax.
            if (Emaxa.Object == obj)
            {
                Modea.ReadOnly = false;
                Emaxa.ReadOnly = false;
            }

            if (Emaxb.Object == obj)
            {
                Modeb.ReadOnly = false;
                Emaxb.ReadOnly = false;
            }
        }

        public override void CalcNorm()
        {
            // For a candidate effect Eval, v50 is the Hill effect ratio. v and w are the
            // concentrations of drug A alone and drug B alone that give Eval; V50 and W50 use the
            // square root of that ratio. The function is zero where Ca/v + Cb/w +
            // a·Ca·Cb/(V50·W50) = 1.
            var f = new FuncProc(
                delegate (double Eval)
                {
                    double v, w, v50, V50, W50;
                    v50 = (Eval - E0a.Value) / (Emaxa.Value - Eval + E0a.Value);
                    v = EC50a.Value * Math.Pow(v50, 1 / ja.Value);
                    w = EC50b.Value * Math.Pow(v50, 1 / jb.Value);
                    V50 = EC50a.Value * Math.Pow(v50, 0.5 / ja.Value);
                    W50 = EC50b.Value * Math.Pow(v50, 0.5 / jb.Value);
                    return (Ca.Value / v) + (Cb.Value / w) + (a.Value * Ca.Value * Cb.Value / (V50 * W50)) - 1;
                }
            );

            double e;
            // The root is searched between Emaxa and E0a with tolerance 1E-6; if Solve returns
            // false, E keeps its previous value.
            if (Root.Solve(out e, Emaxa.Value, E0a.Value, 1E-6, f))
            {
                E.Value = e;
            }
        }
    }

    [Description("Competative Interaction Model.")]
    public class TAntagonism : TInteraction
    {
        public override void Final()
        {
            base.Final();
            // The competitive formula in CalcE has no exponents, so both Hill coefficients are
            // fixed at 1 and locked.
            ja.Value = jb.Value = 1;
            ja.ReadOnly = jb.ReadOnly = true;
        }

        public override void Disconnect(TObject obj)
        {
            base.Disconnect(obj);
            if (ja.Object == obj)
            {
                ja.ReadOnly = false;
            }
            else if (jb.Object == obj)
            {
                jb.ReadOnly = false;
            }
        }

        public override void CalcNorm()
        {
            // Mode 0 passes the maxima unchanged, while any other mode passes them as rises above
            // E0a.
            if (Modea.Value == 0)
            {
                E.Value = CalcE(Emaxa.Value, Emaxb.Value);
            }
            else
            {
                E.Value = CalcE(Emaxa.Value - E0a.Value, Emaxb.Value - E0a.Value);
            }
        }

        /// <summary>
        /// The parameters shadow the Emaxa and Emaxb fields, so Emaxa and Emaxb here are the values
        /// chosen by CalcNorm.
        /// </summary>
        private double CalcE(double Emaxa, double Emaxb)
        {
            // Each drug's EC50 is raised by the other drug's occupancy. Example: all
            // concentrations and EC50s equal to 1 give aa = bb = 3, so e = E0a + Emaxa/3 +
            // Emaxb/3.
            var aa = EC50a.Value * (1 + Cb.Value / EC50b.Value) + Ca.Value;
            var bb = EC50b.Value * (1 + Ca.Value / EC50a.Value) + Cb.Value;
            var e = E0a.Value;
            e += Emaxa * Ca.Value / aa;
            e += Emaxb * Cb.Value / bb;
            return e;
        }

    }
}
