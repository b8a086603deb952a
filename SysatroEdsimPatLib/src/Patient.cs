using System;
using System.Linq;
using Sysatro.Edsim.MatLib;

namespace Sysatro.Edsim.PatLib
{
    public class Patient
    {
        #region Constants and Enums
        public const double CREAT_MOL = 113.12; // µmol/l
        /// <summary>
        /// For example, 70 * 0.11312 = 7.9184, which is the Standard creatinine value.
        /// </summary>
        public const double CREAT_COR = CREAT_MOL / 1000; // µmol/l -> mg/ml

        public static Patient Standard { get; private set; }
        public static Patient MaxValues { get; private set; }
        public static Patient MinValues { get; private set; }

        public enum ESex { MALE, FEMALE }

        public enum ERace { CAUCASIAN, NEGROID, MONGOLOID }

        /// <summary>
        /// Enumeration of scientific methods for renal function determination
        /// </summary>
        public enum ERFunc
        {
            UNKNOWN = -1,
            MDRD = 0,
            COCKCROFT = 1,
            JELLIFFE1 = 2,
            JELLIFFE21 = 3,
            JELLIFFE22 = 4,
            SCHWARTZ = 5,
            USER = 6,
            MDRD_IDMS = 7,
            CKD_EPI = 8,
            LM_R = 9,
            LM_LBM_R = 10
        }

        /// <summary>
        /// Enumeration of weight to be used in CLcr determination
        /// </summary>
        public enum ERFuncW
        {
            LBM = 0,
            BW = 1,
            FFM = 2
        }

        #endregion

        #region Value Properties
        /// <summary>
        /// Body hight in m
        /// </summary>
        public double Bh { get; set; }

        /// <summary>
        /// Body weight in kg
        /// </summary>
        public double Bw { get; set; }

        /// <summary>
        /// Age in years
        /// </summary>
        public double Age { get; set; }

        /// <summary>
        /// Sex (0 = Male,1 = Female)
        /// </summary>
        public ESex Sex { get; set; }

        public ERace Race { get; set; }

        /// <summary>
        /// Creatinine concentration in mg/ml
        /// </summary>
        public double Ccr1 { get; set; }

        /// <summary>
        /// Creatinine initial concentration in mg/ml
        /// </summary>
        public double Ccr0 { get; set; }

        /// <summary>
        /// Time between Ccr0 and Ccr1 determination
        /// </summary>
        public double dt { get; set; }

        /// <summary>
        /// Selected renal function determination method
        /// </summary>
        public ERFunc RFunc { get; set; }

        /// <summary>
        /// Weight to be used in CLcr determination
        /// </summary>
        public ERFuncW RFuncW { get; set; }

        public double KChild { get; set; }

        /// <summary>
        /// Renal function adjustment factor for renal faunction dependent CL
        /// </summary>
        public double RF { get; set; }

        /// <summary>
        /// Liver function adjustment factor for liver faunction dependent CL
        /// </summary>
        public double LF { get; set; }

        /// <summary>
        /// Ventilation adjustment factor for ventilation dependent CL
        /// </summary>
        public double VF { get; set; }

        /// <summary>
        /// Fat tissue weight for LBMc determination
        /// </summary>
        public double Fd { get; set; }

        /// <summary>
        /// Creatinine clearance in mg/ml
        /// </summary>
        public double CLcr { get; set; }

        #endregion Value Properties

        #region Calculated Properties

        /// <summary>
        /// Lean body weight in kg
        /// </summary>
        public double Lbm { get; private set; }

        /// <summary>
        /// Lbmc in kg, dependend on Fd and Lbm
        /// </summary>
        public double Lbmc { get; private set; }

        /// <summary>
        /// Fat free mass according to Hume
        /// </summary>
        public double Ffm { get; private set; }

        /// <summary>
        /// Body surface in qm according to DuBois
        /// </summary>
        public double Bsa { get; private set; }

        /// <summary>
        /// Body mass index in kg/m²
        /// </summary>
        public double Bmi { get; private set; }

        /// <summary>
        /// Renal function index in ml/min
        /// </summary>
        public double Pcr { get; private set; }

        /// <summary>
        /// Volume of the central compartment
        /// </summary>
        public double Vcr { get; private set; }
        #endregion

        /// <summary>
        /// Order matters here: all three static instances are created before any Initialize or
        /// Calculate. Calculate calls Validate, and Validate clamps against MinValues and
        /// MaxValues, so both must already exist and hold their limits when the first Calculate
        /// runs.
        /// </summary>
        static Patient()
        {
            // Passing false skips the instance constructor's own Initialize and Calculate. That
            // call would reach Validate while MinValues and MaxValues are still null.
            Patient.Standard = new Patient(false);
            Patient.MinValues = new Patient(false);
            Patient.MaxValues = new Patient(false);

            Initialize(Patient.Standard, 1.75, 70.0, 55.0, ESex.MALE,
                ERace.CAUCASIAN, 7.9184, 7.9184, 24, ERFunc.JELLIFFE21,
                ERFuncW.LBM, 0.55, 1.0, 1.0, 1.0, 0.0);

            Initialize(Patient.MinValues, 0.1, 0.1, 0.0, ESex.MALE,
                ERace.CAUCASIAN, 1.1312, 1.1312, 1.0, ERFunc.JELLIFFE21,
                ERFuncW.LBM, 0.0, 0.0, 0.0, 0.01, 0.0);

            Initialize(Patient.MaxValues, 2.5, 200.0, 120.0, ESex.MALE,
                ERace.CAUCASIAN, 904.96, 904.96, 168, ERFunc.JELLIFFE21,
                ERFuncW.LBM, 1.0, 100, 100, 100, 1.0);

            Patient.Standard.Calculate();
            Patient.MinValues.Calculate();
            Patient.MaxValues.Calculate();

            // The CLcr bounds are set after Calculate because Calculate overwrites CLcr with a
            // computed value. Validate clamps CLcr to the range 0 to 10, and these lines fix that
            // range.
            Patient.MinValues.CLcr = 0;
            Patient.MaxValues.CLcr = 10;
        }

        public Patient(bool init = true)
        {
            if (init)
            {
                Initialize(this, 1.75, 70.0, 55.0, ESex.MALE, ERace.CAUCASIAN,
                    7.9184, 7.9184, 24, ERFunc.JELLIFFE21, ERFuncW.LBM, 0.55,
                    1.00, 1.00, 1.00, 0.0);

                this.Calculate();
            }
        }

        /// <summary>
        /// Initializes the state of the instance with provided default values
        /// </summary>
        /// <param name="Bh">Body height in m</param>
        /// <param name="Bw">Body weight in kg</param>
        /// <param name="Age">Age of patients in years</param>
        /// <param name="sex">Gender of patient</param>
        /// <param name="Race">Patients race</param>
        /// <param name="Ccr1">Creatinin concentration in mg/ml</param>
        /// <param name="Ccr0">Basal creatinin concentration in mg/ml</param>
        /// <param name="dt">Timespan between Ccr1 and Ccr0 samples</param>
        /// <param name="RFunc">Method of renal function apgreesment</param>
        /// <param name="RFuncW">Weight method for renal function agreesment</param>
        /// <param name="KChild">Creatinin excretion rate for children</param>
        /// <param name="Fd">Fat deposit factor</param>
        /// <param name="LF">Liver function adjustment factor</param>
        /// <param name="RF">Renal function adjustment factor</param>
        /// <param name="VF">Ventilation adjustment factor</param>
        private static void Initialize(Patient P, double Bh = 1.75d, double Bw = 70.0d, double Age = 55.0d,
            ESex sex = ESex.MALE, ERace Race = ERace.CAUCASIAN, double Ccr1 = 7.9184d, double Ccr0 = 7.9184d,
            double dt = 24d, ERFunc RFunc = ERFunc.JELLIFFE21, ERFuncW RFuncW = ERFuncW.LBM,
            double KChild = 0.55d, double RF = 1.00d, double LF = 1.00d, double VF = 1.00d, double Fd = 0.0)
        {
            P.Bh = Bh;
            P.Bw = Bw;
            P.Age = Age;
            P.Sex = sex;
            P.Race = Race;
            P.Ccr1 = Ccr1;
            P.Ccr0 = Ccr0;
            P.dt = dt;
            P.RFunc = RFunc;
            P.RFuncW = RFuncW;
            P.KChild = KChild;
            P.RF = RF;
            P.LF = LF;
            P.VF = VF;
            P.Fd = Fd;
        }

        /// <summary>
        /// The new Patient() already runs a full Initialize and Calculate. Those values are then
        /// overwritten and recalculated. CLcr is copied so that USER mode keeps the given
        /// clearance.
        /// </summary>
        public Patient Clone()
        {
            Patient P = new Patient();
            P.Age = this.Age;
            P.Bw = this.Bw;
            P.Bh = this.Bh;
            P.KChild = this.KChild;
            P.RF = this.RF;
            P.VF = this.VF;
            P.LF = this.LF;
            P.Fd = this.Fd;
            P.dt = this.dt;
            P.Ccr1 = this.Ccr1;
            P.Ccr0 = this.Ccr0;
            P.CLcr = this.CLcr;
            P.Sex = this.Sex;
            P.Race = this.Race;
            P.RFuncW = this.RFuncW;
            P.RFunc = this.RFunc;
            P.Calculate();
            return P;
        }

        /// <summary>
        /// Calculates all derived values: Lbm, Bsa, Ffm, Pcr, CLcr
        /// </summary>
        public void Calculate()
        {
            Validate();

            Lbm = CalcLbm(Bw, Bh, Sex);
            Lbmc = CalcLbmc(Bw, Bh, Sex, Fd);
            Bsa = CalcBsa(Bw, Bh);
            Bmi = CalcBmi(Bw, Bh);
            Ffm = CalcFfm(Bw, Bmi, Sex);
            Vcr = CalcVcr(Lbm);

            // With USER, CLcr is taken as given, after Validate has clamped it, and Pcr is derived
            // back from it. Every other method computes Pcr first and then CLcr from Pcr.
            if (RFunc != Patient.ERFunc.USER)
            {
                Pcr = CalcPcr(Bw, Bh, Age, Sex, Ccr1, Ccr0, RFunc, RFuncW, KChild, Race);
                CLcr = CalcCLcrEx(Bw, Bh, Sex, Pcr, Ccr1, Ccr0, dt, RFunc, RFuncW);

                // Pcr is floored at zero only after CLcr has been computed from it, so a negative
                // Pcr can still yield a negative CLcr. That CLcr is then floored below.
                if (Pcr < 0.0) Pcr = 0.0;

                if (CLcr < 0.0)
                {
                    CLcr = 0.0;
                    return;
                }
            }
            else
            {
                // This is the inverse of CLcr = Pcr / Ccr1. For example, CLcr 1.0 with Ccr1 7.9184
                // gives Pcr 7.9184.
                Pcr = CLcr * Ccr1;
            }
        }

        /// <summary>
        /// Validates the current values
        /// </summary>
        private void Validate()
        {
            // Each limit comes from the static MinValues and MaxValues. Age is clamped to 0..120
            // and Bh to 0.1..2.5 m, so later Pow and Log calls get values in range.
            Age = Math.Max(Math.Min(Age, MaxValues.Age), MinValues.Age);
            Bh = Math.Max(Math.Min(Bh, MaxValues.Bh), MinValues.Bh);
            Bw = Math.Max(Math.Min(Bw, MaxValues.Bw), MinValues.Bw);
            CLcr = Math.Max(Math.Min(CLcr, MaxValues.CLcr), MinValues.CLcr);
            Ccr1 = Math.Max(Math.Min(Ccr1, MaxValues.Ccr1), MinValues.Ccr1);
            Ccr0 = Math.Max(Math.Min(Ccr0, MaxValues.Ccr0), MinValues.Ccr0);
            dt = Math.Max(Math.Min(dt, MaxValues.dt), MinValues.dt);

            if (RFunc == ERFunc.UNKNOWN) RFunc = ERFunc.JELLIFFE21;

            // Under 18 years every method except USER is forced to SCHWARTZ, so a selection made
            // for a child is replaced.
            RFunc = ValidRFunc(RFunc, this.Age);
            LF = Math.Max(Math.Min(LF, MaxValues.LF), MinValues.LF);
            VF = Math.Max(Math.Min(VF, MaxValues.VF), MinValues.VF);
        }


        /// <summary>
        /// Koumpute virtual Age from Body height
        /// </summary>
        /// <param name="Bh">Body hight in m</param>
        public static double DefAge(double Bh = 1.75)
        {
            // This is the inverse of DefBh, solving Bh*100 = 50 + 24 * Age^0.575. Heights at or
            // below 0.5 m map to 0, and heights at or above the Standard 1.75 m map to 18.
            if (Bh <= 0.5)
                return 0;
            else if (Bh >= Standard.Bh)
                return 18;
            else
                return Math.Exp(Math.Log((Bh * 100.0 - 50) / 24) / 0.575);


        }

        /// <summary>
        /// Compute virtual body height from age
        /// </summary>
        /// <param name="Age">Patients age in years</param>
        public static double DefBh(double Age = 55.0)
        {
            // Very small ages are set to 0. Pow would handle them, but this matches the cutoff
            // DefBw uses. At Age 0 the height is 0.5 m.
            if (Age < 2.0d / 744.0)
                Age = 0.0;

            // For example, Age 1 gives (50 + 24) / 100 = 0.74 m. The result is capped at the
            // Standard height.
            double y = (50.0 + 24.0 * Math.Pow(Age, 0.575)) / 100.0;

            return Math.Min(y, Standard.Bh);
        }

        /// <summary>
        /// Computes virtual body weight from age
        /// </summary>
        /// <param name="Age">Patients age in years</param>
        public static double DefBw(double Age = 55.0)
        {
            if (Age < 0.002688172043010753)
                Age = 0.0;

            // This is a fifth-degree polynomial in Horner form. Age 0 gives 3.5 kg, and the result
            // is capped at the Standard 70 kg.
            double y = 3.5 + Age * (7.84 + Age * (-1.87 + Age * (0.239 + Age * (-0.0125 + Age * 0.0002346))));

            return Math.Min(y, Standard.Bw);
        }

        /// <summary>
        /// Computes virtual body weight from body height
        /// </summary>
        /// <param name="Bh">Body weight (kg)</param>
        /// <param name="Sex">Sex(0=Male,1=Female)</param>
        /// <returns>Virtual weight</returns>
        public static double DefBw(double Bh = 1.75, ESex Sex = ESex.MALE)
        {
            double y = 0.0, x;
            double dx;

            // This is a linear weight-from-height rule. For a male of 1.75 m: 175 * 2.3 / 2.54 -
            // 88 ≈ 70.5 kg.
            if (Sex == ESex.MALE)
                x = Bh * 100 * 2.3 / 2.54 - 88.0; // Acc. to van Aerde
            else
                x = Bh * 100 * 2.3 / 2.54 - 92.5; // Acc. to van Aerde

            // Below 1.524 m the age-based polynomial, using DefAge as the age, sets a lower bound,
            // so short patients do not get the very low or negative values of the linear rule.
            if (Bh < 1.524) // Acc. to Hoffmann
            {
                if (Bh > 0.5)
                {
                    dx = DefAge(Bh);
                    y = 3.5 + dx * (7.84 + dx * (-1.87 + dx * (0.239 + dx * (-0.0125 + dx * 0.0002346))));
                    y = Math.Min(y, Standard.Bw);
                }
                else
                {
                    y = 3.5;
                }

                x = Math.Max(y, x);
            }

            return x;
        }

        /// <summary>
        /// Computes statistically creatinine clearance (CLcr) from age
        /// </summary>
        /// <param name="Age">Patients age in years</param>
        /// <param name="Sex">Patients sex (0=Male,1=Female)</param>
        /// <param name="Race">Patients Race</param>
        public static double DefCcr(double Age, Patient.ESex Sex = ESex.MALE, ERace Race = ERace.CAUCASIAN)
        {
            // Array der Referenzwerte fuer Male/Female
            double[,] xy = RefValues(Sex, Race);

            int rmax = xy.GetLength(0);

            // The table must be sorted by ascending age. Ages below the first row return the first
            // value, and ages beyond the last row return the last value.
            for (int i = 0; i < rmax; i++)
            {
                if (xy[i, 0] >= Age)
                {
                    if (i == 0)
                    {
                        return (xy[0, 1]);
                    }
                    else
                    {
                        if (Age == xy[i, 0])
                        {
                            return (xy[i, 1]);
                        }
                        else // Interpolation
                        {
                            double x1 = xy[i - 1, 0];
                            double x2 = xy[i, 0];
                            double y1 = xy[i - 1, 1];
                            double y2 = xy[i, 1];
                            // This is linear interpolation between neighbouring rows. For example,
                            // a male aged 20 lies between 19.5 (77) and 22.5 (78), giving ≈ 77.17.
                            return (y1 + ((Age - x1) / (x2 - x1)) * (y2 - y1));
                        }
                    }
                }
            }

            return (xy[rmax - 1, 1]);
        }

        /// <summary>
        /// Calculates Lean Body Mass (LBM)
        /// </summary>
        /// <param name="Bw">The bw.</param>
        /// <param name="Bh">The bh.</param>
        /// <param name="Sex">The sex.</param>
        public static double CalcLbm(double Bw = 70.0, double Bh = 1.75, ESex Sex = ESex.MALE)
        {
            double LBW = DefBw(Bh, Sex);
            // Lean mass never exceeds the actual body weight.
            return Math.Min(Bw, LBW);
        }

        /// <summary>
        /// Calculates Lean Body Mass with obesity determination, based on underlying fat fraction to body weight (Fd)
        /// </summary>
        /// <param name="Bw">Body weight (kg)</param>
        /// <param name="Bh">Body height (m)</param>
        /// <param name="Sex">Male or Female </param>
        /// <param name="Fd">Fat deposit factor</param>
        /// <returns>LBCc in kg</returns>
        public static double CalcLbmc(double Bw = 70.0, double Bh = 1.75, ESex Sex = ESex.MALE, double Fd = 0.0)
        {
            double lbm = Patient.CalcLbm(Bw, Bh, Sex);
            // Fd blends between the two weights. Fd 0 gives Lbm and Fd 1 gives Bw. For example, Bw
            // 100 and Lbm 70 with Fd 0.4 give 82.
            return (Bw - lbm) * Fd + lbm;
        }

        /// <summary>
        /// Calculates fat free mass 
        /// </summary>
        /// <param name="Bw">Body weight in kg</param>
        /// <param name="Bmi">Body mass index in kg/m²</param>
        /// <param name="Sex">Own constructed key(0=male, 1=female)</param>
        /// <returns>Ffm in kg</returns>
        public static double CalcFfm(double Bw = 70.0, double Bmi = 22.8, ESex Sex = ESex.MALE)
        {
            if (Sex == ESex.MALE)
                return 9270.0 * Bw / (6680.0 + 216.0 * Bmi);
            else
                return 9270.0 * Bw / (8780.0 + 244.0 * Bmi);
        }

        /// <summary>
        /// Calculates Body Surface Area 
        /// </summary>
        /// <param name="Bw">Body weight in kg</param>
        /// <param name="Bh">Body height in m</param>
        /// <returns>Computed value</returns>
        public static double CalcBsa(double Bw = 70.0, double Bh = 1.75)
        {
            if ((Bw > 0.0) & (Bh > 0.0))
                return (Math.Pow(Bw, 0.425) * Math.Pow(Bh * 100.0, 0.725) * 0.007184);

            return 0.0;
        }

        /// <summary>
        /// Calculates Body Mass Index
        /// </summary>
        /// <param name="Bw">Body weight in kg</param>
        /// <param name="Bh">Body height in m</param>
        /// <returns>Computed value</returns>
        public static double CalcBmi(double Bw = 70.0, double Bh = 1.75)
        {
            if ((Bw > 0.0) & (Bh > 0.0))
                return Bw / (Bh * Bh);

            return 0.0;
        }


        /// <summary>
        /// Calculates creatinine clearance
        /// </summary>
        public static double CalcCLcr(double Bw = 70d, double Bh = 1.75, double Age = 55.0, ESex Sex = ESex.MALE,
            double Ccr1 = -70.0, double Ccr0 = -70.0, double dt = 24.0, ERFunc RFunc = ERFunc.JELLIFFE21, ERFuncW RFuncW = ERFuncW.LBM,
            double KChild = 0.55, ERace Race = ERace.CAUCASIAN)
        {
            if (Ccr1 < 0.0)
                Ccr1 = Math.Abs(Ccr1) * CREAT_COR;

            if (Ccr0 < 0.0)
                Ccr0 = Math.Abs(Ccr0) * CREAT_COR;

            RFunc = ValidRFunc(RFunc, Age);

            if (RFunc != ERFunc.USER)
            {
                double Pcr = Patient.CalcPcr(Bw, Bh, Age, Sex, Ccr1, Ccr0, RFunc, RFuncW, KChild, Race);
                return Patient.CalcCLcrEx(Bw, Bh, Sex, Pcr, Ccr1, Ccr0, dt, RFunc, RFuncW);
            }

            return 0.0;
        }

        /// <summary>
        /// Calculates absolute clerance rate (Ca)
        /// Ca = CLcr * Bsa
        /// </summary>
        public static double CalcCLcrAbs(double Bw = 70d, double Bh = 1.75, double Age = 55.0, ESex Sex = ESex.MALE,
            double Ccr1 = -70.0, double Ccr0 = -70.0, double dt = 24.0, ERFunc RFunc = ERFunc.JELLIFFE21, ERFuncW RFuncW = ERFuncW.LBM,
            double KChild = 0.55, ERace Race = ERace.CAUCASIAN)
        {
            double CLcr = Patient.CalcCLcr(Bw, Bh, Age, Sex, Ccr1, Ccr0, dt, RFunc, RFuncW, KChild, Race);
            double Bsa = Patient.CalcBsa(Bw, Bh);

            return CLcr * Bsa;
        }

        public static double CalcCLcrEx(double Bw = 70.0, double Bh = 1.75,
            ESex Sex = ESex.MALE, double Pcr = 0.0, double Ccr1 = -70.0, double Ccr0 = -70.0, double dt = 24.0, ERFunc RFunc = ERFunc.JELLIFFE21,
            ERFuncW RFuncW = ERFuncW.LBM)
        {
            double Bt, Ccr, CLcr;

            if (Ccr1 < 0.0)
                Ccr1 = Math.Abs(Ccr1) * CREAT_COR;

            if (Ccr0 < 0.0)
                Ccr0 = Math.Abs(Ccr0) * CREAT_COR;

            if (RFunc == ERFunc.USER)
                return 0.0;

            // A Pcr of exactly zero is replaced with the Standard patient's Pcr, so a zero result
            // from CalcPcr does not give a zero clearance here.
            if (Pcr == 0.0)
                Pcr = Standard.Pcr;

            // Validate
            Ccr1 = Math.Max(Math.Min(Ccr1, MaxValues.Ccr1), MinValues.Ccr1);
            Ccr0 = Math.Max(Math.Min(Ccr0, MaxValues.Ccr0), MinValues.Ccr0);

            double Bsa = CalcBsa(Bw, Bh);

            // Weight
            double W = 0.0;

            switch (RFuncW)
            {
                case ERFuncW.LBM:
                    W = CalcLbm(Bw, Bh, Sex);
                    break;
                case ERFuncW.BW:
                    W = Bw;
                    break;
                case ERFuncW.FFM:
                    W = CalcFfm(Bw, CalcBmi(Bw, Bh), Sex);
                    break;
            }

            // JELLIFFE22 corrects for creatinine that is still changing. It subtracts the
            // production rate (Vcr * ΔCcr / dt / Bsa) and divides by the mean of the two samples.
            // A dt of zero falls back to the Standard value of 24 so the division is defined.
            if (RFunc == ERFunc.JELLIFFE22)
            {
                if (dt == 0)
                    dt = Standard.dt;

                Bt = CalcVcr(W) * (Ccr1 - Ccr0) / dt / Bsa;
                Ccr = (Ccr1 + Ccr0) / 2.0;
            }
            else
            {
                Bt = 0.0;
                Ccr = Ccr1;
            }

            // Ccr cannot be zero here, because it was clamped to at least MinValues.Ccr1, which is
            // 1.1312.
            CLcr = (Pcr - Bt) / Ccr;


            return CLcr;
        }

        /// <summary>
        /// Calculates renal function index Pcr in ml/min
        /// </summary>
        /// <param name="Bw">Body Weight in kg</param>
        /// <param name="Bh">Body height in kg</param>
        /// <param name="Age">Age in years</param>
        /// <param name="Sex">Male or female patient</param>
        /// <param name="Ccr1">Creatinin conecntration in mg/ml</param>
        /// <param name="Ccr0">Basal creatinine concentration in mg/ml</param>
        /// <param name="RFunc">Selected renal function model</param>
        /// <param name="RFuncW">Weight to be used as basis for renal function determination</param>
        /// <returns>Renal function index Pcr in ml/min</returns>
        public static double CalcPcr(double Bw = 70.0, double Bh = 1.75, double Age = 55.0, ESex Sex = ESex.MALE,
            double Ccr1 = -70.0, double Ccr0 = -70.0, ERFunc RFunc = ERFunc.JELLIFFE21, ERFuncW RFuncW = ERFuncW.LBM,
            double KChild = 0.55, ERace Race = ERace.CAUCASIAN)
        {
            double Pcr = 0.0;

            if (Ccr1 < 0.0)
                Ccr1 = Math.Abs(Ccr1) * CREAT_COR;

            if (Ccr0 < 0.0)
                Ccr0 = Math.Abs(Ccr0) * CREAT_COR;

            // Validate
            Ccr1 = Math.Max(Math.Min(Ccr1, MaxValues.Ccr1), MinValues.Ccr1) / 10.0; // µmol/l -> mg/dl
            Ccr0 = Math.Max(Math.Min(Ccr0, MaxValues.Ccr0), MinValues.Ccr0) / 10.0; // µmol/l -> mg/dl

            RFunc = ValidRFunc(RFunc, Age);

            double SCcr = Ccr1;
            // JELLIFFE22 uses the mean of the current and the initial sample. Every other method
            // uses only the current sample.
            if (RFunc == ERFunc.JELLIFFE22)
                SCcr = (Ccr1 + Ccr0) / 2.0;

            double Bsa = CalcBsa(Bw, Bh);

            // Weight
            double W = 0.0;

            switch (RFuncW)
            {
                case ERFuncW.LBM:
                    W = CalcLbm(Bw, Bh, Sex);
                    break;

                case ERFuncW.BW:
                    W = Bw;
                    break;

                case ERFuncW.FFM:
                    W = CalcFfm(Bw, CalcBmi(Bw, Bh), Sex);
                    break;
            }

            //Pcr
            switch (RFunc)
            {
                case ERFunc.MDRD:
                case ERFunc.MDRD_IDMS:
                    double s = 175.0;
                    if (RFunc == ERFunc.MDRD) s = 186.0; //According to website of German Nephrologe Society
                    // SCcr * SCcr^-1.154 cancels to SCcr^-0.154, because the result is multiplied
                    // back by SCcr for the common rescaling at the end. The same holds for the
                    // other formula branches that end with "Pcr *= SCcr".
                    Pcr = SCcr * s * Math.Pow(SCcr, -1.154) * Math.Pow(Age, -0.203);
                    if (Sex == ESex.FEMALE)
                    {
                        Pcr *= 0.742;
                    }

                    if (Race == ERace.NEGROID)
                    {
                        Pcr *= 1.210;
                    }
                    break;

                case ERFunc.COCKCROFT:

                    // Bsa is the divisor here. CalcBsa returns 0 for a non-positive weight or
                    // height, but Validate keeps both at or above 0.1 when called through
                    // Calculate.
                    Pcr = ((140.0 - Age) * (W / 72.0)) * (1.73 / Bsa);

                    if (Sex == ESex.FEMALE)
                        Pcr *= 0.85;
                    break;

                case ERFunc.JELLIFFE1:
                    Pcr = 98.0 - 0.8 * (Age - 20.0);

                    if (Sex == ESex.FEMALE)
                        Pcr *= 0.9;
                    break;

                case ERFunc.JELLIFFE21:
                case ERFunc.JELLIFFE22:

                    double A, B;

                    A = 29.305 - (0.203 * Age);
                    B = (1344.3 - 43.76 * SCcr) / 1296.164;
                    Pcr = 0.85 * A * W * B / 14.4 * (1.73 / Bsa);

                    if (Sex == ESex.FEMALE)
                    {
                        Pcr = 0.9 * (Pcr);
                    }
                    break;

                case ERFunc.SCHWARTZ:
                    Pcr = KChild * 100.0 * Bh;
                    // KChild * 100 * Bh uses height in cm. For example, 0.55 * 175 = 96.25 before
                    // the final rescaling.
                    break;

                case ERFunc.USER:
                    // This case is not reached through ValidRFunc with USER from Calculate,
                    // because Calculate skips CalcPcr for USER.
                    Pcr = Standard.CLcr * 100.0 / 60.0 * 1.73 * (SCcr * 10.0);
                    break;

                case ERFunc.CKD_EPI:

                    if (Race == ERace.NEGROID)
                    {
                        if (Sex == ESex.FEMALE)
                        {
                            if (SCcr <= 0.7)
                            {
                                Pcr = 166.0 * Math.Pow((SCcr / 0.7), -0.329) * Math.Pow(0.993, Age);
                            }
                            else
                            {
                                Pcr = 166.0 * Math.Pow((SCcr / 0.7), -1.209) * Math.Pow(0.993, Age);
                            }
                        }
                        else
                        {
                            if (SCcr <= 0.9)
                            {
                                Pcr = 163.0 * Math.Pow((SCcr / 0.9), -0.411) * Math.Pow(0.993, Age);
                            }
                            else
                            {
                                Pcr = 163.0 * Math.Pow((SCcr / 0.9), -1.209) * Math.Pow(0.993, Age);
                            }
                        }
                    }
                    else
                    {
                        if (Sex == ESex.FEMALE)
                        {
                            if (SCcr <= 0.7)
                            {
                                Pcr = 144.0 * Math.Pow((SCcr / 0.7), -0.329) * Math.Pow(0.993, Age);
                            }
                            else
                            {
                                Pcr = 144.0 * Math.Pow((SCcr / 0.7), -1.209) * Math.Pow(0.993, Age);
                            }
                        }
                        else
                        {
                            if (SCcr <= 0.9)
                            {
                                Pcr = 141.0 * Math.Pow((SCcr / 0.9), -0.411) * Math.Pow(0.993, Age);
                            }
                            else
                            {
                                Pcr = 141.0 * Math.Pow((SCcr / 0.9), -1.209) * Math.Pow(0.993, Age);
                            }
                        }
                    }
                    Pcr *= SCcr;
                    break;

                case ERFunc.LM_R:
                    // This undoes the /10 and the CREAT_COR scaling, giving the value in the 150
                    // or 180 reference unit. For example, SCcr 0.79184 gives 0.79184 * 10 /
                    // 0.11312 = 70.
                    double PSCcr = SCcr * 10.0 / Patient.CREAT_COR;
                    double PSCrInt;
                    if (Sex == ESex.FEMALE)
                    {
                        if (PSCcr < 150.0) PSCrInt = 2.50 + 0.0121 * (150.0 - PSCcr);
                        else PSCrInt = 2.50 - 0.926 * Math.Log(PSCcr / 150);
                    }
                    else
                    {
                        if (PSCcr < 180.0) PSCrInt = 2.56 + 0.00968 * (180.0 - PSCcr);
                        else PSCrInt = 2.56 - 0.926 * Math.Log(PSCcr / 180);
                    }
                    // Math.Log(Age) needs Age > 0. Ages below 18 never get here because of
                    // ValidRFunc.
                    Pcr = Math.Exp(PSCrInt - 0.0158 * Age + 0.438 * Math.Log(Age));

                    Pcr *= SCcr;
                    break;

                case ERFunc.LM_LBM_R:
                    double LSCcr = SCcr * 10.0 / Patient.CREAT_COR;
                    double LSCrInt;
                    if (Sex == ESex.FEMALE)
                    {
                        if (LSCcr < 150.0) LSCrInt = 3.43 + 0.0121 * (150.0 - LSCcr);
                        else LSCrInt = 3.43 - 0.926 * Math.Log(LSCcr / 150);
                    }
                    else
                    {
                        if (LSCcr < 180.0) LSCrInt = 3.37 + 0.00968 * (180.0 - LSCcr);
                        else LSCrInt = 3.37 - 0.926 * Math.Log(LSCcr / 180);
                    }
                    Pcr = Math.Exp(LSCrInt - 0.007 * Age + 0.00694 * W);
                    Pcr *= SCcr;
                    break;

                default:
                    return 0.0;
            }

            // Every formula's result is rescaled the same way: divided by 100, multiplied by 60
            // and divided by 1.73. For example, 100 becomes 100 / 100 * 60 / 1.73 ≈ 34.68.
            Pcr = (Pcr / 100.0) * 60.0 / 1.73;

            return Pcr;
        }



        /// <summary>
        /// Calculates central volume of distribution depending on Lbm
        /// </summary>
        /// <param name="Lbm">Lean body weight</param>
        public static double CalcVcr(double Lbm = 70.0)
        {
            return 0.4 * Lbm;
        }

        /// <summary>
        /// USER is never overridden. Below 18 the method becomes SCHWARTZ. At 20 or above, a stored
        /// SCHWARTZ reverts to the Standard method, JELLIFFE21. Between 18 and 20 a SCHWARTZ
        /// selection is kept.
        /// </summary>
        public static Patient.ERFunc ValidRFunc(ERFunc RFunc = ERFunc.JELLIFFE21, double Age = 55.0)
        {
            ERFunc val = RFunc;
            if (RFunc != ERFunc.USER)
            {
                if (Age < 18.0)
                    val = ERFunc.SCHWARTZ;
                else if ((Age >= 20.0) && RFunc == ERFunc.SCHWARTZ)
                    val = Standard.RFunc;
            }
            return val;
        }

        /// <summary>
        /// Calculate age from birthdate and reference date
        /// </summary>
        /// <param name="birthdate">birthdate of subject</param>
        /// <param name="refdate">reference date</param>
        /// <param name="unit">unit in which the age shall be calculated</param>
        /// <returns>Age in the given unit</returns>
        public static double CalcAge(DateTime birthdate, DateTime refdate = new DateTime(), 
            DateExt.EDateDiffUnit unit = DateExt.EDateDiffUnit.Months)
        {
            return DateExt.DateDiff(birthdate, refdate, unit);
        }

        /// <summary>
        /// Formats the age as string.
        /// </summary>
        /// <param name="age">The age in decimal years.</param>
        public static string FormatAge(double age)
        {
            // A negative age means the age is not documented. Age exactly 0 is shown as half a
            // day. Below 2 months the age is shown in days, below 10 months in tenths of months,
            // and below 2 years in whole months.
            if (age < 0)
                return "n.d."; // nicht dokumentiert
            else if (age == 0)
                return "0.5 day"; // characteristic mean value for newborns
            else if (age * 12.0 < 2.0)
                return string.Format("{0:0} days", age * 365.0); // days for newborns
            else if (age * 12.0 < 10)
                return string.Format("{0:0.0} months", age * 12.0); // months for infants
            else if (age < 2.0)
                return string.Format("{0:0} months", age * 12.0); // months for small chiildren
            else if (age < 10.0)
                return string.Format("{0:0.0 years} ", age); // years for children
            else
                return string.Format("{0:0} years", age); // years for adult
        }
        
        #region private constant parameters for function calculation

        /// <summary>
        /// Race is accepted but does not select a table. Only sex does.
        /// </summary>
        private static double[,] RefValues(ESex Sex = ESex.MALE, ERace Race = ERace.CAUCASIAN)
        {
            switch (Sex)
            {
                case ESex.FEMALE: return RefValuesFemale();

                default: return RefValuesMale();
            }
        }

        private static double[,] RefValuesMale()
        {
            double[,] xy = { {1.36986301369863e-03,	77},
							 {5.47945205479452e-03,	68},
							 {8.21917808219178e-03,	55},
							 {1.09589041095890e-02,	50},
							 {1.64383561643836e-02,	40},
							 {2.60273972602740e-02,	34},
							 {3.69863013698630e-02,	32},
							 {5.47945205479452e-02,	26},
							 {7.67123287671233e-02,	23},
							 {0.541666666666666,	20},
							 { 1,	                21},
							 { 2,	                23},
							 { 3,	                27},
							 { 4,	                29},
							 { 5,	                32},
							 { 6,	                34},
							 { 7,	                37},
							 { 8,	                39},
							 { 9,	                42},
							 { 10,	                44},
							 { 11,	                46},
							 { 12,	                47},
							 { 13,	                52},
							 { 14,	                59},
							 { 15,	                65},
							 { 16,	                70},
							 { 17,	                72},
							 { 17.5,                74},
							 { 18.5,                75},
							 { 19.5,                77},
							 { 22.5,                78},
							 { 27.5,                79},
							 { 32.5,                78},
							 { 37.5,                79},
							 { 42.5,                78},
							 { 47.5,                77},
							 { 52.5,                79},
							 { 57.5,                78},
							 { 62.5,                82},
							 { 67.5,                81},
							 { 72.5,                83},
							 { 77.5,                86},
							 { 82.5,                87},
							 { 87.5,                90}, 
                             { 92.5,                92} };
            return xy;
        }

        private static double[,] RefValuesFemale()
        {
            double[,] xy = {{ 1.36986301369863e-03,	77 },
							{ 5.47945205479452e-03,	68 },
							{ 8.21917808219178e-03,	55 },
							{ 1.09589041095890e-02,	50 },
							{ 1.64383561643836e-02,	40 },
							{ 2.60273972602740e-02,	34 },
							{ 3.69863013698630e-02,	32 },
							{ 5.47945205479452e-02,	26 },
							{ 7.67123287671233e-02,	23 },
							{ 0.541666666666666,	20 },
							{ 1,	                21 },
							{ 2,	                23 },
							{ 3,	                27 },
							{ 4,	                29 },
							{ 5,	                32 },
							{ 6,	                34 },
							{ 7,	                37 },
							{ 8,	                39 },
							{ 9,	                42 },
							{ 10,	                44 },
							{ 11,	                46 },
							{ 12,	                47 },
							{ 13,	                51 },
							{ 14,	                54 },
							{ 15,	                57 },
							{ 16,	                58 },
							{ 17,	                59 },
							{ 17.5,                62 },
							{ 18.5,                61 },
							{ 19.5,                61 },
							{ 22.5,                59 },
							{ 27.5,                57 },
							{ 32.5,                58 },
							{ 37.5,                59 },
							{ 42.5,                60 },
							{ 47.5,                61 },
							{ 52.5,                62 },
							{ 57.5,                62 },
							{ 62.5,                63 },
							{ 67.5,                64 },
							{ 72.5,                64 },
							{ 77.5,                65 },
							{ 82.5,                69 },
							{ 87.5,                71 },
							{ 92.5,                73 },
							{ 97.5,                76 } };
            return xy;
        }
        #endregion
    }
}
