/*
 * Defines three transfer processes that add their rates to amount Deltas in CalcDiff: passive
 * diffusion into linked compartments, first-order metabolism from linked sources into a target,
 * and first-order transport between two amounts. Connect collects linked compartments from
 * Model.Links and fixes substances, so it must run before CalcDiff. PTransport computes its rate
 * in CalcNorm and reuses it in CalcDiff and Rate.
 */
using Sysatro.Edsim.ModLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sysatro.Edsim.ModObj {
    /// <summary>
    /// Exchanges amount between its source and each compartment linked as a target. The rate is
    /// proportional to the difference in unbound concentrations, so flow reverses when the target
    /// side is higher.
    /// </summary>
    [Description("Passive diffusion (into cell) driven by unbound concentration.")]
    [Source(typeof(IAmountVolume))]
    [Target(typeof(TCompartment))]
    [MaxInOut(1, 0)]
    [Direction(EDirection.BiDirectional)]
    public class PDiffusion : BTransfer, IOutput, IInput {
        [Description("Amount in source compartment.")]
        public TDifVariable Ax = new TDifVariable("A");
        
        [Description("Concentration in source compartment.")]
        public TVariable Cx = new TVariable("C");

        [Description("Fraction unbound in plasma.")]
        public TParameter fux = new TParameter("fu");

        [Description("Diffusion clearance.")]
        public TParameter CL = new TParameter(TQuantity.Flow.DefUnit, 1d);

        /// <summary>
        /// Filled only by Connect. While it is empty, CalcDiff changes nothing.
        /// </summary>
        List<TCompartment> targets = new List<TCompartment>();

        public override void Connect() {
            // Only links that start at this process and end at a TCompartment are kept.
            targets = (from lnk in Model.Links where lnk.source == this && lnk.target is TCompartment
                       select lnk.target as TCompartment).ToList();
            CopySubstance(Ax.Object, this);
            FixedSubstance = true;
            foreach (TCompartment target in targets) {
                // Each target gets the source's substance, so both sides of the exchange carry the
                // same substance.
                CopySubstance(Ax.Object, target);
                target.FixedSubstance = true;
            }
        }
 
        public override void CalcDiff() {
            foreach (TCompartment tar in targets) {
                // With CL = 1, source fu·C = 2 and target fu·C = 0.5, rat is 1.5. That amount is
                // added to the target and removed from the source, so the total is conserved.
                double rat = CL.Value * (fux.Value * Cx.Value - tar.fu.Value * tar.C.Value);
                tar.A.Delta += rat;
                Ax.Delta += -rat;
            }
        }
    }

    /// <summary>
    /// Removes amount from each compartment linked as a source, at CL times unbound molar
    /// concentration, and adds that molar rate times STM to the target amount.
    /// </summary>
    [Description("Transfer class describing unidirectional first order metabolism.")]
    [Source(typeof(TCompartment))]
    [Target(typeof(TCompartment))]
    [MaxInOut(0, 1)]
    public class PMetabolism : BTransfer, IOutput, IInput {
        [Description("Amount in target compartment.")]
        public new TDifVariable Ay = new TDifVariable("A", ExtLocation.Target);

        [Description("Metabolic clearance.")]
        public TParameter CL = new TParameter(TQuantity.Flow.DefUnit, 1d);

        [Description("Stoichiometry.")]
        public TConstant STM = new TConstant(TQuantity.None.DefUnit, 1d);

        List<TCompartment> sources = new List<TCompartment>();

        public override void Connect() {
            sources = (from lnk in Model.Links where lnk.target == this && lnk.source is TCompartment
                       select lnk.source as TCompartment).ToList();
        }

        public override void CalcDiff() {
            foreach (TCompartment src in sources) {
                // Molar values are used so that STM applies per mole. With STM = 2, the target
                // gains two moles for each mole lost.
                double rat = CL.Value * src.fu.Value * src.C.MolValue;
                src.A.MolDelta += -rat;
                Ay.MolDelta += rat * STM.Value;
            }
        }
    }

    [Description("Transport class describing unidirectional first order material transport using rate constant k as parameter.")]
    [Source(typeof(IAmount))]
    [Target(typeof(IAmount))]
    public class PTransport : BTransfer, IOutput, IInput, IRate {
        [Description("Amount in source compartment.")]
        public new TDifVariable Ax = new TDifVariable("A", ExtLocation.Source);
        
        [Description("Amount in destination compartment.")]
        public TDifVariable Ay = new TDifVariable("A", ExtLocation.Target);
        
        [Description("Forward fractional rate constant.")]
        public TParameter k = new TParameter(TQuantity.FRate.DefUnit, 0.1);
        
        [Description("Transport rate.")]
        public TVariable R = new TVariable(TQuantity.Rate.DefUnit, 0.0, true);

        public override void Connect() {
            CopySubstance(Ax.Object, this);
            FixedSubstance = true;
        }

        public override void CalcNorm() {
            // With k = 0.1 and Ax = 50, R is 5. CalcDiff moves that rate from Ax to Ay, and Rate
            // returns it.
            R.Value = k.Value * Ax.Value;
        }

        public override void CalcDiff() {
            Ax.Delta += -R.Value;
            Ay.Delta += +R.Value;
        }

        public override double Rate(TObject obj) {
            return R.Value;
        }
    }
}
