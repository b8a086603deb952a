/*
 * Fills TRecord rows with summary values drawn from a work model, reads and writes the "MwPharm"
 * XML block kept in model.AppXML, strips identifying patient fields, and patches loaded models.
 * GetModelData and GetCaseData each build the model first, then add columns from its objects,
 * links, events and parameters, and GetCaseData also reads the patient data decoded by LoadData.
 * SyncMetaData and PatchModel both start from LoadData. SyncMetaData writes its changes back
 * through SaveData. PatchModel assigns aliases and covariate links, then applies drug-specific
 * corrections chosen by the model name stored in the MwPharm data.
 */
using Sysatro.Edsim.DatLib;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.MwpLib;
using Sysatro.Edsim.PatLib;
using Sysatro.Edsim.PolExp;
using Sysatro.Edsim.XmlLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DatMan
{
    /// <summary>
    /// All members are static and hold no fields; the only state they share is the "MwPharm" entry
    /// of each model's AppXML.
    /// </summary>
    public static class Edsim
    {
        public static void GetModelData(TWorkModel model, TRecord rec)
        {
            // The model is built before anything is read, and every lookup below reads its
            // objects, symbols and links.
            model.Build(true);

            // HideModel is set to 0 only when the caller has not already supplied a value.
            if (!rec.ContainsKey("HideModel")) { rec.Add("HideModel", 0); }

            // The two dependency strings come back through out parameters and are stored as they
            // are.
            PolCnv.Dependencies(model, out string cls, out string vds, 1);
            rec.Add("CLdepS", cls);
            rec.Add("VdepS", vds);

            rec.Add("Ncomp", GetNcomp(model));

            // AT is added as null first, so the column exists even when ATCode is null or too
            // short. The Length > 2 test keeps Substring(0, 3) in range: "J01GB03" gives "J01",
            // while "J0" leaves AT null.
            rec.Add("AT", null);
            if(rec["ATCode"] != null && ((string)rec["ATCode"]).Length > 2)
            {
                rec["AT"] = ((string)rec["ATCode"]).Substring(0, 3);
            }

            rec.Add("MW", GetC01MW(model));

            // Each entry reads like "C01[Drug]". A null substance turns into an empty bracket pair
            // "C01[]", because concatenating a null string adds nothing.
            List<string> obj1 = model.Objects.Values
                .Where(obj => HasDefaultMolWeight(obj))
                .Select(obj => obj.Name + "[" + obj.Substance?.Name + "]")
                .ToList();
            rec.Add("ObjMW1", string.Join(",", obj1));

            // The route names come back lowercase, are limited to inputs, and follow the fixed IV,
            // PO, IM, PD, HD order that ListEventObjects applies.
            List<string> roas = ListEventObjects(model, true, true);
            List<string> roasK = new List<string>();
            List<string> roasF = new List<string>();
            foreach (string key in roas)
            {
                TObject obj = model.Objects[key];
                // A route is listed when its symbol is exactly 0. An object with both F and Fbio
                // at 0 appears twice in roasF.
                if (obj.Symbols.ContainsKey("k") && obj.Symbols["k"].Value == 0) { roasK.Add(key); }
                if (obj.Symbols.ContainsKey("F") && obj.Symbols["F"].Value == 0) { roasF.Add(key); }
                if (obj.Symbols.ContainsKey("Fbio") && obj.Symbols["Fbio"].Value == 0) { roasF.Add(key); }
            }
            rec.Add("Roas", string.Join(",", roas));
            rec.Add("Roask0", string.Join(",", roasK));
            rec.Add("RoasF0", string.Join(",", roasF));

            // References are numbered from 1 in dictionary enumeration order, so the first one
            // gets the columns REF_1_Name, REF_1_Min and so on.
            List<TReference> references = model.Objects.Values
                .Where(obj => obj is TReference).Select(obj => obj as TReference).ToList();
            for(int i = 0; i < references.Count; i++)
            {
                string prefix = $"REF_{i + 1}_";
                rec.Add(prefix + "Name", references[i].Name);
                rec.Add(prefix + "Min", references[i].Min.UnitValue);
                rec.Add(prefix + "Max", references[i].Max.UnitValue);
                rec.Add(prefix + "Ave", references[i].Ave.UnitValue);
                rec.Add(prefix + "UnitC", references[i].Min.Unit.Name);
                rec.Add(prefix + "Tint", references[i].Tint.UnitValue);
                // AUC24 is the average scaled to one day. For example, Ave 5 gives 120, in the
                // concentration unit followed by ".h" as written to UnitA.
                rec.Add(prefix + "AUC24", references[i].Ave.UnitValue * 24);
                rec.Add(prefix + "UnitA", references[i].M.Unit.Name + ".h");
                // LTarget and MTarget hold numeric values. These are cast to their enums and
                // stored as the enum member name.
                rec.Add(prefix + "Load", ((ELTarget)(int)references[i].LTarget.Value).ToString());
                rec.Add(prefix + "Dose", ((EMTarget)(int)references[i].MTarget.Value).ToString());
            }
        }
        /// <summary>
        /// Adds the case-level columns: defaults for the display and patient fields, ages,
        /// treatment dates, entry count and total dose. It then rewrites the date, sex and race
        /// columns into compact codes.
        /// </summary>
        public static void GetCaseData(TWorkModel model, TRecord rec)
        {
            model.Build(true);

            // Each default applies only when the caller has not supplied the key, so values
            // already in the record are kept.
            if (!rec.ContainsKey("LF")) { rec.Add("LF", 100); }
            if (!rec.ContainsKey("Term")) { rec.Add("Term", 40); }
            if (!rec.ContainsKey("HideCasus")) { rec.Add("HideCasus", 0); }
            if (!rec.ContainsKey("HideModel")) { rec.Add("HideModel", 0); }
            if (!rec.ContainsKey("HideDrug")) { rec.Add("HideDrug", 0); }
            if (!rec.ContainsKey("HidePatient")) { rec.Add("HidePatient", 0); }
            if (!rec.ContainsKey("Ccy")) { rec.Add("Ccy", 0.8); }

            // LoadData returns a fresh MwpData when the model has no MwPharm block, so mex is
            // never null here, but Patient may be, hence the ?. calls.
            MwpData mex = LoadData(model);
            try
            {
                // Any exception from FixSequenceDST is discarded, and the record is filled from
                // the patient data as it stands.
                mex.Patient?.FixSequenceDST(model);
            }
            catch { }

            // Ages are in weeks. Age runs from the birth date to now, and MedAge runs from the
            // birth date to the treatment start date. Each is null when a date it needs is
            // missing.
            DateTime? hbd = rec["BirthDate"] != null ? DateExt.FromISO(rec["BirthDate"], false) : null;
            DateTime? hsd = mex.Patient?.Hsd;
            DateTime? hed = mex.Patient?.Hed;
            double? hage = hbd != null ? Sysatro.Edsim.PatLib.Patient.CalcAge(hbd.Value, DateTime.Now, DateExt.EDateDiffUnit.Weeks) : null;
            double? hagem = hbd != null && hsd != null ? Sysatro.Edsim.PatLib.Patient.CalcAge(hbd.Value, hsd.Value, DateExt.EDateDiffUnit.Weeks) : null;

            // RF is stored times 100, so a factor of 0.8 becomes 80.
            double bm = model.FindObject<TPatient>("P", true).RF.Value * 100;
            rec.Add("RF", bm);
            rec.Add("Age", hage);
            rec.Add("MedAge", hagem);
            rec.Add("StartDate", DateExt.ToISO(hsd, false));
            rec.Add("StopDate", DateExt.ToISO(hed, false));
            rec.Add("Entries", CountEntries(model));
            rec.Add("Dose", TotalDose(model));

            // The date columns end up as integers parsed from their string form. A string with any
            // non-digit character makes int.Parse throw a FormatException.
            rec["BirthDate"] = rec["BirthDate"] != null ? int.Parse((string)rec["BirthDate"]) : null;
            rec["StartDate"] = rec["StartDate"] != null ? int.Parse((string)rec["StartDate"]) : null;
            rec["StopDate"] = rec["StopDate"] != null ? int.Parse((string)rec["StopDate"]) : null;

            // The unboxing cast requires Sex to hold an int. Codes other than 0 and 1 become "?",
            // and Race follows the same scheme.
            switch ((int)rec["Sex"])
            {
                case 0: rec["Sex"] = "M"; break;
                case 1: rec["Sex"] = "F"; break;
                default: rec["Sex"] = "?"; break;
            }

            switch ((int)rec["Race"])
            {
                case 0: rec["Race"] = "W"; break;
                case 1: rec["Race"] = "B"; break;
                case 2: rec["Race"] = "A"; break;
                default: rec["Race"] = "?"; break;
            }
        }

        /// <summary>
        /// Returns the MwpData deserialized from the MwPharm XML, or a new empty instance when the
        /// key is absent.
        /// </summary>
        public static MwpData LoadData(TWorkModel model)
        {
            return model.AppXML.ContainsKey("MwPharm") ?
                  XmlTools.DeSerialize<MwpData>(model.AppXML["MwPharm"]) : new MwpData();
        }
        /// <summary>
        /// Serializes the data and then overwrites the MwPharm entry or adds it, so the model keeps
        /// exactly one such entry.
        /// </summary>
        public static void SaveData(TWorkModel model, MwpData data)
        {
            string xml = XmlTools.Serialize(data, false);
            if (model.AppXML.ContainsKey("MwPharm"))
            {
                model.AppXML["MwPharm"] = xml;
            }
            else
            {
                model.AppXML.Add("MwPharm", xml);
            }
        }
        /// <summary>
        /// Returns 0.0 when compartment C01 is not found or has no substance.
        /// </summary>
        private static double GetC01MW(TWorkModel mod)
        {
            TObject comp01 = mod.FindObject<TCompartment>("C01", true);
            return comp01 == null || comp01.Substance == null ? 0.0D : comp01.Substance.MolWeight;
        }
        /// <summary>
        /// Returns null when the model has no PK object, so callers can tell a missing count apart
        /// from a count of 0.
        /// </summary>
        private static double? GetNcomp(TWorkModel mod)
        {
            TPolyMon pk = mod.FindObject<TPolyMon>("PK", true);
            return pk == null ? (double?)null : pk.Ncomp.Value;
        }
        /// <summary>
        /// Known routes come first in the fixed order IV, PO, IM, PD, HD, followed by the rest in
        /// dictionary order. For example, objects X, PO and IV give "iv", "po", "x" with lcase on.
        /// Each known key is removed once it is added, so it is not listed twice.
        /// </summary>
        public static List<string> ListEventObjects(TWorkModel model, bool lcase = true, bool onlyInputs = false)
        {
            List<string> roas = new List<string>();
            Dictionary<string, TObject> dictionary = model.Objects
                .Where(d => IsEventObject(model, d.Value, onlyInputs))
                .ToDictionary(d => d.Key, d => d.Value);
            if (dictionary.ContainsKey("IV")) { roas.Add("IV"); dictionary.Remove("IV"); }
            if (dictionary.ContainsKey("PO")) { roas.Add("PO"); dictionary.Remove("PO"); }
            if (dictionary.ContainsKey("IM")) { roas.Add("IM"); dictionary.Remove("IM"); }
            if (dictionary.ContainsKey("PD")) { roas.Add("PD"); dictionary.Remove("PD"); }
            if (dictionary.ContainsKey("HD")) { roas.Add("HD"); dictionary.Remove("HD"); }
            foreach (TObject obj in dictionary.Values) { roas.Add(obj.Name); }
            if (lcase) { roas = roas.ConvertAll(s => s.ToLower()); }
            return roas;
        }
        /// <summary>
        /// An object counts only if it has events and, when onlyInputs is set, is a TInput. It is
        /// excluded when a link feeds it from a TInput, or from a TInpSync while the object is an
        /// interactant.
        /// </summary>
        private static bool IsEventObject(TWorkModel model, TObject obj, bool onlyInputs)
        {
            if (!obj.hasEvents) { return false; }
            if (onlyInputs && !(obj is TInput)) { return false; }
            if (model.Links.Any(lnk => lnk.target == obj && lnk.source is TInput)) { return false; }
            if (model.Links.Any(lnk => lnk.target == obj && lnk.source is TInpSync && obj.Interactant)) { return false; }
            return true;
        }
        /// <summary>
        /// The entry count is the number of times listed by TimeLine.ListTimes for the model.
        /// </summary>
        private static int CountEntries(TWorkModel model)
        {
            return TimeLine.ListTimes(model, false).Count;
        }
        /// <summary>
        /// The total is the sum of Eval over matching events, and it is 0 when there are none.
        /// </summary>
        private static double TotalDose(TWorkModel model)
        {
            // Only dose starts of inputs count toward the total dose.
            return model.Events.Where(evt => evt.Object is TInput && (evt.Type == EventType.On || evt.Type == EventType.RunOn))
                .Sum(evt => evt.Eval);
        }
        /// <summary>
        /// PatNUM and PatName are replaced by their hash. The chained assignment sets every other
        /// identifying column to null.
        /// </summary>
        public static void AnonymizeData(TRecord rec)
        {
            rec["PatNUM"] = Encryption.CalculateS64Hash((string)rec["PatNUM"]);
            rec["PatName"] = Encryption.CalculateS64Hash((string)rec["PatName"]);
            rec["Address"] = rec["ZipCode"] = rec["City"] = rec["Doctor"] = rec["Physician"] = rec["Ward"] = rec["RoomNUM"] = null;
        }
        /// <summary>
        /// Mirrors the record version on the MwpData patient, which must be present for the
        /// assignments to run.
        /// </summary>
        public static void AnonymizeData(MwpData mwp)
        {
            mwp.Patient.Num = Encryption.CalculateS64Hash(mwp.Patient.Num);
            mwp.Patient.Name = Encryption.CalculateS64Hash(mwp.Patient.Name);
            mwp.Patient.Address = mwp.Patient.Zip = mwp.Patient.City = mwp.Patient.Doctor = mwp.Patient.Physician = mwp.Patient.Ward = mwp.Patient.Room = null;
        }
        /// <summary>
        /// Writes four note lines into C01, joined with CRLF: model description, PubMed id, drug
        /// description and ATC code. A null record leaves its lines empty. The id gets a "#"
        /// prefix, so "123" becomes "#123", while an id that already starts with "#" is kept.
        /// </summary>
        public static void SyncMetaData(TWorkModel model, TRecord mrec, TRecord drec)
        {
            TCompartment comp01 = model.FindObject<TCompartment>("C01", true);
            if (comp01 != null)
            {
                string notes1 = mrec == null ? "" : ((string)mrec["ModelDesc"]);
                string notes2 = mrec == null ? "" : ((string)mrec["PubMedID"]);
                string notes3 = drec == null ? "" : ((string)drec["DrugDesc"]);
                string notes4 = drec == null ? "" : ((string)drec["ATCode"]);
                if (!string.IsNullOrEmpty(notes2) && !notes2.StartsWith("#"))
                {
                    notes2 = "#" + notes2;
                }
                comp01.Notes = notes1 + "\r\n" + notes2 + "\r\n" + notes3 + "\r\n" + notes4;
            }

            // Ncomp is truncated to an int and is 0 when there is no PK object. With a drug
            // record, the drug names come from it and the model name comes from mrec. Without one,
            // Name is reset to NameLOC. The data is then saved back.
            MwpData mex = LoadData(model);
            if (mex != null)
            {
                double? ncomp = GetNcomp(model);
                mex.Drug.Ncomp = ncomp == null ? 0 : (int)(double)ncomp;
                if (drec != null)
                {
                    mex.Drug.Name = (string)drec["DrugName"];
                    mex.Drug.NameLOC = (string)drec["DrugName"];
                    mex.Drug.NameMOD = (string)mrec["ModelName"];
                }
                else
                {
                    mex.Drug.Name = mex.Drug.NameLOC;
                }

            }
            SaveData(model, mex);
        }

        /// <summary>
        /// Resets the end time to 0 and upgrades the model through its MwPharm data. It then links
        /// clearance parameters to P.LF, fills empty aliases and points integrators at a sole
        /// input. Finally it applies corrections selected by the stored model name.
        /// </summary>
        public static void PatchModel(TWorkModel model)
        {
            model.Sys.Tend.UnitValue = 0;

            MwpData mex = LoadData(model);
            if (mex != null)
            {
                mex.UpgradeModel(model);
            }

            // Only one of ME.k or ME.CL gets the P.LF covariate, and ME.k wins when it qualifies.
            // A parameter that is read-only or already has a covariate is left alone. NL.Vmax is
            // linked whatever its ReadOnly flag.
            if (model.Parameters.ContainsKey("ME.k") && !model.Parameters["ME.k"].ReadOnly
                && model.Parameters["ME.k"].CovarSymbol == null)
            {
                model.Parameters["ME.k"].CovarSymbol = model.Variables["P.LF"];
            }
            else if (model.Parameters.ContainsKey("ME.CL") && !model.Parameters["ME.CL"].ReadOnly
                && model.Parameters["ME.CL"].CovarSymbol == null)
            {
                model.Parameters["ME.CL"].CovarSymbol = model.Variables["P.LF"];
            }

            if (model.Parameters.ContainsKey("NL.Vmax")
                && model.Parameters["NL.Vmax"].CovarSymbol == null)
            {
                model.Parameters["NL.Vmax"].CovarSymbol = model.Variables["P.LF"];
            }

            // Lookup by full name ignores case. An alias is written only where the parameter's
            // alias is empty, so existing aliases survive.
            Dictionary<string, string> alias = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"ME.k", "kelm"},
                {"ME.CL", "CLm"},
                {"NL.Km", "Km"},
                {"NL.Vmax", "Vmax"},
                {"RE.k", "kelr"},
                {"RE.CL", "fr"},
                {"C01.V", "V1"},
                {"C02.kxy", "k12"},
                {"C02.CL", "CL12"},
                {"C02.kyx", "k21"},
                {"C02.V", "V2"},
                {"C03.kxy", "k13"},
                {"C03.CL", "CL13"},
                {"C03.kyx", "k31"},
                {"C03.V", "V3"},
                {"PO.k", "ka_po"},
                {"PO.F", "F_po"},
                {"PO.t0", "Tlag_po"},
                {"IM.k","ka_im"},
                {"IM.F", "F_im"},
                {"IM.t0", "Tlag_im"},
                {"P.Fd", "fd"},
                {"C01.fu", "fu"},
                {"HD.Eec", "Eec"},
                {"M.fm", "fm"},
                {"C01.C0", "C(0)"},
                {"PO.D0", "D(0)_po"},
                {"IM.D0", "D(0)_im"},
                {"W.GammaSD","GammaSD"},
                {"W.WeightTH","T½weigh"},
                {"SD.Sd0","S0"},
                {"SD.Sd1","S1"},
                {"SD.Sd2","S2"},
                {"SD.Sd3","S3"},
            };
            foreach (TParameter key in model.Parameters.Values)
            {
                if (key.Alias == "" && alias.ContainsKey(key.FullName))
                {
                    key.Alias = alias[key.FullName];
                }
            }

            // PatchAlias skips the change when another symbol already uses that alias.
            PatchAlias(model, "C01.C", "Conc");
            PatchAlias(model, "C01.Cu", "Cfree");

            // Aliases are derived from short names only when exactly one integrator exists,
            // because a second one would produce the same short names. Variables starting with
            // "AVE" are skipped.
            if (InstanceCount<TIntegrator>(model, true) == 1)
            {
                foreach (TVariable variable in model.FindObject<TIntegrator>(null, true).Variables.Values)
                {
                    if (!variable.Name.StartsWith("AVE"))
                    {
                        PatchAlias(model, variable.FullName, variable.Name);
                    }
                }
            }

            if (InstanceCount<TReference>(model, true) == 1)
            {
                foreach (TVariable variable in model.FindObject<TReference>(null, true).Variables.Values)
                {
                    PatchAlias(model, variable.FullName, variable.Name);
                }
            }

            // When the model has exactly one input, every integrator gets that input as its event
            // object.
            List<TInput> inputs = model.Objects.Values
                .Where(obj => obj is TInput).Select(obj => obj as TInput).ToList();
            if (inputs.Count == 1)
            {
                foreach (TIntegrator integrator in model.Objects.Values
                    .Where(obj => obj is TIntegrator).Select(obj => obj as TIntegrator).ToList())
                {
                    integrator.EventObject = inputs[0];
                }
            }

            //lithium:
            if (mex.Drug.NameMOD.Contains("lithium"))
            {
                if (mex.Drug.MW == 73.890)
                {
                    mex.Drug.MW = 36.945;
                }

                foreach (TObject obj in model.Objects.Values)
                {
                    if (obj.Substance != null && obj.Substance.MolWeight == 73.890)
                    {
                        obj.Substance = new TSubstance(obj.Substance.Name, 36.945);
                        TCompartment comp = obj as TCompartment;
                        if (comp != null && comp.C.Unit.IsMolar)
                        {
                            foreach (TObservation observ in comp.C.Observations)
                            {
                                observ.Value = observ.Value / 2;
                            }
                        }
                    }
                }
            }

            //lithium: correction to model and rounding to model adjustment
            if (mex.Drug.NameMOD == "lithium" && mex.Drug.Ncomp == 1 && mex.Drug.Gmax == 1.6)
            {
                mex.Drug.Gmax = 0;
            }

            //phenytoin: correction to model
            if (mex.Drug.NameMOD == "phenytoin" && mex.Drug.Ncomp == 1)
            {
                // Individual and population Vmax are checked separately. Each is replaced,
                // together with its spread, only when it still holds exactly 31.82, so running the
                // patch twice changes nothing more.
                if (model.Parameters["NL.Vmax"].UnitValue == 31.82)
                {
                    model.Parameters["NL.Vmax"].UnitValue = 17.2;
                    model.Parameters["NL.Vmax"].UnitSdev = 3.5;
                }
                if (model.Parameters["NL.Vmax"].UnitPopValue == 31.82)
                {
                    model.Parameters["NL.Vmax"].UnitPopValue = 17.2;
                    model.Parameters["NL.Vmax"].UnitPopSdev = 3.5;
                }
            }

            //mycophenolic: correction to model
            if (mex.Drug.NameMOD == "mycophenolic_mmf" || mex.Drug.NameMOD == "mycophenolic_mps")
            {
                TReference reference = model.FindObject<TReference>("R01", false);
                if (reference != null)
                {
                    // Each reference value is replaced only on an exact match, and a mass target
                    // of 1 becomes 4.
                    if (reference.Min.UnitValue == 2.979) { reference.Min.UnitValue = 2.2; }
                    if (reference.Ave.UnitValue == 5.499) { reference.Ave.UnitValue = 4.1; }
                    if (reference.Max.UnitValue == 1000) { reference.Max.UnitValue = 15; }
                    if ((int)reference.MTarget.Value == 1) { reference.MTarget.Value = 4; }
                }
                if (mex.Drug.NameMOD == "mycophenolic_mmf")
                {
                    // Only the mmf variant changes weights here, and input objects keep their
                    // substance.
                    foreach (TObject obj in model.Objects.Values.Where(item => !(item is TInput)))
                    {
                        if (obj.Substance != null && obj.Substance.MolWeight == 433.500)
                        {
                            obj.Substance = new TSubstance(obj.Substance.Name, 320.300);
                        }
                    }
                }
            }

            //fluclo_wilkes: correccion a modelo
            if (mex.Drug.NameMOD.StartsWith("fluclo_wilkes"))
            {
                TElimination te = model.FindObject<TElimination>("TE", false);
                if (te != null)
                {
                    // Any model name starting with "fluclo_wilkes" gets the TE clearance label
                    // set, provided TE exists.
                    te.CL.Label = "XREG";
                }
            }

            // Names and age notes alternate, so the note for the name at index i sits at i + 1.
            // For example, "#vancomycin_child_C2" at index 34 gives "@AGE:2-12".
            string[] revisions = new string[]
            {
                "#gentamicin_adult_C1", "@AGE:18-999",
                "#gentamicin_child_10_16y_C1", "@AGE:10-16",
                "#gentamicin_child_5_10y_C1", "@AGE:5-10",
                "#gentamicin_child_1_5y_C1", "@AGE:1-5",
                "#gentamicin_child_6_12m_C1", "@AGE:0.5-1",
                "#gentamicin_child_1_6m_C1", "@AGE:0.083333-0.5",
                "#gentamicin_neonate_0.5_1m_C1", "@AGE:0.041666-0.083333",
                "#gentamicin_neonate_0_0.5m_C1", "@AGE:0-0.041666",
                "#tobramycin_adult_C1", "@AGE:18-999",
                "#tobramycin_child_10_16y_C1", "@AGE:10-16",
                "#tobramycin_child_5_10y_C1", "@AGE:5-10",
                "#tobramycin_child_1_5y_C1", "@AGE:1-5",
                "#tobramycin_child_6_12m_C1", "@AGE:0.5-1",
                "#tobramycin_child_1_6m_C1", "@AGE:0.083333-0.5",
                "#tobramycin_neonate_0.5_1m_C1", "@AGE:0.041666-0.083333",
                "#tobramycin_neonate_0_0.5m_C1", "@AGE:0-0.041666",
                "#vancomycin_adult_C2", "@AGE:18-999",
                "#vancomycin_child_C2", "@AGE:2-12",
                "#vancomycin_neonate_0.5_1m_C2", "@AGE:0.041666-0.083333",
                "#vancomycin_neonate_0_0.5m_C1", "@AGE:0-0.041666"
            };
            int index = Array.IndexOf(revisions, mex.Drug.NameMOD);
            if (index > -1)
            {
                string notes = revisions[index + 1];
                TPolyMon pk = model.FindObject<TPolyMon>("PK", false);
                if (pk != null)
                {
                    // The note is set when Notes is null and appended on a new line when no "@AGE"
                    // text is present. Otherwise nothing changes, so repeated patching does not
                    // duplicate it.
                    if (pk.Notes == null)
                    {
                        pk.Notes = notes;
                    }
                    else if (!pk.Notes.Contains("@AGE"))
                    {
                        pk.Notes += Environment.NewLine + notes;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first symbol whose full name matches. It sets the alias only when that symbol
        /// has none and no symbol at all, itself included, already uses the alias.
        /// </summary>
        private static void PatchAlias(TWorkModel model, string name, string alias)
        {
            TSymbol symbol = model.Symbols.Values
                .Where(s => s.FullName == name).FirstOrDefault();
            TSymbol used = model.Symbols.Values
                .Where(s => s.Alias == alias).FirstOrDefault();
            if (symbol != null && symbol.Alias == "" && used == null)
            {
                symbol.Alias = alias;
            }
        }

        /// <summary>
        /// With inherited true, subclasses of T are counted too. With false, only objects whose
        /// exact type is T are counted.
        /// </summary>
        private static int InstanceCount<T>(TWorkModel model, bool inherited = true)
        {
            return inherited ? model.Objects.Values.Where(obj => obj is T).Count()
                             : model.Objects.Values.Where(obj => obj.GetType() == typeof(T)).Count();
        }
    
        /// <summary>
        /// True only for objects that are neither the system nor external weighting, whose
        /// substance is not fixed and has a weight of exactly 1. A null substance gives false,
        /// since null never equals 1.
        /// </summary>
        internal static bool HasDefaultMolWeight(TObject obj) {
            if (obj is TSystem) { return false; }

            if (obj is TExtWeighting) { return false; }

            if (obj.FixedSubstance == false && obj.Substance?.MolWeight == 1)
            {
                return true;
            }

            return false;
        }
    }

}
