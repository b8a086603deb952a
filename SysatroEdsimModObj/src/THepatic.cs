using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Hepatic elimination output class (1st-order).
    /// </summary>
    [Description("Hepatic elimination output class (1st-order).")]

    public class THepatic : TOutput
    {
        /// <summary>
        /// Operational mode.
        /// </summary> 
        [Description("Operational mode.")]
        public TOptConstant Mode = new TOptConstant();

        /// <summary>
        /// Maximal elimination rate constant.
        /// </summary> 
        [Description("Maximal elimination rate constant.")]
        public TParameter Vmax = new TParameter(TQuantity.Rate.DefUnit, 1, true);

        /// <summary>
        /// Michaelis-Menten constant.
        /// </summary> 
        [Description("Michaelis-Menten constant.")]
        public TParameter Km = new TParameter(TQuantity.Conc.DefUnit, 0.1, true);

        /// <summary>
        /// Intrinsic Clearance.
        /// </summary> 
        [Description("Intrinsic Clearance.")]
        public TParameter CLint = new TParameter(new TUnit(TQuantity.Flow.DefUnit), 0.1, true);

        /// <summary>
        /// Clearance.
        /// </summary> 
        [Description("Clearance.")]
        public TParameter CL = new TParameter(new TUnit(TQuantity.Flow.DefUnit), 0.1, true);

        /// <summary>
        /// Fractional elimination rate constant.
        /// </summary> 
        [Description("Fractional elimination rate constant.")]
        public TParameter k = new TParameter(TQuantity.FRate.DefUnit, 0.1, true);

        /// <summary>
        /// Fraction unbound.
        /// </summary> 
        [Description("Fraction unbound.")]
        public TParameter fux = new TParameter("fux", ExtLocation.Source, true);

        /// <summary>
        /// Hepatic plasma flow.
        /// </summary> 
        [Description("Hepatic plasma flow.")]
        public TParameter Qhpx = new TParameter("Qhp", ExtLocation.Source, true);

        /// <summary>
        /// Hepatic extraction ratio.
        /// </summary> 
        [Description("Hepatic extraction ratio.")]
        public TParameter Ehx = new TParameter("Eh", ExtLocation.Source, true);

        /// <summary>
        /// Construct a THepatic object.
        /// </summary>
        public THepatic()
        {
            // In mode 0, CLint is entered directly. In mode 1 it is derived from Vmax/Km.
            Mode.AddOption(0, "CLint");
            Mode.AddOption(1, "Km-Vmax");
        }

        /// <summary>
        /// Compatibility connect.
        /// </summary>
        public override void Connect()
        {
            base.Connect();
            // While connected, the extraction ratio is driven by this object, so it is locked on
            // the external side.
            Ehx.ReadOnly = true;
        }

        /// <summary>
        /// Compatibility disconnect.
        /// </summary>
        /// <param name="obj">Connected object to disconnect</param>
        public override void Disconnect(TObject obj)
        {
            base.Disconnect(obj);
            // The lock is released only when the object that owns Ehx is the one disconnecting.
            if (Ehx.Object == obj)
                Ehx.ReadOnly = false;
        }

        /// <summary>
        /// Perform post-creation system dependent initializations. This method is called by the simulator
        /// after the model file has been processed and the total model demographics is known.
        /// </summary>
        public override void Final()
        {
            // Only the inputs that the chosen mode actually uses stay editable and visible.
            CLint.ReadOnly = Mode.Value != 0;
            Km.ReadOnly = Km.Hidden = Mode.Value != 1;
            Vmax.ReadOnly = Vmax.Hidden = Mode.Value != 1;
            CalcNorm();
        }

        /// <summary>
        /// Calculate for each iteration.
        /// </summary>
        public override void CalcNorm()
        {
            if (Mode.Value == 1)
            {
                // Km must be non-zero in mode 1. For example, Vmax = 1 and Km = 0.1 gives CLint =
                // 10.
                CLint.Value = Vmax.Value / Km.Value;
            }
            // This is the well-stirred liver model. For example, CLint = 10, fu = 0.5 and Qhp = 45
            // gives Eh = 5/50 = 0.1 and CL = 4.5. The result is undefined if CLint·fu + Qhp is
            // zero.
            Ehx.Value = CLint.Value * fux.Value / (CLint.Value * fux.Value + Qhpx.Value);
            CL.Value = Ehx.Value * Qhpx.Value;
            if (Vx.Value != 0)
                k.Value = CL.Value / Vx.Value;
            else
                k.Value = 0;

            // The rate uses the total source amount, which is consistent with CL being defined on
            // the total volume Vx.
            R.Value = k.Value * Ax.Value;
        }
    }
}
