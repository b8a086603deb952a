/*
 * Exports a set of patient work models to an Excel workbook with the sheets Index, Data, Parm,
 * Para and an optional Logs sheet. Export first builds every model and collects each symbol and
 * fitted parameter across all models. SyncHis then copies each variable's last observation into
 * its value, and SyncUnits moves each model's symbols to the unit of the first symbol of that full
 * name. Column layouts are built per sheet and written as two header rows, with data from row 3
 * filled in one pass over the patients per sheet. Patients whose "MwPharm" record is missing, or
 * lacks Patient or Drug, are skipped on every sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.MwpLib;
using Sysatro.Edsim.XmlLib;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace DatMan
{
    public static class ExportXls
    {
        /// <summary>
        /// msg may be null, which leaves the Logs sheet unfilled. progress is invoked with no null
        /// check, even in the sync helpers, so callers must supply it whenever patients is
        /// non-empty.
        /// </summary>
        public static void Export(string file, Dictionary<string, TWorkModel> patients, List<String> msg, ProgressProc progress)
        {
            // An empty dictionary returns before the workbook object is created, so nothing is
            // saved.
            if (patients.Count == 0) return;
            var xl = new Excel(file, true, false);
            var sh0 = xl.Use("Index", false, false);
            var sh1 = xl.Use("Data", false, false);
            var sh2 = xl.Use("Parm", false, false);
            var sh3 = xl.Use("Para", false, false);
            var sh4 = xl.Use("Logs", false, false);

            // The keys ignore case, which lets later lookups such as cols["term"] find the column
            // registered under "Term". cols feeds Index, cols1 Data, cols2 Parm and cols3 Para.
            var cols = new Dictionary<string, TXLColumn>(StringComparer.InvariantCultureIgnoreCase);
            var cols1 = new Dictionary<string, TXLColumn>(StringComparer.InvariantCultureIgnoreCase);
            var cols2 = new Dictionary<string, TXLColumn>(StringComparer.InvariantCultureIgnoreCase);
            var cols3 = new Dictionary<string, TXLColumn>(StringComparer.InvariantCultureIgnoreCase);

            // syms holds the union of all models' symbols by full name, and the first model to
            // supply a name wins. cops holds every parameter marked Fitted in any model; each one
            // becomes an extra Parm column.
            var syms = new Dictionary<string, TSymbol>(StringComparer.InvariantCultureIgnoreCase);
            var cops = new Dictionary<string, TParameter>(StringComparer.InvariantCultureIgnoreCase);

            // Messages start on row 2 under a header row and are numbered from 1, so msg[0] lands
            // in row 2 with No = 1.
            if (msg != null)
            {
                sh4.Cells[1, 1].Value = "No"; sh4.Column(1).Width = 5;
                sh4.Cells[1, 2].Value = "Message"; sh4.Column(2).Width = 80;

                for (int i = 0; i < msg.Count; i++)
                {
                    sh4.Cells[i + 2, 1].Value = i + 1;
                    sh4.Cells[i + 2, 2].Value = msg[i];
                }
            }

            // m0 is the first model in dictionary order. Its "P" object supplies the units of the
            // patient columns, and its TPolyMon object, if any, fixes the Para columns for every
            // patient. sym0 is dereferenced later without a null check.
            var m0 = patients.Values.FirstOrDefault();
            var sym0 = m0.FindObject<BPatient>("P", false);
            var poly0 = m0.Objects.Values.FirstOrDefault(obj => obj is TPolyMon) as TPolyMon;

            foreach (var p in patients.Values)
            {
                TModel m = p;
                // Each model is built before its Symbols are read, so the collected symbols
                // reflect the built model. DoEvents keeps the window responsive during this loop.
                m.Build(true);

                Application.DoEvents();

                foreach (var sym in m.Symbols.Values)
                {
                    if (!syms.ContainsKey(sym.FullName)) syms.Add(sym.FullName, sym);

                    if (sym is TParameter)
                    {
                        var sym1 = sym as TParameter;
                        if (sym1 != null && sym1.Fitted && !cops.ContainsKey(sym1.FullName))
                        {
                            cops.Add(sym1.FullName, sym1);
                        }
                    }
                }
            }

            // SyncUnits must run after syms is complete. It looks up every model symbol by full
            // name with the indexer, so a name absent from syms would throw.
            SyncHis(patients, progress);
            SyncUnits(syms, patients, progress);

            var cs = new string[] { "ID", "Name", "Sex", "Dob", "Age", "Term", "Bh", "Bw", "Ccr", "Ccy", "CLcr", "RF", "LF", "CO", "RFunc", "Race", "Address", "Zip", "City", "Doctor", "Physician", "Ward", "Room", "Patho" };
            // The fixed Index columns are numbered from 1 in array order, so "ID" is column 1 and
            // "Patho" is column 24. Their Symbol is null.
            for (int i = 0; i < cs.Length; i++) cols.Add(cs[i], new TXLColumn(sh0, null, cs[i], cs[i], null, i + 1));

            cs = new string[] { "ID", "Date", "Time", "Roa", "Value", "Unit", "No", "Tint", "Tdur", "Conc", "Bw", "Ccr", "Ccy", "CLcr", "RF", "LF", "CO" };
            for (int i = 0; i < cs.Length; i++) cols1.Add(cs[i], new TXLColumn(sh1, null, cs[i], cs[i], null, i + 1));

            cs = new string[] { "ID", "Drug", "Model" };
            for (int i = 0; i < cs.Length; i++) cols2.Add(cs[i], new TXLColumn(sh2, null, cs[i], cs[i], null, i + 1));

            for (int i = 0; i < cops.Count; i++)
            {
                var cop = cops.Values.ElementAt(i);
                // Fitted parameters follow the three fixed Parm columns, so the first one gets
                // position 4. The header shows the alias when it is non-empty, otherwise the full
                // name, and the unit row shows the parameter's unit.
                var col = new TXLColumn(sh2, null, cop.FullName, string.IsNullOrEmpty(cop.Alias) ? cop.FullName: cop.Alias, cop.Unit.Name, i + cs.Length + 1);
                cols2.Add(cop.FullName, col);
            }

            // cs still holds ID, Drug and Model, so Para starts with the same three columns as
            // Parm.
            for (int i = 0; i < cs.Length; i++) cols3.Add(cs[i], new TXLColumn(sh3, null, cs[i], cs[i], null, i + 1));

            // Para parameter columns come only from the first model's TPolyMon and use the short
            // Name as header. Without one, Para has just the three fixed columns.
            if (poly0 != null)
            {
                for (int i = 0; i < poly0.Parameters.Count; i++)
                {
                    var cop = poly0.Parameters.Values.ElementAt(i);
                    var col = new TXLColumn(sh3, null, cop.FullName, cop.Name, cop.Unit.Name, i + cs.Length + 1);
                    cols3.Add(cop.FullName, col);
                }
            }

            // The unit cells of the Index columns come from sym0's symbols, looked up by short
            // name. A missing name throws KeyNotFoundException.
            cols["term"].Unit = sym0.Symbols["Term"].Unit.Name;
            cols["bh"].Unit = sym0.Symbols["Bh"].Unit.Name;
            cols["bw"].Unit = sym0.Symbols["Bw"].Unit.Name;
            cols["ccr"].Unit = sym0.Symbols["Ccr"].Unit.Name;
            cols["ccy"].Unit = sym0.Symbols["Ccy"].Unit.Name;
            cols["clcr"].Unit = sym0.Symbols["CLcr"].Unit.Name;
            cols["rf"].Unit = sym0.Symbols["RF"].Unit.Name;
            cols["lf"].Unit = sym0.Symbols["LF"].Unit.Name;
            cols["co"].Unit = sym0.Symbols["CO"].Unit.Name;
            cols["age"].Unit = sym0.Symbols["Age"].Unit.Name;

            // Tint and Tdur both take the unit of m0's Sys.Tsim, and Conc takes the unit of symbol
            // "C01.C".
            cols1["tint"].Unit = m0.Sys.Tsim.Unit.Name;
            cols1["tdur"].Unit = m0.Sys.Tsim.Unit.Name;
            cols1["conc"].Unit = m0.Symbols["C01.C"].Unit.Name;
            cols1["bw"].Unit = sym0.Symbols["Bw"].Unit.Name;
            cols1["ccr"].Unit = sym0.Symbols["Ccr"].Unit.Name;
            cols1["ccy"].Unit = sym0.Symbols["Ccy"].Unit.Name;
            cols1["clcr"].Unit = sym0.Symbols["CLcr"].Unit.Name;
            cols1["rf"].Unit = sym0.Symbols["RF"].Unit.Name;
            cols1["lf"].Unit = sym0.Symbols["LF"].Unit.Name;
            cols1["co"].Unit = sym0.Symbols["CO"].Unit.Name;

            int j0 = 1;

            // 利用可能な Observation

            foreach (var p in patients.Values)
            {
                // The percentage uses integer division. With 4 patients the calls report 25, 50,
                // 75 and 100; with 3 they report 33, 66 and 100.
                progress.Invoke("Building covariate list ..", j0++ * 100 / patients.Count);

                // The selected variables are Lab-labelled ones other than Ccy and CLcr, which
                // already have fixed Data columns, plus variables named Factor on XObserved
                // objects.
                var vars = p.Variables.Values.Where(v => 
                    (v.Label == "Lab" && v.Name != "Ccy" && v.Name != "CLcr") || 
                    (v.Name == "Factor" && v.Object is XObserved)).ToList();

                foreach (var v in vars)
                {
                    // The key is the lower-cased alias cut before the first '#', so alias "Alb#2"
                    // becomes key "alb". An empty alias falls back to the full name.
                    string c = v.Alias.ToLower();
                    string u = v.Unit.Name;
                    if (c.Contains('#')) c = c.Split('#')[0];
                    if (c == "") c = v.FullName;
                    // The first variable seen for a key defines the column, and later patients
                    // reuse it. New columns go after the 17 fixed ones, so the first gets position
                    // 18. The header keeps the full alias, including any '#' part.
                    if (!cols1.ContainsKey(c))
                    {
                        cols1.Add(c, new TXLColumn(sh1, v, c, v.Alias == "" ? v.FullName : v.Alias, u, cols1.Count + 1));
                    }
                }
            }

            // Row 1 of each sheet holds column names and row 2 holds units, which is why the data
            // loops start at j = 3.
            foreach (var col in cols.Values)
            {
                col.Write(1, col.Name);
                col.Write(2, col.Unit);
            }

            foreach (var col in cols1.Values)
            {
                col.Write(1, col.Name);
                col.Write(2, col.Unit);
            }

            foreach (var col in cols2.Values)
            {
                col.Write(1, col.Name);
                col.Write(2, col.Unit);
            }

            foreach (var col in cols3.Values)
            {
                col.Write(1, col.Name);
                col.Write(2, col.Unit);
            }

            // j only advances when a patient row is written, so skipped patients leave no blank
            // rows.
            int n = 1, j = 3;

            // Patient 情報

            foreach (TWorkModel p in patients.Values)
            {
                progress.Invoke("Writing index sheet ..", n++ * 100 / patients.Count);

                if (p.AppXML.ContainsKey("MwPharm"))
                {
                    var item = XmlTools.DeSerialize<MwpData>(p.AppXML["MwPharm"]);

                    if (item.Patient == null || item.Drug == null)
                    {
                        continue;
                    }

                    // The casts truncate the symbol values. Sex 0 is written as "M" and any other
                    // value as "F". Race 0 is "W", 1 is "B", and any other value is "A".
                    int sex = (int)p.Symbols["P.Sex"].Value;
                    int race = (int)p.Symbols["P.Race"].Value;

                    cols["id"].Write(j, item.Patient.Num);
                    cols["name"].Write(j, item.Patient.Name);
                    cols["sex"].Write(j, sex == 0 ? "M" : "F");
                    // Dob is given the current culture's short date pattern as its format.
                    cols["dob"].Write(j, item.Patient.Dob, System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern);
                    cols["age"].Write(j, p.Symbols["P.Age"].UnitValue, "0.00");
                    cols["term"].Write(j, p.Symbols["P.Term"].UnitValue);
                    cols["bh"].Write(j, p.Symbols["P.Bh"].UnitValue);
                    cols["bw"].Write(j, p.Symbols["P.Bw"].UnitValue);
                    cols["ccr"].Write(j, p.Symbols["P.Ccr"].UnitValue);
                    cols["ccy"].Write(j, p.Symbols["P.Ccy"].UnitValue);
                    cols["clcr"].Write(j, p.Symbols["P.CLcr"].UnitValue);
                    cols["rf"].Write(j, p.Symbols["P.RF"].UnitValue);
                    cols["lf"].Write(j, p.Symbols["P.LF"].UnitValue);
                    cols["co"].Write(j, p.Symbols["P.CO"].UnitValue, "0.000");
                    cols["rfunc"].Write(j, p.Symbols["P.RFunc"].UnitValue);
                    cols["race"].Write(j, race == 0 ? "W" : race == 1 ? "B" : "A");
                    cols["address"].Write(j, item.Patient.Address);
                    cols["zip"].Write(j, item.Patient.Zip);
                    cols["city"].Write(j, item.Patient.City);
                    cols["doctor"].Write(j, item.Patient.Doctor);
                    cols["physician"].Write(j, item.Patient.Physician);
                    cols["ward"].Write(j, item.Patient.Ward);
                    cols["room"].Write(j, item.Patient.Room);
                    cols["patho"].Write(j, item.Patient.Patho);

                    foreach (var col in cols.Values)
                    {
                        if (col.Symbol != null)
                        {
                            var name = col.Symbol.FullName;
                            if (p.Variables.ContainsKey(name)) col.Write(j, p.Variables[name].UnitValue);
                        }
                    }

                    j++;
                }
            }

            // 投与記録

            n = 1; j = 3;

            // The Data sheet gets one row per time-line entry, and rows run on continuously across
            // patients.
            foreach (TWorkModel p in patients.Values)
            {
                progress.Invoke("Writing data sheet ..", n++ * 100 / patients.Count);

                if (p.AppXML.ContainsKey("MwPharm"))
                {
                    var item = XmlTools.DeSerialize<MwpData>(p.AppXML["MwPharm"]);

                    if (item.Patient == null || item.Drug == null)
                    {
                        continue;
                    }

                    foreach (TimeLine entry in TimeLine.ListTimes(p, false))
                    {
                        // entry.Time is in hours from Hsd. With Hsd at 08:00 and Time 26, the row
                        // shows the next day's date at 10:00.
                        var date = item.Patient.Hsd.AddHours(entry.Time);

                        cols1["id"].Write(j, item.Patient.Num);
                        cols1["date"].Write(j, date.Date, System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern);
                        // The time is written as a fraction of a day, so 10:00 becomes 10 / 24 ≈
                        // 0.4167 and displays as 10:00 under the "HH:mm" format.
                        cols1["time"].Write(j, date.TimeOfDay.TotalHours / 24, "HH:mm");

                        if (entry.Event != null)
                        {
                            // The unit comes from the first non-hidden event constant. At least
                            // one is required, or ToArray()[0] throws.
                            var cons = entry.Event.Object.EvtConstants.Where(c => c.Value.Hidden == false).ToArray()[0].Value;

                            cols1["roa"].Write(j, entry.Event.Object.Name.ToLower());
                            cols1["unit"].Write(j, cons.Unit.Name);
                            // Zero counts, intervals and durations are passed as null instead of
                            // 0.
                            cols1["no"].Write(j, entry.Event.Nevt == 0 ? null : (object)entry.Event.Nevt);
                            cols1["tint"].Write(j, entry.Event.Tint == 0 ? null : (object)entry.Event.Tint);
                            cols1["tdur"].Write(j, entry.Event.Tdur == 0 ? null : (object)entry.Event.Tdur);
                            // Eval is read between SetEvent(..., true) and the closing
                            // GetEvent(..., true). The value cell depends on this order of calls.
                            entry.Event.Object.SetEvent(entry.Event, true);
                            entry.Event.Object.GetEvent(entry.Event, false);
                            cols1["value"].Write(j, entry.Event.Eval);
                            if (entry.Event.Exclude) cols1["value"].Exclude(j);
                            entry.Event.Object.GetEvent(entry.Event, true);

                            cols1["roa"].Cell(j).Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                        }

                        // Each measurement is written only when the entry carries it, and its
                        // Exclude flag marks the cell.
                        if (entry.Conc != null)
                        {
                            cols1["conc"].Write(j, entry.Conc.UnitValue);
                            if (entry.Conc.Exclude) cols1["conc"].Exclude(j);
                        }

                        if (entry.Bw != null)
                        {
                            cols1["bw"].Write(j, entry.Bw.UnitValue);
                            if (entry.Bw.Exclude) cols1["bw"].Exclude(j);
                        }

                        if (entry.Ccr != null)
                        {
                            cols1["ccr"].Write(j, entry.Ccr.UnitValue);
                            if (entry.Ccr.Exclude) cols1["ccr"].Exclude(j);
                        }

                        if (entry.Ccy != null)
                        {
                            cols1["ccy"].Write(j, entry.Ccy.UnitValue);
                            if (entry.Ccy.Exclude) cols1["ccy"].Exclude(j);
                        }

                        if (entry.CLcr != null)
                        {
                            cols1["clcr"].Write(j, entry.CLcr.UnitValue);
                            if (entry.CLcr.Exclude) cols1["clcr"].Exclude(j);
                        }

                        if (entry.RF != null)
                        {
                            cols1["rf"].Write(j, entry.RF.UnitValue);
                            if (entry.RF.Exclude) cols1["rf"].Exclude(j);
                        }

                        if (entry.LF != null)
                        {
                            cols1["lf"].Write(j, entry.LF.UnitValue);
                            if (entry.LF.Exclude) cols1["lf"].Exclude(j);
                        }

                        if (entry.CO != null)
                        {
                            cols1["co"].Write(j, entry.CO.UnitValue);
                            if (entry.CO.Exclude) cols1["co"].Exclude(j);
                        }

                        // Observed covariates are written only when a Data column with that key
                        // was created in the covariate pass. Others are dropped.
                        foreach (var cov in entry.ObsCov)
                        {
                            if (cols1.ContainsKey(cov.Key))
                            {
                                cols1[cov.Key].Write(j, cov.Value.UnitValue);
                                if (cov.Value.Exclude) cols1[cov.Key].Exclude(j);
                            }
                        }
                        j++;
                    }
                }
            }

            // 母集団薬物動態パラメータ

            n = 1; j = 3;

            // Parm and Para share the row counter, so a patient sits on the same row in both
            // sheets.
            foreach (TWorkModel p in patients.Values)
            {
                progress.Invoke("Writing parameter sheets ..", n++ * 100 / patients.Count);

                if (p.AppXML.ContainsKey("MwPharm"))
                {
                    var item = XmlTools.DeSerialize<MwpData>(p.AppXML["MwPharm"]);

                    if (item.Patient == null || item.Drug == null)
                    {
                        continue;
                    }

                    // 固定効果

                    cols2["id"].Write(j, item.Patient.Num);
                    cols3["id"].Write(j, item.Patient.Num);
                    cols2["drug"].Write(j, item.Drug.Name);
                    cols3["drug"].Write(j, item.Drug.Name);
                    cols2["model"].Write(j, item.Drug.NameMOD);
                    cols3["model"].Write(j, item.Drug.NameMOD);

                    // Columns are matched to this patient's parameters by ID. A patient lacking a
                    // parameter leaves that cell empty.
                    foreach (var col in cols2.Values)
                    {
                        if (p.Parameters.ContainsKey(col.ID))
                        {
                            var par = p.Parameters[col.ID];
                            col.Write(j, par.UnitValue);
                        }
                    }

                    // 変量効果

                    var poly = p.Objects.Values.FirstOrDefault(obj => obj is TPolyMon) as TPolyMon;

                    if (poly != null)
                    {
                        foreach (var col in cols3.Values)
                        {
                            if (p.Parameters.ContainsKey(col.ID))
                            {
                                var par = p.Parameters[col.ID];
                                double? val = p.Parameters[col.ID].UnitValue;
                                // Compartment-numbered parameters above Ncomp are written as null.
                                // With Ncomp 2, V2 is written but V3, V4, CL13, CL14, Thalf_03 and
                                // Thalf_04 are blanked. Any other Ncomp value writes every
                                // parameter.
                                if (poly.Ncomp.Value == 1)
                                {
                                    if (par.Name == "V2" || par.Name == "V3" || par.Name == "V4") val = null;
                                    if (par.Name == "CL12" || par.Name == "CL13" || par.Name == "CL14") val = null;
                                    if (par.Name == "Thalf_02" || par.Name == "Thalf_03" || par.Name == "Thalf_04") val = null;
                                }
                                if (poly.Ncomp.Value == 2)
                                {
                                    if (par.Name == "V3" || par.Name == "V4") val = null;
                                    if (par.Name == "CL13" || par.Name == "CL14") val = null;
                                    if (par.Name == "Thalf_03" || par.Name == "Thalf_04") val = null;
                                }
                                if (poly.Ncomp.Value == 3)
                                {
                                    if (par.Name == "V4") val = null;
                                    if (par.Name == "CL14") val = null;
                                    if (par.Name == "Thalf_04") val = null;
                                }
                                col.Write(j, val);
                            }
                        }
                    }
                    j++;
                }
            }

            // Each of these sheets has at least its two header rows, so Dimension is set. Logs is
            // left out and keeps the widths set when it was filled.
            sh0.Cells[1, 1, sh0.Dimension.Rows, sh0.Dimension.Columns].AutoFitColumns();
            sh1.Cells[1, 1, sh1.Dimension.Rows, sh1.Dimension.Columns].AutoFitColumns();
            sh2.Cells[1, 1, sh2.Dimension.Rows, sh2.Dimension.Columns].AutoFitColumns();
            sh3.Cells[1, 1, sh3.Dimension.Rows, sh3.Dimension.Columns].AutoFitColumns();

            // The workbook is saved once, after every sheet is filled.
            xl.Save();
        }

        /// <summary>
        /// For each variable that has observations, the value is set to the last observation's
        /// UnitValue. Variables with no observations keep their value.
        /// </summary>
        static void SyncHis(Dictionary<string, TWorkModel> models, ProgressProc progress)
        {
            int j0 = 1;

            foreach (var model in models.Values)
            {
                progress.Invoke("Syncing medication history ..", j0++ * 100 / models.Count);

                foreach (var v in model.Variables.Values)
                {
                    var obs = v.Observations.LastOrDefault();
                    if (obs != null)
                    {
                        v.UnitValue = obs.UnitValue;
                    }
                }
            }
        }
        /// <summary>
        /// Symbols whose unit name differs from the reference symbol in symbols get a new TUnit
        /// built from the reference unit. If the first model's P.Bw is in kg and another's is in g,
        /// the latter gets a new kg unit, so no two models hold the same TUnit instance.
        /// </summary>
        static void SyncUnits(Dictionary<string, TSymbol> symbols, Dictionary<string, TWorkModel> models, ProgressProc progress)
        {
            int j0 = 1;

            foreach (var model in models.Values)
            {
                progress.Invoke("Syncing units ..", j0++ * 100 / models.Count);

                foreach (var item in model.Symbols.Values)
                {
                    var s = symbols[item.FullName];

                    if (item.Unit.Name != s.Unit.Name)
                    {
                        item.Unit = new TUnit(s.Unit);
                    }    
                }
            }
        }
    }
}
