using System;
using System.Linq;
using System.Reflection;
using Sysatro.Edsim.NumLib;

namespace Sysatro.Edsim.PolExp
{   
    /// <summary>
    /// Implements methods for performing pharmacokinetic and 
    /// pharmacodynamic calculations on polyexponetial models.
    /// </summary>
    public class PolyExp
    {

        // Constants

        const double MIN_TIME = 0.01;
        const double MAX_TIME = 9999.0;
        const double ACC_TIME = .0001;

        //-------------------------------------------------------------------
        // Data members

        // Pk target values         

        public double CmaxT = 2.0;   // target maximum concentration
        public double CminT = 1.0;   // target minimum concentration
        public double CaveT = 1.5;    // target average concentration (auc by interval)
        public double TintT = 12.0;   // target average time interval
        public double pSSdos = 99.0;  // percent steady state desired

        public ELTarget LTarget = ELTarget.OPTIMAL; // cacluation target for loading doses
        public EMTarget MTarget;                    // calculation target for maintenance dose
        public EMTarget STarget = EMTarget.AVE_MAX; // subtarget for average target (min or max)

        // Calculated profiles

        public Profile ProfileN = new Profile(0, 0.5);    // profile for maintenance doses (at ssdos)
        public Profile ProfileS = new Profile(0, 0.5);    // profile for loading dose (steady state)

        // Pk regimen parameters         

        public ERoa Roa = ERoa.IN;   // route of administration
        public double Tint = 24.0;   // dosing interval
        public double Dose;          // dose amount
        public int Ndos = 1;         // specified or calculated start dose number
        public double Tnul;          // start time
        public double Tinf;          // infusion duration

        public double LDose;         // loading dose
        public ERoa LRoa = ERoa.IN;  // route of administration of loading dose
        public PolyExp Load;         // loading dose regimen

        // Pk model parameters

        public int Nc = 1;   // number of compartments
        public int Ca = 1;   // central compartment (Ks)
        
        public double fu1 = 1.0;   // unbound fraction in V1 (central compartment)
        public double fu2 = 1.0;   // unbound fraction in V2 (peripheral compartment 1)
        public double fu3 = 1.0;   // unbound fraction in V3 (peripheral compartment 2)
        public double fu4 = 1.0;   // unbound fraction in V4 (peripheral compartment 3)
        public double fuy = 1.0;   // unbound fraction in Vy (linked compartment)

        public double[] fu = VBArray.Dim<double>(4);
        public double[] C = VBArray.Dim<double>(4);  // fractional populations
        public double[] L = VBArray.Dim<double>(4);  // macro rate constants

        public double Cb;    // blood concentration, compartment concentration where armcb mounted
        public double V1 = 1.0;  // central compartment
        public double Vy = 1.0;  // linked compartment

        public double k10;   // micro rate constants
        public double k20;
        public double k30;
        public double k40;
        public double ky0;
        public double k12;
        public double k21;
        public double k13;
        public double k31;
        public double k14;
        public double k41;
        public double kxy;

        public double t0;    // initial time (async model)
        public double ka = 1.0;     // absorption rate constant (EV)  
        public double F = 1.0;      // first pass uptake (EV)

        public double CL10;  // total plasma clearance
        public double CL20;  // total plasma clearance
        public double CL30;  // total plasma clearance
        public double CL40;  // total plasma clearance
        public double CLy0;  // total plasma clearance

        public double CL12; // inter compartmental clearance
        public double CL13; // inter compartmental clearance
        public double CL14; // inter compartmental clearance

        public double V2 = 1.0; // peripheral compartment
        public double V3 = 1.0;
        public double V4 = 1.0;
        public double k;     // elimination rate constant
        public double CL;    // elimination clearance
        public double Vb;    // elimination volume
        public double Vss;   // volume of distribution in steady state

        // Additional model parameters

        public double E0 = 0;     // baseline effect
        public double Emax = 100;   // maximal effect
        public double EC50 = 0.1; // comcentration where E is half Emax 
        public double hill = 1.0;   // Hill factor
        public double kelm;         // rate constant for matabolism
        public double kelr;         // rate constant for elimination

        //-------------------------------------------------------------------
        /// <summary>
        /// Calculates regimen parameters from Target parameters.
        /// </summary>
        /// <param name="idx">compartment for which to calculate doses</param>
        /// <param name="free">use free or total concentrations in dose calculation</param>
        /// <returns>Success</returns>
        public bool CalcReg(int idx = 1, bool free = true)
        {
            // The lag time is zeroed during planning so that targets are met on the dosing grid,
            // and it is restored at the end, also on an early return.
            double tnul = t0;
            t0 = 0.0;
            bool result = true;
            UpdateModel();
            Dose = 1;
            
            // A steady infusion always targets the average, and an average target forces a steady
            // infusion, so the two are always paired.
            if (Roa == ERoa.IFS)
            {
                MTarget = EMTarget.AVE;
            }
            if (MTarget == EMTarget.AVE)
            {
                Roa = ERoa.IFS;
            }
            if (Roa != ERoa.IFS) // start-up or maintenance dose calc
            {
                switch(MTarget)
                { 
                    case EMTarget.MIN_MAX: // interval and start dose calc
                        if (!CalcTint(idx, free)) 
                        { 
                            t0 = tnul;
                            return false;
                        }
                        if (!CalcDm(idx, free)) 
                        { 
                            t0 = tnul;
                            return false; 
                        }
                        break;
                    case EMTarget.AVE_AUTO: // start dose calc
                        // The minimum-based average is tried first; the maximum-based one is tried
                        // only if that fails. STarget keeps whichever ran last, and the loading
                        // dose later reads it.
                        if (!CalcDave(EMTarget.AVE_MIN, idx, free) 
                         && !CalcDave(EMTarget.AVE_MAX, idx, free)) 
                        { 
                            result = false; 
                        }
                        break;
                    case EMTarget.AVE_MIN:
                    case EMTarget.AVE_MAX: // start dose calc
                        if (!CalcDave(MTarget, idx, free))
                        { 
                            result = false; 
                        }
                        break;
                    case EMTarget.AVE_INT: // start dose calc
                        if (!CalcDauc(idx, free)) 
                        { 
                            result = false; 
                        }
                        break;
                    default:
                        t0 = tnul;
                        return false;
                }
            }
            // The loading dose needs the maintenance Dose and Tint from the switch above, so it
            // must come after it.
            if (!CalcDl(idx, free)) 
            { 
                result = false; 
            }
            if (Roa == ERoa.IFS) 
            {
                if (!CalcTinf(CaveT, idx, free)) 
                { 
                    result = false; 
                }
            }
            else
            {   
                if (!CalcNdos(idx)) 
                {
                    result = false; 
                }
                // The optimal loading dose is refined once the dose count is known, and the count
                // is then computed again with the new loading dose.
                if (LTarget == ELTarget.OPTIMAL)  
                {
                    if (!ReCalcDl(idx, free)) 
                    { 
                        result = false; 
                    }
                    if (!CalcNdos(idx)) 
                    {
                        result = false; 
                    }
                }
            }
            t0 = tnul;
            return result;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Calculates the number of dosing intervals required to 
        /// reach a specified percent of steady state.
        /// </summary>
        /// <param name="idx">compartment for which to calculate doses</param>
        /// <returns>Success</returns>
        public bool CalcNdos(int idx = 1)
        {
            if (Roa == ERoa.IFS) { return false; }
            Ndos = nSS(pSSdos, idx);
            // At least two doses, because the first slot belongs to the loading dose.
            if (Ndos < 2) { Ndos = 2; }
            return true;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Cacluates a specified profile of the regimen.
        /// </summary>
        /// <param name="ttop">time offset for top, relative to Tinf for infusion</param>
        /// <param name="tdal">time of dip at link time, counted from Tint</param>
        /// <param name="idx">compartment for which to calculate doses (by exception case only)</param>
        /// <param name="free">use free or total concentrations in dose calculation</param>
        /// <returns>Success</returns>
        /// <remarks>
        /// For non-infusions: a maximum ttop of +/- Tint is allowed, if larger value specified, ttop=0.<br/>
        /// For infusions:     positive or zero values allowed only.<br/>
        /// For dip:           a maximum tdal of +/- Tint is allowed, if larger value specified, tdal=0.  
        /// </remarks>
        public bool CalcProf(double ttop = 0.5, double tdal = 0.0, int idx = 1, bool free = true)
        {
            double tnul = t0;
            t0 = 0.0;
            UpdateModel();

            if (Roa != ERoa.IFS)
            {
                if (Roa == ERoa.IF) { ttop += Tinf; } // adjust top time for infusion period
                // Offsets beyond one interval are reset to 0, not extrapolated.
                if (Math.Abs(ttop) > Tint) { ttop = 0; } // do not calculate extrapolated values
                if (Math.Abs(tdal) > Tint) { tdal = 0; } // do not calculate extrapolated values

                ProfileS.Tmax = TmaxSS(idx, free);
                ProfileS.Tmin = Tint;
                ProfileS.Cmax = CmaxSS(idx, free);
                ProfileS.Cmin = CminSS(idx, free);
                ProfileS.Ttop = ttop;
                ProfileS.Tdal = tdal;
                ProfileS.Ctop = Conc(ttop, -1, idx, free);
                ProfileS.Cdal = Conc(tdal + Tint, -1, idx, free);
                ProfileS.Cdap = ProfileS.Cdal;
                ProfileS.Cave = AucSS(idx, free, true);
                ProfileS.pSS = 100;

                ProfileN.Tmax = Tmax(Ndos, idx, free);
                ProfileN.Tmin = Tint;
                ProfileN.Cmax = Cmax(Ndos, idx, free);
                ProfileN.Cmin = Cmin(Ndos, idx, free);
                ProfileN.Ttop = ttop;
                ProfileN.Tdal = tdal;
                ProfileN.Ctop = Conc(ttop, Ndos, idx, free);
                ProfileN.Cdal = Conc(tdal + Tint, Ndos, idx, free);
                // Without a previous dose, the trough before dose N falls back to the steady-state
                // trough.
                ProfileN.Cdap = ProfileS.Cdal;
                if (Ndos > 1) 
                { 
                    ProfileN.Cdap = Conc(tdal + Tint, Ndos - 1, idx, free); 
                }
                ProfileN.Cave = Auc(0, Ndos, false, idx, free, 0.0, null, true);
                ProfileN.pSS = pSS(Ndos, idx);

                if (Roa == ERoa.EV) 
                {
                    // For oral dosing the reported times are shifted by the lag time, which was
                    // zeroed during the calculation.
                    ProfileS.Tmax += tnul;
                    ProfileS.Tmin += tnul;
                    ProfileN.Tmax += tnul;
                    ProfileN.Tmin += tnul;
                    ProfileS.Ttop += tnul;
                    ProfileS.Tdal += tnul;
                    ProfileN.Ttop += tnul;
                    ProfileN.Tdal += tnul;
                }
            }
            else // infusion, calculated profile differs
            {
                // An infusion longer than 100 fast-phase half-lives (by rate) is refused; the
                // profile is left unchanged.
                if (Tinf > 100 / L[1]) { t0 = tnul; return false; }
                double tss = Tinf;
                // Steady-state concentration of an infusion: rate/CL. For example Dose 120 over
                // Tinf 12 with CL 5 gives 2.
                double css = Dose / Tinf / CL;
                CalcTinf(css, idx, free);

                ProfileS.Tmax = ProfileS.Tmin = ProfileS.Ttop = ProfileS.Tdal = Tinf;
                ProfileS.Cmax = ProfileS.Cmin = ProfileS.Cave = ProfileS.Ctop = ProfileS.Cdal = ProfileS.Cdap = css;
                ProfileS.pSS = 100;

                // CalcTinf changed Tinf and Dose. Restoring the old duration at the same rate
                // brings back the original regimen.
                DoseInf(tss); // set back to original Tinf for profileN

                ProfileN.Tmax = ProfileN.Tmin = ProfileN.Ttop = ProfileN.Tdal = Tinf;
                ProfileN.Cmax = ProfileN.Cmin = ProfileN.Cave = ProfileN.Ctop = ProfileN.Cdal = ProfileN.Cdap
                    = Conc(Tinf, 1, idx, free);
                ProfileN.pSS = ProfileN.Cmax / ProfileS.Cmax * 100;
            }
            t0 = tnul;
            return true;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Sets the duration of an infusion.
        /// </summary>
        /// <param name="tinf">duration of infusion to use</param>
        /// <returns>Dose amount</returns>
        public double DoseInf(double tinf)
        {
            if (Roa == ERoa.IF || Roa == ERoa.IFS) // correct dose for constant infusion rate
            {
                // The rate is kept constant, so the dose scales with the new duration; for example
                // rate 10 with tinf 6 gives Dose 60.
                double rate = Dose / Tinf;
                Tinf = tinf;
                Dose = rate * Tinf;
            }
            return Dose;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Calculates constant-infusion-rate duration for specified Css
        /// </summary>
        /// <param name="css">Ctarget.for infusion</param>
        /// <param name="idx">compartment for which to calculate doses (by exception case only)</param>
        /// <param name="free">use free or total concentration in dose calculation</param>
        /// <returns>Success</returns>
        private bool CalcTinf(double css = 0.0, int idx = 1, bool free = true)
        {
            if (css == 0.0) { css = CaveT; }
            // The loading dose is left out while solving, so only the infusion sets the level. It
            // is restored at the end.
            if (Load != null) { Load.Dose = 0; }
            if (Roa != ERoa.IFS) { return false; }
            // Start estimate: the time for the terminal phase to reach pSSdos% of its plateau,
            // -ln(1 - p)/L. With p = 0.99 and L = 0.1 this is about 46.
            Tinf = -Math.Log(1.0 - pSSdos / 100.0) / L[Nc];
            double Rate = css * CL;
            double Tmax;
            double Cmin;
            double tinfold = Tinf;

            FuncProc func = delegate(double x) 
            {
                Tinf = x;
                Tint = x;
                Dose = Rate * Tinf;
                double cmin = Conc(Tinf, 1, idx, free);
                // Zero when the end-of-infusion level lies within the allowed (100 - pSSdos)% of
                // css.
                return (Math.Abs(cmin - css) / css) - (100 - pSSdos) / 100;
            };

            if (Tinf < 100 / L[1] && Root.Bracket(Tinf, MIN_TIME, MAX_TIME, out Tmax, out Cmin, func))
            {
                Root.Solve(out Tinf, Tmax, Cmin, ACC_TIME, func);
                // The solved duration is clamped to between MIN_TIME and MAX_TIME.
                if (Tinf > MAX_TIME) { Tinf = MAX_TIME; }
                if (Tinf < MIN_TIME) { Tinf = MIN_TIME; }
            }
            else { Tinf = tinfold; }

            Tint = Tinf;
            Dose = Rate * Tinf;
            if (Load != null) { Load.Dose = LDose; }
            return true;
        }
               
        //-------------------------------------------------------------------
        /// <summary>
        /// Calculates start dose to target specified average concentration
        /// </summary>
        /// <param name="STarget">CmaxT, CminT, CminT or CmaxT description for averaging</param>
        /// <param name="idx">compartment for which to calculate doses</param>
        /// <param name="free">use free or total concentration in dose calculation</param>
        /// <returns>Success</returns>
        private bool CalcDave(EMTarget STarget, int idx = 1, bool free = true)
        {
            this.STarget = STarget;
            if (!InitTint()) { return false; }
            // Average concentration equals dose rate over clearance, so the dose rate for CaveT is
            // CaveT·CL; for oral dosing it is divided by F for incomplete uptake.
            double Rate = CaveT * CL;
            if (Roa == ERoa.EV) { Rate /= F; }

            double Tmax;
            double Cmin;
            FuncProc func = delegate (double x) 
            {
                Tint = x;
                Dose = Rate * Tint;
                switch (STarget)
                {
                    case EMTarget.AVE_MAX:
                        return CmaxT - CmaxSS(idx, free);
                    default:
                        return CminT - CminSS(idx, free);
                }
            };
            // The interval is searched so that the chosen extreme, peak or trough at steady state,
            // meets its target while the average stays fixed.
            if (!Root.Bracket(Tint, MIN_TIME, MAX_TIME, out Tmax, out Cmin, func)) { return false; }
            if (!Root.Solve(out Tint, Tmax, Cmin, ACC_TIME, func)) { return false; }

            Dose = Rate * Tint;
            switch (STarget)
            {
                case EMTarget.AVE_MIN:
                    // A solution is accepted only if the other extreme also stays within the
                    // window.
                    if (CmaxSS(idx, free) > CmaxT) { return false; }
                    break;
                case EMTarget.AVE_MAX:
                    if (CminSS(idx, free) < CminT) { return false; }
                    break;
            }
            return true;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Calculates dose to target specified average concentration
        /// </summary>
        /// <param name="idx">compartment for which to calculate doses</param>
        /// <param name="free">use free or total concentrations in dose calculation</param>
        /// <returns>Return times</returns>
        private bool CalcDauc(int idx = 1, bool free = true)
        {
            Tint = TintT;
            double Rate = CaveT * CL;
            if (Roa == ERoa.EV) { Rate /= F; }
            Dose = Rate * Tint;
            return true;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Calculates dosing interval and optionally dose
        /// </summary>
        /// <param name="idx">compartment for which to calculate doses</param>
        /// <param name="free">use free or total concentration in dose calculation</param>
        /// <returns>Success</returns>
        private bool CalcTint(int idx = 1, bool free = true)
        {
            if (!InitTint()) { return false; }

            // single compartment model: single solution
            if (Nc == 1 && Roa != ERoa.EV && idx == 1) { return true; }

            double Tmax;
            double Cmin;
            FuncProc func = delegate (double x)
            {
                Tint = x;
                // The ratio is independent of dose, which CalcDm scales afterwards.
                return CminT / CmaxT - CminSS(idx, free) / CmaxSS(idx, free);
            };

            if (!Root.Bracket(Tint, MIN_TIME, MAX_TIME, out Tmax, out Cmin, func)) { return false; }
            if (!Root.Solve(out Tint, Tmax, Cmin, ACC_TIME, func)) { return false; }
            return true;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Initializes dosing interval for calculation routines
        /// </summary>
        /// <returns>Success</returns>
        private bool InitTint()
        {
            switch (Roa)
            {
                // One-compartment start value for the interval: ln(CmaxT/CminT)/L1. CmaxT = 2 and
                // CminT = 1 with L1 = 0.1 give about 6.9; infusion adds Tinf and oral dosing adds
                // 1/ka.
                case ERoa.IN: Tint = Math.Log(CmaxT / CminT) / L[1]; break;
                case ERoa.IF: Tint = Math.Log(CmaxT / CminT) / L[1] + Tinf; break;
                case ERoa.EV: Tint = Math.Log(CmaxT / CminT) / L[1] + 1 / ka; break;
                case ERoa.IFS: return false;
            }
            return true;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Corrects dose for actual maximum concentration
        /// </summary>
        /// <param name="idx">compartment for which to calculate doses</param>
        /// <param name="free">use free or total concentration in dose calculation</param>
        /// <returns>Success</returns>
        private bool CalcDm(int idx = 1, bool free = true)
        {
            if (Roa == ERoa.IFS) { return false; }
            // Concentrations are linear in dose, so scaling by CmaxT/CmaxSS puts the steady-state
            // peak on target.
            Dose = Dose * CmaxT / CmaxSS(idx, free);
            return true;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Calculates loading dose for steady-state starting point
        /// </summary>
        /// <param name="idx">compartment for which to calculate doses</param>
        /// <param name="free">use free or total concentrations in dose calculation</param>
        /// <returns>Success</returns>
        private bool CalcDl(int idx = 1, bool free = true)
        {
            LDose = Dose;
            double Tmax = 0;
            double Cmin = 0;
            Load = BuildLoad(this);

            switch (MTarget)
            {
                case EMTarget.MIN_MAX:
                    // Each candidate scales the trial loading dose linearly so that one first-dose
                    // measure meets its target. "Cmin" and "Tmax" are here the two candidate
                    // doses, not a concentration or a time.
                    Cmin = Load.Dose * CminT / Load.Cmin(1, idx, free);
                    Tmax = Load.Dose * CmaxT / Load.Cmax(1, idx, free);
                    break;
                case EMTarget.AVE_MAX:
                    Cmin = Load.Dose * CaveT / Load.Auc(0, 1, false, idx, free, 0, null, true);
                    Tmax = Load.Dose * CmaxT / Load.Cmax(1, idx, free);
                    break;
                case EMTarget.AVE_MIN:
                    Cmin = Load.Dose * CminT / Load.Cmin(1, idx, free);
                    Tmax = Load.Dose * CaveT / Load.Auc(0, 1, false, idx, free, 0, null, true);
                    break;
                case EMTarget.AVE_AUTO:
                    if (STarget == EMTarget.AVE_MIN) { goto case EMTarget.AVE_MIN; } else { goto case EMTarget.AVE_MAX; }
                case EMTarget.AVE_INT:
                    Cmin = Tmax = Load.Dose * CaveT / Load.Auc(0, 1, false, idx, free, 0, null, true);
                    break;
                case EMTarget.AVE:
                    // A steady infusion is loaded with a bolus whose initial peak equals CaveT.
                    LRoa = ERoa.IN;
                    Load.Roa = LRoa;
                    Load.Tint = 1.0;                  
                    Cmin = Tmax = Load.Dose * CaveT / Load.Cmax(1, idx, free);
                    break;
            }
            switch (LTarget)
            {
                case ELTarget.MIN: Load.Dose = Cmin; break;
                case ELTarget.MAX: Load.Dose = Tmax; break;
                // Optimal takes the smaller candidate, so neither target is exceeded.
                default: Load.Dose = Math.Min(Cmin, Tmax); break;
            }
            LDose = Load.Dose;
            return true;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// ReCalculates loading dose to match peaks of entire Profile
        /// </summary>
        /// <param name="idx">compartment for which to calculate doses</param>
        /// <param name="free">use free or total concentration in dose calculation</param>
        /// <returns>Sucess</returns>
        /// <remarks>
        /// After calculating/averaging one-sided extremes automatically, this
        /// calculation is needed to ensure that the entire profile fits within 
        /// the target window. Not needed if STarget = CmaxT or CminT.
        /// </remarks>
        private bool ReCalcDl(int idx = 1, bool free = true)
        {
            FuncProc dS = delegate(double x) 
            {
                Load.Dose = x;
                double cmax;
                if (MTarget == EMTarget.AVE_INT || MTarget == EMTarget.AVE_MIN)
                {
                    cmax = 0;
                    for (int n = 1; n <= Ndos; n++) { cmax = Math.Max(cmax, Auc(0, n, false, idx, free, 0, null, true)); }
                    return CaveT - cmax;
                }
                else
                {
                    cmax = 0;
                    for (int n = 1; n <= Ndos; n++) { cmax = Math.Max(cmax, Cmax(n, idx, free)); }
                    return CmaxT - cmax;
                }                
            };
            // Only lowers the loading dose: if peaks over all Ndos doses exceed the target, the
            // dose is solved between 0 and the current one. The field LDose gets the result, and
            // Load.Dose holds the last value tried.
            if (dS(LDose) < 0)
            {
                if (!Root.Solve(out LDose, 0, LDose, .001, dS)) { return false; }
            } 
            return true;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Returns a copy of the current object instance.
        /// </summary>
        /// <returns>A copy of the current <see cref="PolyExp"/> object instance</returns>
        public PolyExp Clone()
        {
            PolyExp loc = new PolyExp();
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            FieldInfo[] finfo = this.GetType().GetFields(flags);
            foreach (FieldInfo fi in finfo)
            {
                // Only value-type fields are copied. Arrays (fu, C, L), profiles and Load keep the
                // new instance's own objects, so the clone gets fresh zeroed arrays until
                // UpdateModel recomputes them.
                if (fi.FieldType.IsValueType) { fi.SetValue(loc, fi.GetValue(this)); }
            }
            return loc;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Initializes model parameters. To be called after <see cref="PolyExp"/> object is created.
        /// </summary>
        public void ResetModel()
        {
            Nc = 1;
            Ca = 1;
            fu1 = 1.0;
            fu2 = 1.0;
            fu3 = 1.0;
            fu4 = 1.0;
            V1 = 1.0;
            V2 = 1.0;
            V3 = 1.0;
            V4 = 1.0;
            Vy = 1.0;
            k10 = 0.0;
            k20 = 0.0;
            k30 = 0.0;
            k40 = 0.0;
            ky0 = 0.0;
            k12 = 0.0;
            k21 = 0.0;
            k13 = 0.0;
            k31 = 0.0;
            k14 = 0.0;
            k41 = 0.0;
            kxy = 0.0;
            CL10 = 0.0;
            CL20 = 0.0;
            CL30 = 0.0;
            CL40 = 0.0;
            CLy0 = 0.0;
            CL12 = 0.0;
            CL13 = 0.0;
            CL14 = 0.0;
            ka = 1.0;
            F = 1.0;
            t0 = 0.0;
            E0 = 0.0;
            Emax = 100.0;
            EC50 = 0.1;
            hill = 1.0;
            kelm = 0.0;
            kelr = 0.0;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Sets model parameters and updates macro parameters.
        /// </summary>
        public void UpdateModel()
        {
            // fields which should not be left empty or several model parameters should
            // not be set at the same time (but if so, value 0 is never replaced by another value)
            if (Roa == ERoa.IF && Tinf > Tint) { Tint = Tinf; }
            // A zero infusion time or a zero ka would make the formulas divide by zero, so the
            // route falls back to bolus.
            if (Roa == ERoa.IF && Tinf == 0.0) { Roa = ERoa.IN; }
            if (Roa == ERoa.EV && ka == 0) { Roa = ERoa.IN;  }
            fu[0] = fuy;
            fu[1] = fu1;
            fu[2] = fu2;
            fu[3] = fu3;
            fu[4] = fu4;
            // Zero volumes are replaced by 1 so the divisions below stay finite.
            if (V1 == 0) { V1 = 1.0; }
            if (V2 == 0) { V2 = 1.0; }
            if (V3 == 0) { V3 = 1.0; }
            if (V4 == 0) { V4 = 1.0; }
            if (Vy == 0) { Vy = 1.0; }

            // Rate constants take precedence over clearance and volume, and the other pair is
            // derived from them. A missing pair is accepted only for compartments beyond Nc.
            if (k12 > 0 && k21 > 0) { V2 = V1 * k12 / k21; CL12 = k12 * V1; }
            else if (V2 > 0 && CL12 > 0) { k12 = CL12 / V1; k21 = CL12 / V2; }
            else if (Nc > 1) 
            { 
                throw new Exception("Distribution parameters k12/k21 or CL12/V2 missing."); 
            }
            if (k13 > 0 && k31 > 0) { V3 = V1 * k13 / k31; CL13 = k13 * V1; }
            else if (V3 > 0 && CL13 > 0) { k13 = CL13 / V1; k31 = CL13 / V3; }
            else if (Nc > 2) 
            { 
                throw new Exception("Distribution parameters k13/k31 or CL13/V3 missing.");
            }
            if (k14 > 0 && k41 > 0) { V4 = V1 * k14 / k41; CL14 = k14 * V1; }
            else if (V4 > 0 && CL14 > 0) { k14 = CL14 / V1; k41 = CL14 / V4; }
            else if (Nc > 3) 
            { 
                throw new Exception("Distribution parameters k14/k41 or CL14/V4 missing.");
            }
            
            if (k10 > 0) { CL10 = k10 * V1; } else { k10 = CL10 / V1; }
            if (k20 > 0) { CL20 = k20 * V2; } else { k20 = CL20 / V2; }
            if (k30 > 0) { CL30 = k30 * V3; } else { k30 = CL30 / V3; }
            if (k40 > 0) { CL40 = k40 * V4; } else { k40 = CL40 / V4; }
            if (ky0 > 0) { CLy0 = ky0 * Vy; } else { ky0 = CLy0 / Vy; }

            switch(Nc)
            {
                case 1: CL = CL10; break;
                // A peripheral compartment with its own elimination adds clearance in series:
                // CL20·CL12/(CL20 + CL12). For example, 2 and 2 add 1.
                case 2: CL = CL10 + CL20 * CL12 / (CL20 + CL12); break;
                case 3: CL = CL10 + CL20 * CL12 / (CL20 + CL12)
                     + CL30 * CL13 / (CL30 + CL13); break;
                case 4: CL = CL10 + CL20 * CL12 / (CL20 + CL12)
                     + CL30 * CL13 / (CL30 + CL13) + CL40 * CL14 / (CL40 + CL14); break ;
            }
            k = CL / V1;

            switch (Nc)
            {
                case 1: Vss = V1; break;
                case 2: Vss = V1 + V2 * CL12 / (CL20 + CL12); break;
                case 3: Vss = V1 + V2 * CL12 / (CL20 + CL12)
                     + V3 * CL13 / (CL30 + CL13); break;
                case 4: Vss = V1 + V2 * CL12 / (CL20 + CL12)
                     + V3 * CL13 / (CL30 + CL13) + V4 * CL14 / (CL40 + CL14); break ;
                    
            }

            // The macro constants must be in place before Vb, which uses the terminal rate L[Nc].
            UpdateMacro();            

            switch (Nc)
            {
                case 1: Vb = V1; break;
                case 2: if (CL20 == 0) { Vb = CL10 / L[2]; } else
                     { Vb = V1 + V2 * CL12 / (CL20 + CL12 - L[2] * V2); } break;
                case 3: if (CL20 == 0 && CL30 == 0) {  Vb = CL10 / L[3]; } else
                     { Vb = V1 + V2 * CL12 /  (CL20 + CL12 - L[3] * V2) 
                              + V3 * CL13 / (CL30 + CL13 - L[3] * V3); } break; 
                case 4: if (CL20 == 0 && CL30 == 0 && CL40 == 0) { Vb = CL10 / L[4]; } else 
                    { Vb = V1 + V2 * CL12 /  (CL20 + CL12 - L[4] * V2) 
                              + V3 * CL13 / (CL30 + CL13 - L[4] * V3) 
                              + V4 * CL14 / (CL40 + CL14 - L[4] * V4); } break; 
            }    

            // update loading dose regimen
            if (LDose != 0) 
            { 
                Load = BuildLoad(this); 
            } 
            else  
            { 
                Load = null;
            }
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Sets up data structure for loading dose based on current maintenance dose
        /// </summary>
        /// <param name="maint">Loading dose structure</param>
        /// <returns>An updated copy of maintenance dose regimen</returns>
        PolyExp BuildLoad(PolyExp maint)
        {           
            PolyExp loc = maint.Clone();
            loc.Roa = LRoa;
            loc.Dose = LDose;
            loc.LDose = 0;
            loc.Ndos = 1;
            loc.UpdateModel();
            return loc;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Calculates macro constants (rate constants and fractional 
        /// populations) from micro constants
        /// </summary>
        public void UpdateMacro()
        {
            double phi = 0.0;
            double[] p = VBArray.Dim<double>(4);  // coefficients
            double[] q = VBArray.Dim<double>(4);  // coefficients

            double[] b = VBArray.Dim<double>(4);  // sum of coefficients

            // C[0] is the unit-dose concentration at time zero in the central compartment, 1/V1.
            // The per-phase coefficients are taken from it, and with V1 = 2 it is 0.5.
            C[0] = 1 / V1;

            // 1 compartment
            switch (Nc)
            {
                // With one compartment the single phase rate is k10 and all of 1/V1 belongs to it.
                case 1: L[1] = k10; C[1] = C[0];
                break;

            // 2 compartments
                case 2:
                    b[1] = k10 + k12;
                    b[2] = k21 + k20;
                    p[1] = b[1] + b[2];
                    p[2] = b[1] * b[2] - k12 * k21;

                    L[1] = 0.5 * (p[1] + Math.Sqrt((p[1] * p[1]) - 4 * p[2]));
                    L[2] = p[1] - L[1];
                    // Sort then reverse gives descending order, so L[1] is always the fastest
                    // phase and L[Nc] the slowest (terminal) phase; code elsewhere relies on this,
                    // for example L[Nc] for the infusion start value and L[1] for the infusion
                    // duration limit.
                    Array.Sort(L, 1, 2);
                    Array.Reverse(L, 1, 2);

                    // Fractional coefficient of the fast phase; at t = 0 the coefficients sum to
                    // C[0] = 1/V1, so the remaining phase takes the rest.
                    C[1] = C[0] * (b[2] - L[1]) / (L[2] - L[1]);
                    C[2] = C[0] - C[1];
                break;

            // 3 compartments
                case 3:
                    b[1] = k10 + k12 + k13;
                    b[2] = k21 + k20;
                    b[3] = k31 + k30;
                    p[1] = b[1] + b[2] + b[3];
                    p[2] = b[1] * b[2] + (b[1] + b[2]) * b[3] - k12 * k21 - k13 * k31;
                    p[3] = b[1] * b[2] * b[3] - k12 * k21 * b[3] - k13 * k31 * b[2];

                    q[1] = p[1] / 3;
                    q[2] = q[1] * q[1] - p[2] / 3;
                    q[3] = q[1] * q[1] * q[1] + 0.5 * (p[3] - q[1] * p[2]);
                    // Trigonometric solution of the cubic for three real roots; phi is a third of
                    // the angle whose tangent is sqrt(q2³/q3² - 1), and it feeds the three cosine
                    // terms below.
                    phi = Math.Atan(Math.Sqrt(q[2] * q[2] * q[2] / (q[3] * q[3]) - 1)) / 3;

                    L[1] = q[1] + 2 * Math.Sqrt(q[2]) * Math.Cos(phi);
                    L[2] = q[1] + 2 * Math.Sqrt(q[2]) * Math.Cos(phi + 2 * Math.PI / 3);
                    L[3] = q[1] + 2 * Math.Sqrt(q[2]) * Math.Cos(phi + 4 * Math.PI / 3);
                    Array.Sort(L, 1, 3);
                    Array.Reverse(L, 1, 3);

                    C[1] = C[0] * (b[2] - L[1]) * (b[3] - L[1]) / ((L[2] - L[1]) * (L[3] - L[1]));
                    C[2] = C[0] * (b[2] - L[2]) * (b[3] - L[2]) / ((L[1] - L[2]) * (L[3] - L[2]));
                    // The last coefficient is found by difference, which keeps the sum of C[1..3]
                    // equal to 1/V1 exactly.
                    C[3] = C[0] - C[1] - C[2];
                break;

            // 4 compartments
                case 4:
                    b[1] = k10 + k12 + k13 + k14;
                    b[2] = k21 + k20;
                    b[3] = k31 + k30;
                    b[4] = k41 + k40;
                    p[1] = b[1] + b[2] + b[3] + b[4];
                    p[2] = b[1] * b[2] + (b[1] + b[2]) * b[3] + (b[1] + b[2] + b[3]) * b[4]
                        - k12 * k21 - k13 * k31 - k14 * k41;
                    p[3] = b[1] * b[2] * (b[3] + b[4]) + (b[1] + b[2]) * b[3] * b[4]
                        - k12 * k21 * (b[3] + b[4]) - k13 * k31 * (b[2] + b[4]) 
                        - k14 * k41 * (b[2] + b[3]);
                    p[4] = b[1] * b[2] * b[3] * b[4] - k12 * k21 * b[3] * b[4]
                        - k13 * k31 * b[2] * b[4] - k14 * k41 * b[2] * b[3];

                    // The fourth-degree characteristic polynomial is passed lowest power first: p4
                    // - p3·x + p2·x² - p1·x³ + x⁴, so the returned real roots become the macro
                    // rate constants L[1..4].
                    L = Zroots.RealRoots(new[] { p[4], -p[3], p[2], -p[1], 1.0 });
                    Array.Sort(L, 1, 4);
                    Array.Reverse(L, 1, 4);

                    C[1] = C[0] * (b[2] - L[1]) * (b[3] - L[1]) * (b[4] - L[1])
                        / ((L[2] - L[1]) * (L[3] - L[1]) * (L[4] - L[1]));
                    C[2] = C[0] * (b[2] - L[2]) * (b[3] - L[2]) * (b[4] - L[2])
                        / ((L[1] - L[2]) * (L[3] - L[2]) * (L[4] - L[2]));
                    C[3] = C[0] * (b[2] - L[3]) * (b[3] - L[3]) * (b[4] - L[3])
                        / ((L[1] - L[3]) * (L[2] - L[3]) * (L[4] - L[3]));
                    // As in the smaller models, the last coefficient is the rest of 1/V1.
                    C[4] = C[0] - C[1] - C[2] - C[3];
                break;
            }
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Normalized concentration profile from polyexponential model. 
        /// Includes subtraction of the normally dissipated phases.
        /// </summary>
        /// <param name="N">dose unit number</param>
        /// <param name="t">simulation time</param>
        /// <param name="idx">compartment index</param>
        /// <returns>Concentration</returns>
        double NormCompConc(int N, double t, int idx = 1)
        {
            if (idx > Nc) { return 0; }
            double expN;
            double relT = 0;
            double expU = 0;
            double sumCexp = 0;
            double portionC = 0;
            double[] expUC = VBArray.Dim<double>(4);
            int i;

            switch (Roa)
            {
                case ERoa.IF:
                case ERoa.IFS: 
                    // end the infusion after time, then start a new build up phase
                    if (t <= Tinf) { N--; relT = t + Tint; } 
                    else { relT = t; }
                    break;
                case ERoa.EV: 
                    // subtract Tnul only for the first dose, unless time is negative
                    relT = t - t0;
                    // Before the lag time t0 the current oral dose has not started. The first dose
                    // then contributes nothing, and any later dose is evaluated as the previous
                    // one, one interval further on.
                    if (relT <= 0) 
                    {
                        if (N == 1) { return 0; } 
                        N--;
                        relT += Tint;
                    }
                    // Accumulation factor for the absorption phase, built with the same geometric
                    // series as for the elimination phases but using ka.
                    expN = N < 0 ? 1 : 1 - Math.Exp(-ka * Tint * N);
                    expU = N == 1 ? 1 : expN / (1 - Math.Exp(-ka * Tint));
                    break;
            }

            for (i = 1; i <= Nc; i++)
            {
                // Sum of a geometric series over N doses for phase i: (1 - e^(-L·Tint·N)) / (1 -
                // e^(-L·Tint)). N < 0 selects the steady-state limit 1/(1 - e^(-L·Tint)), and N =
                // 1 gives 1. Example: L = 0.1, Tint = 12, N = 2 gives 1 + e^-1.2 ≈ 1.30.
                expN = N < 0 ? 1 : 1 - Math.Exp(-L[i] * Tint * N);
                expUC[i] = N == 1 ? 1 : expN / (1 - Math.Exp(-L[i] * Tint));                   
            }

            double concTot = 0;
            sumCexp = 0;

            // The loop runs from the slowest phase to the fastest because, for a peripheral
            // compartment, the phase-1 coefficient is set to minus the sum of the others. That way
            // the compartment concentration is zero at dose time.
            for (i = Nc; i >= 1; i += -1)
            {
                if (idx == 1) 
                { 
                    // For the central compartment the plain coefficients are used, whatever the
                    // index of the phase.
                    portionC = C[i]; 
                } // whole-blood concentration measurements
                else if (i == 1) 
                { 
                    portionC = -sumCexp;
                } // subtract expON portions to retrieve compartment concentation correctly
                else switch (idx)
                {
                    // Peripheral coefficient: the central coefficient times k21/(k21 + k20 - L). A
                    // phase with L equal to k21 + k20 would divide by zero.
                    case 2: portionC = C[i] * k21 / (k21 + k20 - L[i]); break;
                    case 3: portionC = C[i] * k31 / (k31 + k30 - L[i]); break;
                    case 4: portionC = C[i] * k41 / (k41 + k40 - L[i]); break;
                }
                sumCexp = sumCexp + portionC;
                     
                switch (Roa)
                {
                    case ERoa.IN: concTot = concTot + portionC * expUC[i] * Math.Exp(-L[i] * t); break;
                    case ERoa.IF:
                    case ERoa.IFS: // split build up phase in two partial exponentials once past infusion period
                        // While the infusion runs, the current dose rises as (1 -
                        // e^(-L·t))/(L·Tinf). The term after it adds the earlier doses, which
                        // ended their infusion Tinf after their start.
                        if (t <= Tinf) { concTot = concTot + portionC / (L[i] * Tinf) * (1 - Math.Exp(-L[i] * t)); }
                        concTot = concTot + portionC / (L[i] * Tinf) * (Math.Exp(L[i] * Tinf) - 1) * expUC[i]
                            * Math.Exp(-L[i] * relT); break;
                    case ERoa.EV:
                        // With ka equal to a phase rate, ka/(ka - L) is singular. Nudging ka up by
                        // 0.1% keeps the formula finite. This changes the ka field itself, so the
                        // change stays after the call.
                        if (ka == L[i]) { ka *= 1.001; } // avoid singular solution
                        concTot = concTot + F * portionC * ka / (ka - L[i])
                            * (expUC[i] * Math.Exp(-L[i] * relT) - expU * Math.Exp(-ka * relT));  break;
                }
                    
            }
            // Everything above is for a unit dose and scales linearly with Dose.
            concTot = Dose * concTot;
            return concTot;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Normalized concentration profile from polyexponetial model. 
        /// </summary>
        /// <param name="N">dose unit number</param>
        /// <param name="t">simulation time</param>
        /// <returns>Concentration</returns>
        double LinkCompConc(int N, double t)
        {
            double relT = 0;
            double expU2 = 0;
            double expN;
            double expU = 0;
            double sumCexp = 0;
            double portionC = 0;
            double cl1 = 0;
            double[] expUC = VBArray.Dim<double>(4);
            int i;

            // With no elimination from the link compartment and no transfer into it, the link
            // concentration is always zero.
            if (ky0 == 0) { if (kxy == 0 | Vy == 0) { return 0; } }
            switch (Roa)
            {
                case ERoa.IF:
                case ERoa.IFS:
                    // end the infusion after time, then start a new build up phase
                    if (t <= Tinf) { N--; relT = t + Tint; } else { relT = t; }
                    break;
                case ERoa.EV:
                    relT = t - t0;
                    if (relT <= 0) 
                    {
                        if (N == 1) { return 0; } 
                        N--; relT += Tint;
                    }
                    expN = N < 0 ? 1 : 1 - Math.Exp(-ka * Tint * N);
                    expU2 = expN / (1 - Math.Exp(-ka * Tint));
                    break;
            }

            for (i = 1; i <= Nc; i++)
            {
                expN = N < 0 ? 1 : 1 - Math.Exp(-L[i] * Tint * N);
                expUC[i] = expN / (1 - Math.Exp(-L[i] * Tint));
            }
            if (ky0 > 0)
            {
                expN = N < 0 ? 1 : 1 - Math.Exp(-ky0 * Tint * N);
                expU = expN / (1 - Math.Exp(-ky0 * Tint));
            }
            else { if (N < 0) { return 0; } else { expU = N; } }

            double concTot = 0;
            sumCexp = 0;

            for (i = Nc; i >= 1; i += -1)
            {
                switch (Ca)
                {
                    case 1: portionC = C[i]; break; // whole-blood concentration measurements
                    default:
                        if (i == 1) { portionC = -sumCexp; } // subtract expON portions to retrieve compartment concentration correctly
                        else switch (Ca)
                            {
                                case 1: portionC = C[i]; break;
                                case 2: portionC = C[i] * k21 / (k21 + k20 - L[i]); break;
                                case 3: portionC = C[i] * k31 / (k31 + k30 - L[i]); break;
                                case 4: portionC = C[i] * k41 / (k41 + k40 - L[i]); break;
                            }
                        sumCexp = sumCexp + portionC; break;
                }
                
                if (ky0 > 0)
                {
                    switch (Roa)
                    {
                        case ERoa.IN: concTot = concTot + portionC * (ky0 / (ky0 - L[i])) * (expUC[i] * Math.Exp(-L[i] * t) - expU * Math.Exp(-ky0 * t));
                            break;
                        case ERoa.IF:
                        case ERoa.IFS:
                            if (t <= Tinf) { concTot = concTot + portionC / (L[i] * Tinf) * (1 - Math.Exp(-ky0 * t) - ky0 / (ky0 - L[i]) * (Math.Exp(-L[i] * t) - Math.Exp(-ky0 * t))); }
                            concTot = concTot + portionC / (L[i] * Tinf) * ((Math.Exp(L[i] * Tinf) - 1) * (ky0 / (ky0 - L[i])) * (expUC[i] * Math.Exp(-L[i] * relT) - expU * Math.Exp(-ky0 * relT - (L[i] - ky0) * Tinf)) + expU * Math.Exp(-ky0 * relT) * (Math.Exp(ky0 * Tinf) - 1 - ky0 / (ky0 - L[i]) * (Math.Exp(-(L[i] - ky0) * Tinf) - 1)));
                            break;
                        case ERoa.EV:
                            if (ka == L[i]) { ka *= 1.001; } // avoid singular solution
                            // These nudges keep ky0, ka and each L[i] apart so that none of the
                            // denominators (ky0 - L), (ka - L) or (ky0 - ka) becomes zero; they
                            // change the fields lasting.
                            if (ky0 == L[i]) { ky0 *= 1.001; }
                            if (ky0 == ka) { ky0 *= 1.001; }
                            concTot = concTot + F * portionC * ka / (ka - L[i]) * (ky0 / (ky0 - L[i]) * (expUC[i] * Math.Exp(-L[i] * relT) - expU * Math.Exp(-ky0 * relT)) - ky0 / (ky0 - ka) * (expU2 * Math.Exp(-ka * relT) - expU * Math.Exp(-ky0 * relT)));
                            break;
                    }
                }
                else 
                {
                    switch (Roa)
                    {
                        case ERoa.IN: concTot = concTot - portionC / L[i] * (expUC[i] * Math.Exp(-L[i] * t) - expU);
                            break;
                        case ERoa.IF:
                        case ERoa.IFS: // split build up phase in two partial exponentials onces past infusion period
                            if (t <= Tinf) { concTot = concTot + portionC / (L[i] * Tinf) * (t + 1 / L[i] * (Math.Exp(-L[i] * t) - 1)); }
                            concTot = concTot + portionC / (L[i] * Tinf) * (-(Math.Exp(L[i] * Tinf) - 1) / L[i] * (expUC[i] * Math.Exp(-L[i] * relT) - expU * Math.Exp(-L[i] * Tinf)) + expU * (1 + (Math.Exp(-L[i] * Tinf) - 1) / L[i]));
                            break;
                        case ERoa.EV:
                            if (ka == L[i]) { ka *= 1.001; } // avoid singular solution
                            concTot = concTot + F * portionC * ka / (ka - L[i]) * (-(expUC[i] * Math.Exp(-L[i] * relT) - expU) / L[i] + (expU2 * Math.Exp(-ka * relT) - expU) / ka);
                            break;
                    }
                }
            }
            concTot = Dose * concTot;
            if ((kxy > 0) & (Vy > 0))
            {
                switch (Ca)
                {
                    case 1: cl1 = V1; break;
                    case 2: cl1 = V1 * k12 / k21; break;
                    case 3: cl1 = V1 * k13 / k31; break;
                    case 4: cl1 = V1 * k14 / k41; break;
                }
                // The amount is scaled by transfer rate kxy and source volume over Vy; with ky0 >
                // 0 it is also divided by ky0, which the ky0/(ky0 - L) factors above took in.
                if (ky0 > 0) { return concTot * kxy * cl1 / (ky0 * Vy); } else { return concTot * kxy * cl1 / Vy; }
            }
            else { return concTot; }
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Converts simulation times to running dose numbers, restricting N to Ndos compartment index
        /// </summary>
        /// <param name="Tsim">simulation time</param>
        /// <param name="Trel">relative time since last dose</param>
        /// <param name="Tabs">absolute time from simulation start</param>
        /// <param name="N">dose unit number</param>
        /// <returns>Success/failure</returns>
        private bool RelativeTime(double Tsim, ref double Tabs, ref double Trel, ref int N)
        {
            if (N == 0)
            {
                Tabs = Tsim - Tnul;
                if (Tabs < 0) { return false; }
                // Running dose number from absolute time, capped at Ndos. For example Tabs = 30
                // and Tint = 12 give N = 3 and Trel = 6. Past the last dose the time simply keeps
                // running from that dose.
                if (Ndos == 1) { N = 1; } else { N = (int)(Tabs / Tint) + 1; }
                if (N > Ndos) { N = Ndos; }
                Trel = Tabs - (N - 1) * Tint;
            }
            else
            {
                Trel = Tsim;
                // With an explicit dose number, time is clamped to one interval before it; time
                // past the interval is clamped only while later doses exist, so the last dose can
                // be followed freely.
                if (Trel < -Tint) { Trel = -Tint; }
                else if (Trel > Tint && N < Ndos) { Trel = Tint; }
                Tabs = (N - 1) * Tint + Trel;
            }
            return true;
        }

        //-------------------------------------------------------------------
        /// <summary>
        ///  Calculate concentrations for central cmpt or effect cmpt
        /// </summary>
        /// <param name="Tsim">simulation time</param>
        /// <param name="N">dose unit number (optional)</param>
        /// <param name="idx">compartment index (optional)</param>
        /// <param name="free">use free or total concentrations (optional)</param>
        /// <returns>Concentration at the specified time</returns>
        public double Conc(double Tsim = 0, int N = 0, int idx = 1, bool free = true)
        {
            double tot = 0;
            double Tabs = 0;
            double Tsm = 0;

            // Negative indices fall back to the central compartment, and indices above Nc are
            // capped at Nc. Index 0 is kept for the link compartment.
            if (idx < 0) { idx = 1; } else if (idx > Nc) { idx = Nc; };

            if (!RelativeTime(Tsim, ref Tabs, ref Tsm, ref N)) { return 0; }
            // The loading regimen is evaluated on absolute time as a single dose. For the first
            // dose it replaces the maintenance dose; later doses are counted one lower, since the
            // loading dose took the first slot. Steady state (N < 0) leaves it out.
            if (Load != null & N >= 0)
            {
                tot = tot + Load.Conc(Tabs, 1, idx, free);
                if (Roa != ERoa.IFS)
                {
                    if (N == 1) { return tot; }
                    N -= 1;
                }
            }
            if (idx == 0) { tot = tot + LinkCompConc(N, Tsm); } else { tot = tot + NormCompConc(N, Tsm, idx); }
            // The unbound fraction comes from fu, which UpdateModel fills; fu[0] is the link
            // compartment's fraction.
            if (free) { return tot * fu[idx]; } else { return tot; }
        }

        /// <summary>
        /// Returns the effect with the given concentration according to the PKPD model.
        /// </summary>
        /// <param name="Ce">Concentration</param>
        /// <returns>Effect</returns>
        public double Effect(double Ce)
        {
            double f = E0;
            double g = Emax - E0;
            double den1 = Math.Pow(Ce, hill);
            double den2 = Math.Pow(EC50, hill) + Math.Pow(Ce, hill);
            // Sigmoid Emax (Hill) model: E0 + (Emax - E0)·Ce^h/(EC50^h + Ce^h). At Ce = EC50 this
            // is halfway, so with the defaults it is 50.
            return f + g * den1 / den2;
        }

        /// <summary>
        /// Returns the effect of the regimen at a specified time based on the PKPD model
        /// </summary>
        /// <param name="Tsim">running time in hours</param>
        /// <param name="idx">compartment index</param>
        /// <param name="N">specified dose number</param>
        /// <param name="free">use free concentrations</param>
        /// <returns>Effect</returns>
        public double Effect(double Tsim = 0, int N = 0, int idx = 1, bool free = true)
        {
            return Effect(Conc(Tsim, N, idx, free)); 
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Integrates the concentration profile from from start time to simulation time 
        /// using Simpson integration.
        /// </summary>
        /// <param name="Tsim">simulation time for endpoint of integration</param>
        /// <param name="N">dose number</param>
        /// <param name="all">all compartments or the one calculated only</param>
        /// <param name="idx">Compartment designator</param>
        /// <param name="free">use free conentrations</param>
        /// <param name="Tsta">start time for integration</param>
        /// <param name="times">time vector</param>
        /// <param name="ave">average concentration</param>
        /// <returns>Integrated concentration</returns>
        public double Auc(
            double Tsim = 0, 
            int N = 0, 
            bool all = true, 
            int idx = 1, 
            bool free = true, 
            double Tsta = 0, 
            double[] times = null,
            bool ave = false)
        {
            double AUC = 0;  // accumulated area
            double Time = 0; // time variable

            if (Tsim < Tnul) { return 0; }
            // Tsim is read relative to dose N: N whole intervals are added before integrating.
            Tsim = Tsim + N * Tint;

            // define integration function
            FuncProc Ifunc = delegate(double x) { return Conc(x, 0, idx, free); };

            // default time vector
            if (times == null)
            {
                // Default dose times Tnul, Tnul + Tint, …; Ndos must be at least 1 or indexing the
                // last element fails.
                times = new double[Ndos];
                for (int i=0; i<Ndos; i++) { times[i] = Tnul + (i) * Tint;}
            }

            // Averages are always over the current interval only: integration starts at the last
            // dose time before Tsim.
            if (ave) { all = false; } // calculate AUC by interval always as average
            if (!all) // calculate from end of last whole dose interval
            {
                // find left time limit for integration
                if (Tsim > times[times.Length - 1])
                {
                    if (Tsta < times[times.Length - 1])
                    {
                        Tsta = times[times.Length - 1]; 
                    }
                }
                else
                {
                    for (int i = 1; i < times.Length; i++)
                    {
                        if (Tsim <= times[i])
                        {
                            if (Tsta < times[i - 1]) { Tsta = times[i - 1]; }
                            break;
                        }
                    }
                }
                // integrate 
                if (Tsim - 1e-8 >= Tsta)
                {
                    // The end stops 1e-8 short so that the integrand is not evaluated exactly at
                    // the next dose time, where the dose number would change.
                    AUC = Integration.Qsimp(Ifunc, Tsta, Tsim - 1e-8);
                    Time = Tsim - Tsta;
                }
            }
            else // you can multiply by Ndos to get total AUC
            {
                for (int i = 1; i < times.Length; i++)
                {
                    if (times[i - 1] <= Tsta && Tsta < times[i])
                    {
                        if (Tsim < times[i])
                        {
                            AUC = AUC + Integration.Qsimp(Ifunc, Tsta, Tsim);
                            Time = Time + (Tsim - Tsta);
                            break;
                        }
                        else 
                        {
                            if (times[i] - 1e-8 >= Tsta)
                            {
                                AUC = AUC + Integration.Qsimp(Ifunc, Tsta, times[i] - 1e-8);
                                Time = Time + (times[i] - Tsta - 1e-8);
                            }
                        }
                    }
                    else
                    {
                        if (Tsim < times[i])
                        {
                            AUC = AUC + Integration.Qsimp(Ifunc, times[i - 1], Tsim);
                            Time = Time + (Tsim - times[i - 1]);
                            break;
                        }
                        else
                        {
                            if (times[i] - 1e-8 >= times[i -1])
                            {
                                AUC = AUC + Integration.Qsimp(Ifunc, times[i - 1], times[i] - 1e-8);
                                Time = Time + (times[i] - times[i - 1] - 1e-8);
                            }
                        }
                    }
                }
                if (Tsim > times[times.Length - 1])
                {
                    AUC = AUC + Integration.Qsimp(Ifunc, times[times.Length - 1], Tsim);
                    Time = Time + (Tsim - times[times.Length - 1]);
                }
            }
            if (!ave) { return AUC; }
            else if(Time != 0) { return AUC / Time; } else { return Conc(Tsim, 0, idx, free); } // concentration as an estimate of average for t = 0
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Sensitivity of concentration to a parameter at a specified time
        /// </summary>
        /// <param name="parm">parameter designation</param>
        /// <param name="Tsim">time of simulation</param>
        /// <param name="N">end dose number; 0 = Ndos</param>
        /// <param name="idx">compartment index; 0 = link, 1 = central</param>
        /// <param name="free">use free concentrations</param>
        /// <param name="times">times vector</param>
        /// <returns>Slope of the concentation curve</returns>
        public double Sens(
            string parm = "time", 
            double Tsim = 0, 
            int N = 0, 
            int idx = 1, 
            bool free = true,
            double[] times = null)
        {
            double dy;
            FuncProc Dfunc = null;
            FuncProc Dfunc2 = null;
            dy = 0;
            if (times == null)
            {
                times = new double[Ndos];
                for (int i = 0; i < Ndos; i++) { times[i] = Tnul + (i) * Tint; }
            }

            // determine reference points
            double Tsta = times[times.Length - 1];
            // Past the last dose, the differentiation window runs from the last dose to a very
            // large end time.
            double Tend = 100000000; ;
            for (int i = 1; i < times.Length; i++)
            {
                if (Tsim <= times[i])
                {
                    Tsta = times[i - 1];
                    Tend = times[i];
                    break;
                }
            }

            // differentiate concentration curve
            if (parm.ToUpper() == "TIME")
            {                
                // define derating function
                if (Dfunc == null) { Dfunc = delegate (double x) { return Conc(x, 0, idx, free); } ; }
                
                dy = Differentation.Deriv(Dfunc, Tsim, Tsta, Tend);
            }
            else
            {
                // define wrapped function with parameter as input
                if (Dfunc2 == null) { Dfunc2 = delegate (double x)
                {
                    double y = 0;
                    // The named public double field is temporarily replaced by the trial value,
                    // the model is rebuilt, and the field is then restored. parm must name a
                    // double field, or the cast or the reflection lookup throws.
                    double par = (double)typeof(PolyExp).GetField(parm).GetValue(this);
                    typeof(PolyExp).GetField(parm).SetValue(this, x);
                    UpdateModel();
                    y = Conc(Tsim, 0, idx, free); 
                    typeof(PolyExp).GetField(parm).SetValue(this, par);
                    UpdateModel();
                    return y;
                };
                }
                
                double var = (double)typeof(PolyExp).GetField(parm).GetValue(this);
                
                dy = Differentation.Deriv(Dfunc2, var, 0, 0);
            }
            return dy;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Time of specified Mic extrapolated from timpeaks of concentration curve.
        /// </summary>
        /// <param name="Mic">minimum inhibitory concentration</param>
        /// <param name="N">dose unit number</param>
        /// <param name="rel">time as procentage of total dosing interval; false = time in hours</param>
        /// <param name="all">all intervals or one only</param>
        /// <param name="idx">compartment index</param>
        /// <param name="free">use free concentrations</param>
        /// <returns>Time for which Mic is exceeded</returns>
        /// <remarks>Only for concentraions at steady state.</remarks>
        public double Tmic(double Mic, int N = 0, bool rel = true, bool all = true, int idx = 1, bool free = true)
        {
            double Tmaxtemp;
            double Tmic1 = 0;
            double Tmic2 = 0;
            double Tmic_1 = 0;
            if (N == 0) { N = Ndos; };
            if (N < 0) { all = false; }
            if (!all)
            {
                Tmaxtemp = Tmax(N, idx, free);
                Tmic_1 = FindTmic(Mic, Tmaxtemp, ref Tmic1, ref Tmic2, N, idx, free);
                if (rel) { Tmic_1 = Tmic_1 / Tint * 100; }
            }
            else
            {
                for (int i = 1; i <= N; i++)
                {
                    Tmaxtemp = Tmax(i, idx, free);
                    Tmic_1 += FindTmic(Mic, Tmaxtemp, ref Tmic1, ref Tmic2, i, idx, free);
                }
                if (rel) { Tmic_1 = Tmic_1 / (N * Tint) * 100; }
            }
            return Tmic_1;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Maximum concentration with specified roots 
        /// </summary>
        /// <param name="Mic">concentration level</param>
        /// <param name="Tmax">Estimate of maximum time; use <see cref="Tmax"/></param>
        /// <param name="Tmic1">left statt time for effect</param>
        /// <param name="Tmic2">right stop time for effect</param>
        /// <param name="N">dose number</param>
        /// <param name="idx">compartment index</param>
        /// <param name="free">use free concentrations</param>
        /// <returns>Duration of effect</returns>
        /// <remarks>Only for steady-state start point of N</remarks>
        private double FindTmic(
            double Mic, 
            double Tmax, 
            ref double Tmic1, 
            ref double Tmic2, 
            int N = 0, 
            int idx = 1, 
            bool free = true)
        {
            double Tmicout = 0;
            Tmic1 = 0;
            Tmic2 = 0;

            if (N == 0) { N = Ndos; }

            // define property with which to search roots
            FuncProc dS = delegate(double x) { return Conc(x, N, idx, free) - Mic; };

            if (Conc(Tmax, N, idx, free) > Mic) // when concentration rises above Mic
            {
                // Below Mic at the start or end of the interval means there are crossings to solve
                // for; otherwise the level stays above Mic for the whole interval.
                if (Conc(0, N, idx, free) < Mic | Conc(Tint, N, idx, free) < Mic)
                {
                    // After an intravenous bolus in the central compartment the peak is at time
                    // zero, so only the downward crossing is needed.
                    if (Roa == ERoa.IN && idx == 1)
                    {
                        if (Root.Solve(out Tmic2, Tint, 0, 0.000001, dS))
                        { Tmicout = Tmic2; } else { Tmicout = -1; } 
                    }
                    else
                    {
                        if (Root.Solve(out Tmic1, 0, Tmax, 0.000001, dS)
                            && Root.Solve(out Tmic2, Tint, Tmax, 0.000001, dS))
                        { Tmicout = Tmic2 - Tmic1;} else { Tmicout = -1; } 
                    }
                }
                else { Tmic2 = Tint; Tmicout = Tint; } // Cmin above MIC during entire time
            }
            else { Tmicout = 0; } // concentration below Mic during entire time
            return Tmicout;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Calculates time of maximum concentration within the period (for single or multiple doses). 
        /// </summary>
        /// <param name="N">dose number to calculate</param>
        /// <param name="idx">compartment index</param>
        /// <param name="free">use free concentrations</param>
        /// <returns>Time of maximum concentration</returns>
        public double Tmax(int N = 0, int idx = 1, bool free = true)
        {
            ERoa Roa2;
            if (N == 0) { N = Ndos; }

            // The first dose takes its shape from the loading route when a loading regimen exists.
            if (Load != null && N == 1)
            {
                Roa2 = Load.Roa;
            }
            else
            {
                Roa2 = Roa;
            }

            if (idx == 1 && Roa2 != ERoa.EV)
            {
                switch (Roa2)
                {
                    case ERoa.IN: return 0;
                    case ERoa.IF: return Tinf;
                    // With bolus the peak is at the dose, and with infusion at its end. No search
                    // is needed.
                    case ERoa.IFS: return Tinf; // need a non-zero output, otherwise succeeding functions bomb
                    default: return 0;
                }
            }

            // find Tmax by nonlinear optimization with golden search
            double Tmax;
            double Cn;

            FuncProc Cfunc = delegate (double x) { return -Conc(x, N, idx, free); };

            try
            {
                // A zero concentration halfway through the interval means there is no profile to
                // search; this returns early so the bracketing does not meet zero or NaN values.
                if (Cfunc(Tint / 2) == 0) { return 0; } // avoid Nan problems

                // The golden search minimizes the negated concentration. A bracket reaching Tint,
                // or any failure, reports Tint as the peak time.
                Tmax = Golden.MNBRAKEXP(0, Tint, Cfunc);                

                if (Tmax < Tint)
                {
                    Tmax = Golden.Search(0, Tmax, Tint, 0.001, out Cn, Cfunc);
                }
                else { return Tint; }
                return Tmax;
            }
            catch
            {
                return Tint;
            }
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Calculates minimum concentration within the period (for single or multiple doses)
        /// </summary>
        /// <param name="N">dose number</param>
        /// <param name="idx">compartment index</param>
        /// <param name="free">use free concentrations</param>
        /// <returns>Concentration</returns>
        public double Cmin(int N = 0, int idx = 1, bool free = true)
        {
            if (N == 0) { N = Ndos; }
            return Conc(Tint, N, idx, free);
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Calculates maximum concentration within the period (for single or multiple doses)
        /// </summary>
        /// <param name="N">dose number</param>
        /// <param name="idx">compartment index</param>
        /// <param name="free">use free concentrations</param>
        /// <returns>Concentration</returns>
        public double Cmax(int N = 0, int idx = 1, bool free = true)
        {
            if (N == 0) { N = Ndos; };
            double tmax = Tmax(N, idx, free);
            return Conc(tmax, N, idx, free);
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Steady-state time of maximum concentration
        /// </summary>
        /// <param name="idx">compartment index</param>
        /// <param name="free">use free concentrations</param>
        /// <returns>Time of maximum concentration</returns>
        public double TmaxSS(int idx = 1, bool free = true) { return Tmax(-1, idx, free); }

        //-------------------------------------------------------------------
        /// <summary>
        /// Return steady-state minimum concentrations
        /// </summary>
        /// <param name="idx">compartment index</param>
        /// <param name="free">use free concentrations</param>
        /// <returns>Concentration</returns>
        public double CminSS(int idx = 1, bool free = true) { return Cmin(-1, idx, free); }

        //-------------------------------------------------------------------
        /// <summary>
        /// Returns steady-state maximum concentrations
        /// </summary>
        /// <param name="idx">compartment index</param>
        /// <param name="free">use free concentrations</param>
        /// <returns>Concentration</returns>
        public double CmaxSS(int idx = 1, bool free = true) { return Cmax(-1, idx, free); }

        //-------------------------------------------------------------------
        /// <summary>
        /// Durataion of specified tMic from top values
        /// </summary>
        /// <param name="Mic">Minimum inhibitory concentration</param>
        /// <param name="rel">time as procentage of total dosing interval; false = time in hours</param>
        /// <param name="idx">compartment index</param>
        /// <param name="free">use free concentrations</param>
        /// <returns>Times for which Mic is exceeded</returns>
        /// <remarks>Only for concentrations at steady state. Single dose interval</remarks>
        public double TmicSS(double Mic, bool rel = true, int idx = 1, bool free = true)
        {
            return Tmic(Mic, -1, rel, false, idx, free); 
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Integrated area under curve at steady state from integration start to simulation time
        /// </summary>
        /// <param name="idx">compartment index</param>
        /// <param name="ave">average or integrated area</param>
        /// <param name="free">use free concentration</param>
        /// <returns>Integrated concentration</returns>
        /// <remarks>Calculates from Tnul... Not for concentrations after Tnul</remarks>
        public double AucSS(int idx = 1, bool free = true, bool ave = false)
        {
            FuncProc Afunc = delegate(double x) { return Conc(x, -1, idx, free); };
            double succ = Integration.Qsimp(Afunc, 0, Tint);
            if (!ave) { return succ; } else { return succ / Tint; }
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Number of intervals to achieve pSS% of steady state
        /// </summary>
        /// <param name="pSS">percent of steady state to achieve</param>
        /// <param name="idx">compartment index</param>
        /// <param name="Nmax">maximum dosenumber to go through</param>
        /// <returns>Number of intervals</returns>
        public int nSS(double pSS = 99, int idx = 1, int Nmax = 999)
        {
            double Cmin_st = CminSS(idx, true);
            double Auc_st = AucSS(idx, true, true);
            // The search starts at 2 doses. The result is the first dose number whose trough, or
            // interval average for the AVE_MAX and AVE_INT targets, is within (100 - pSS)% of
            // steady state; with pSS = 99 that is 1%. It gives up at Nmax.
            for (int i = 2; i < Nmax; i++) 
            {
                if (MTarget != EMTarget.AVE_MAX && MTarget != EMTarget.AVE_INT)
                {
                    double Cmin = Conc(Tint, i, idx, true);
                    if (Math.Abs(Cmin - Cmin_st) / Cmin_st < (100 - pSS) / 100) { return i; }
                }
                else 
                { 
                    // Auc builds its default time vector from Ndos, so Ndos is set to the trial
                    // count here and stays changed after the call.
                    Ndos = i; 
                    double auc = Auc(0, i, false, idx, true, 0, null, true);
                    if (Math.Abs(auc - Auc_st) / Auc_st < (100 - pSS) / 100) { return i; }
                }
            } 
            return Nmax;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Compare Cmins at Ndos and steady state, return proportion of steady state
        /// </summary>
        /// <param name="N">dose number</param>
        /// <param name="idx">compartment index</param>
        /// <returns>optional</returns>
        /// <remarks>Is implicitly averaging Cmins if IntT > Tint</remarks>
        public double pSS(int N = 0, int idx = 1)
        {
            if (N == 0) { N = Ndos; }
            double minsteady = Conc(Tint, -1, idx, true);
            double minnth = Conc(Tint, N, idx, true);
            return minnth / minsteady * 100;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Phase half-life, based on micro constants
        /// </summary>
        /// <param name="phase">optional;  0 = elimination (default), -1 = oral absorption, 
        ///                                1  = fast distribution, 2 = slow distribution,...</param>
        /// <returns></returns>
        public double Thalf(int phase = 0)
        {
            // Out-of-range phases and an absorption phase with ka = 0 fall back to elimination.
            if (phase < -1 || phase > Nc) { phase = 0;  }
            if (phase == -1 && ka == 0) { phase = 0; }; 
            switch (phase)
            {
                case -1: return Math.Log(2.0) / ka; // absorption half-life
                // The elimination half-life uses k10, not the terminal macro rate L[Nc]; for
                // example k10 = 0.1 gives about 6.93.
                case 0: return Math.Log(2.0) / k10; // elimination half-life
                default: return Math.Log(2.0) / L[phase]; // distribution half-lives
            }
        }
    }
}
