/*
 * Describes a reference tool that holds target-range values (Min, Max, Ave), a toxic value, a Mic
 * value, a preferred dosing interval and loading- and maintenance-target choices, with TReferenceE
 * as a variant of it. The constructor fills both option lists from their enums and sets display
 * flags, colours and line widths. On Connect the unit of M is given to the five value variables
 * and locked, so targets are stated in the same unit. Defaults give a 40–60 window averaging 50.
 */
using System;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PatLib;
using Sysatro.Edsim.PolExp;

namespace Sysatro.Edsim.ModObj
{
    [Description("Tool class for representing reference values.")]
    public class TReference : TTool
    {
        [Description("Minimum target value.")]
        public TVariable Min = new TVariable(TQuantity.None.DefUnit, 40);

        [Description("Maximum target value.")]
        public TVariable Max = new TVariable(TQuantity.None.DefUnit, 60);

        [Description("Average target value.")]
        public TVariable Ave = new TVariable(TQuantity.None.DefUnit, 50);

        [Description("Toxic value.")]
        public TVariable Tox = new TVariable(TQuantity.None.DefUnit, 0);

        [Description("Minimal inhibitory concentration.")]
        public TVariable Mic = new TVariable(TQuantity.None.DefUnit, 0);

        [Description("Preferred dosing interval time.")]
        public TConstant Tint = new TConstant(TQuantity.Time.DefUnit, 12);

        [Description("Loading dose target.")]
        public TOptConstant LTarget = new TOptConstant(TQuantity.None.DefUnit, (int)ELTarget.AUTO);

        [Description("Maintenance dose target.")]
        public TOptConstant MTarget = new TOptConstant(TQuantity.None.DefUnit, (int)EMTarget.AVE_AUTO);

        public TReference()
            : base()
        {
            // Each enum member becomes an option keyed by its integer value and labelled with its
            // name, so the stored option integer maps straight back to the ELTarget or EMTarget
            // member.
            foreach (ELTarget t in Enum.GetValues(typeof(ELTarget))) LTarget.AddOption((int)t, t.ToString());
            foreach (EMTarget t in Enum.GetValues(typeof(EMTarget))) MTarget.AddOption((int)t, t.ToString());
            // data is observed
            Min.Observed = Max.Observed = true;
            // colors
            Min.Color = Max.Color = Mic.Color = 0x000000;
            // Colours are 24-bit RGB integers: the range limits and Mic share 0x000000, while Ave
            // and Tox share 0xFF0000.
            Ave.Color = Tox.Color = 0xFF0000;
            Min.Line = Max.Line = Mic.Line = Ave.Line = Tox.Line = 1;
        }

        public override void Connect()
        {
            base.Connect();
            // Runs after base.Connect, so it reads M as the base class leaves it once connected.
            SetUnits(M);
        }

        private void SetUnits(TSymbol S)
        {
            // With no symbol or no unit the five variables keep the dimensionless default unit
            // they were created with.
            if (S != null && S.Unit != null)
            {
                // Each variable gets its own new TUnit built from S.Unit, so fixing or changing
                // one does not touch the others.
                Min.Unit = new TUnit(S.Unit);
                Max.Unit = new TUnit(S.Unit);
                Ave.Unit = new TUnit(S.Unit);
                Tox.Unit = new TUnit(S.Unit);
                Mic.Unit = new TUnit(S.Unit);
                // Marking the units fixed keeps them locked to M's unit.
                Min.Unit.IsFixed = true;
                Max.Unit.IsFixed = true;
                Ave.Unit.IsFixed = true;
                Tox.Unit.IsFixed = true;
                Mic.Unit.IsFixed = true;
            }
        }
    }

    [Description("Tool class for representing effect reference values.")]
    public class TReferenceE : TReference
    {
        public TReferenceE()
            : base()
        {
            M.ExtName = "E";
        }
    }
}
