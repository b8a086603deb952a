/*
 * Holds the times and levels of one dosing profile in standard units, tied to the regimen it
 * describes. Each Unit property converts one field to and from user units through TSymbol. Time
 * fields use the regimen input's Tint symbol, and level fields use its profile variable, so Reg
 * must be set before any Unit property is read or written. The analyzer reads Vmax, Vmin and Vave
 * from a regimen's ProfileS as the targets its load iterations converge on, and treats a Vmax of 0
 * as not yet calculated.
 */
using Sysatro.Edsim.ModLib;
    
namespace Sysatro.Edsim.DosLib
{
    /// <summary>Stores a profile </summary>
    public class Profile
    {
        public Regimen Reg;
        /// <summary>
        /// Times are stored in the standard unit of the input's Tint symbol; the first constructor
        /// sets Tdal to 0 and Ttop to 0.5 by default and leaves the rest at 0.
        /// </summary>
        public double Tmax, Tmin, Ttop, Tdal;
        public double Vmax, Vmin, Vtop, Vdal, Vdap, Vave, pSS;
        public double UnitTmin 
        {
            get { return TSymbol.UsrUnitValue(Reg.SInput.Tint, Tmin); }
            set { Tmin = TSymbol.StdUnitValue(Reg.SInput.Tint, value); }
        }
        public double UnitTmax
        {
            get { return TSymbol.UsrUnitValue(Reg.SInput.Tint, Tmax); }
            set { Tmax = TSymbol.StdUnitValue(Reg.SInput.Tint, value); }
        }
        public double UnitTdal
        {
            get { return TSymbol.UsrUnitValue(Reg.SInput.Tint, Tdal); }
            set { Tdal = TSymbol.StdUnitValue(Reg.SInput.Tint, value); }
        }
        public double UnitTtop
        {
            get { return TSymbol.UsrUnitValue(Reg.SInput.Tint, Ttop); }
            set { Ttop = TSymbol.StdUnitValue(Reg.SInput.Tint, value); }
        }
        public double UnitVmin
        {
            get { return TSymbol.UsrUnitValue(Reg.SMyVar, Vmin); }
            set { Vmin = TSymbol.StdUnitValue(Reg.SMyVar, value); }
        }
        public double UnitVmax
        {
            get { return TSymbol.UsrUnitValue(Reg.SMyVar, Vmax); }
            set { Vmax = TSymbol.StdUnitValue(Reg.SMyVar, value); }
        }
        public double UnitVdal
        {
            get { return TSymbol.UsrUnitValue(Reg.SMyVar, Vdal); }
            set { Vdal = TSymbol.StdUnitValue(Reg.SMyVar, value); }
        }
        public double UnitVtop
        {
            get { return TSymbol.UsrUnitValue(Reg.SMyVar, Vtop); }
            set { Vtop = TSymbol.StdUnitValue(Reg.SMyVar, value); }
        }
        public double UnitVdap
        {
            get { return TSymbol.UsrUnitValue(Reg.SMyVar, Vdap); }
            set { Vdap = TSymbol.StdUnitValue(Reg.SMyVar, value); }
        }
        public double UnitVave
        {
            get { return TSymbol.UsrUnitValue(Reg.SMyVar, Vave); }
            set { Vave = TSymbol.StdUnitValue(Reg.SMyVar, value); }
        }
        public Profile(Regimen reg, double tdal = 0, double ttop = 0.5)
        {
            Reg = reg;
            Tdal = tdal;
            Ttop = ttop;
        }
        /// <summary>Deep copy constructor</summary>
        public Profile(Profile prof)
        {
            // Reg is a reference, so the copy shares the same regimen; every double is copied by
            // value, so changing the copy's numbers leaves the source unchanged.
            Reg = prof.Reg;
            pSS = prof.pSS;
            Vave = prof.Vave;
            Vdap = prof.Vdap;
            Tmin = prof.Tmin; Tmax = prof.Tmax;
            Vmin = prof.Vmin; Vmax = prof.Vmax;
            Ttop = prof.Ttop; Tdal = prof.Tdal;
            Vtop = prof.Vtop; Vdal = prof.Vdal;
        }
    }
}
