/*
 * Keeps the MwPharm plugin's drug, model and diagram records and its patient status sheet in step
 * with the database and the worksheet cells. Drug and model edits copy cell values into a TRecord,
 * save it through dbMwPharm.Store, keep the returned record and ID in SearchState, and refresh the
 * matching list. Importing a model reads an EDX file and adds default MwPharm data when it has
 * none. It reuses a stored diagram when the same compressed XML already exists. On the status
 * sheet, StatusInit must bind the named ranges first; edits then go through StatusChange, which
 * syncs paired fields before CalcStatus reads the sheet into a Patient, computes, writes results
 * back and fills the reference plot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.DatLib;
using Sysatro.Edsim.MwpLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PatLib;
using Patient = Sysatro.Edsim.PatLib.Patient;
using Sysatro.Edsim.XmlLib;
using Sysatro.Edsim.PluLib;
using Sysatro.Dialogs;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModWrk;
using System.IO;

using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Charts;
namespace Sysatro.Edsim.PlugIns {
    public partial class MwPharm : PlugInGear {

        #region Drugs ....................................................................

        /// <summary>
        /// Saves the drug fields from the sheet; Insert drops DrugID so the database assigns one,
        /// and Update needs a selected drug.
        /// </summary>
        void UpdateDrug(EStoreMode mode, bool warn = true) {
            // An update with no selected drug (ID 0) has no row to target, so nothing is stored or
            // relisted.
            if (mode == EStoreMode.Update && SearchState.drugID == 0) return;

            //Undefined parameters are not inserted of updated!! This ensures NULL pattern for undefined fields. 
            TRecord lstReq;
            // LastModified is set on every save, so any update also refreshes the timestamp.
            TRecord lstNew = new TRecord() {
                { "DrugID", SearchState.drugID },
                { "DrugName", txtDrugName.Value },
                { "ATCode", txtDrugATC.Value },
                { "DrugDesc", txtDrugDesc.Value },
                { "LastModified", DateExt.ToISO(DateTime.Now, false) }
            };
            lstReq = lstNew;
            // lstReq and lstNew are the same object, so this Remove also takes DrugID out of
            // lstNew.
            if (mode == EStoreMode.Insert) lstReq.Remove("DrugID");

            // Store returns the saved record, including any generated DrugID, or null on failure;
            // the returned record replaces the search state so later edits address the same row.
            lstReq = dbMwPharm.Store("Drug", lstReq, "DrugID", mode);
            if (lstReq != null) {
                SearchState.drugREC = lstReq;
                SearchState.drugID = lstReq["DrugID"].Convert<int>(0);
                if (warn) DBUpdateInsertMessage("Drug", lstReq["DrugName"]);
            }
            else DBErrorMessage();
            // The drug list is refreshed whether the store succeeded or failed.
            ListDrugs(true);
        }

        /// <summary>
        /// Marks the selected model as the drug's default by updating only DrugID and DefModelID on
        /// the Drug row; both a drug and a model must be selected.
        /// </summary>
        void DefaultModel(bool warn = true) {
            if (SearchState.drugID == 0 || SearchState.modelID == 0) return;

            //Undefined parameters are not inserted of updated!! This ensures NULL pattern for undefined fields. 
            TRecord lstNew, lstReq;
            lstNew = new TRecord() {
                { "DrugID", SearchState.drugID },
                { "DefModelID", SearchState.modelID },
            };
            lstReq = lstNew;
            // With only two fields sent, the other Drug columns are not part of this update; the
            // returned row replaces drugREC.
            lstReq = dbMwPharm.Store("Drug", lstReq, null, EStoreMode.Update);
            if (lstReq != null) {
                SearchState.drugREC = lstReq;
                if (warn) {
                    string msg = "Model <{0}> is now the default model for drug <{1}>.";
                    msg = String.Format(msg, txtModelName.Text, txtDrugName.Text);
                    MsgBox.Show(form, msg, "Default Model", MessageBoxButtons.OK);
                }
            }
            else DBErrorMessage();
        }

        #endregion

        #region Models ...................................................................

        /// <summary>
        /// Deletes the selected model after an optional confirmation and clears any active case
        /// that was built on it.
        /// </summary>
        void DeleteModel(bool warn = true) {
            TRecord lstModel = SearchState.modelREC;
            if (lstModel == null) return;

            if (warn) {
                string s = "This will delete all associated cases as well!";
                // Declining the confirmation leaves the model and all state untouched.
                if (!DBDeleteMessage("Model", lstModel["ModelName"], null, s)) return;
            }

            dbMwPharm.Delete("Model", lstModel);

            // The active case is cleared only when a patient is active and the deleted model is
            // the active one; drug, model and case IDs and the cached diagram and model XML are
            // reset together so nothing refers to the removed model.
            if (ActiveState.patID != 0 && SearchState.modelID == ActiveState.modID) {
                ActiveState.caseREC = null;
                ActiveState.drugID = ActiveState.modID = ActiveState.caseID = 0;
                ActiveState.diaXML = null;
                ActiveState.modXML = null;
                ListCases(true);
            }

            // The search selection is cleared before relisting so the list does not reselect the
            // deleted model.
            SearchState.modelREC = null;
            SearchState.modelID = 0;
            ListModels(true);
        }

        /// <summary>
        /// Updates only PubMedID and ModelDesc of the selected model; the name, population XML and
        /// diagram link stay as stored.
        /// </summary>
        void UpdateModel(bool warn = true) {
            if (SearchState.modelID == 0) return;

            //Undefined parameters are not inserted of updated!! This ensures NULL pattern for undefined fields. 
            TRecord lstNew, lstReq;
            // ModelID identifies the row; no key column is passed to Store here, unlike the insert
            // path.
            lstNew = new TRecord() {
                { "ModelID", SearchState.modelID },
                { "PubMedID", txtModelPMID.Value },
                { "ModelDesc", txtModelDesc.Value }
            };
            lstReq = lstNew;
            lstReq = dbMwPharm.Store("Model", lstReq, null, EStoreMode.Update);

            if (lstReq != null) {
                SearchState.modelREC = lstReq;
                if (warn) DBUpdateInsertMessage("Model", lstReq["ModelName"]);
            }
            else DBErrorMessage();
            ListModels(true);
        }

        /// <summary>
        /// Imports a model from an EDX file chosen by the user; nothing happens if the dialog is
        /// cancelled.
        /// </summary>
        void InsertModel(bool warn = true) {
            string strFile = "";
            // The dialog opens in the Models\EDX\MwPharm folder under the application's startup
            // path.
            string strPath = Application.StartupPath + @"\Models\EDX\MwPharm";
            string strFilt = "Edsim EDX File (*.edx)|*.edx";
            if (FileBox.OpenFile(ref strFile, strPath, "edx", strFilt)) {
                // The file name without extension becomes the model name, e.g. "Gentamicin.edx"
                // gives "Gentamicin".
                string modName = Path.GetFileNameWithoutExtension(strFile);

                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(strFile);
                // Only the Edsim/TWorkModel node is kept as the model's population XML; the
                // Diagram node is handled separately below.
                string OuterXML = xDoc.SelectSingleNode("Edsim/TWorkModel").OuterXml;
                TWorkModel workModel = TWorkModel.CreateFromXMLString(OuterXML);

                /// Add standard MwPharm Model XML if not present
                if (!workModel.AppXML.ContainsKey("MwPharm")) {
                    // Without an MwPharm entry, serialized default MwpData is added and the XML is
                    // regenerated; a file that already has one keeps its original XML text.
                    workModel.AppXML.Add("MwPharm", XmlTools.Serialize(new MwpData()));
                    OuterXML = workModel.GetXML();
                }

                // The diagram is compressed before lookup and storage, so FindDiagram and
                // StoreDiagram both work on compressed text.
                string diaXML = Compress.Zip(xDoc.SelectSingleNode("Edsim/Diagram").OuterXml);
                // Reuses an identical stored diagram and inserts a new one only when no match is
                // found, so models sharing a diagram point to one row.
                int refDiaID = FindDiagram(diaXML);
                if (refDiaID == 0) refDiaID = StoreDiagram(diaXML);

                //Undefined parameters are not inserted of updated!! This ensures NULL pattern for undefined fields. 
                TRecord lstNew, lstReq;
                lstNew = new TRecord() {
                    { "ModelName", modName },
                    { "RefDrugID", SearchState.drugID },
                    { "PubMedID", txtModelPMID.Value },
                    { "ModelDesc", txtModelDesc.Value },
                    { "PopulationXML", OuterXML },
                    { "RefModDiaID", refDiaID }
                };
                lstReq = lstNew;

                // Auto mode with ModelID as key, with the new ID read back from the returned
                // record into SearchState.
                lstReq = dbMwPharm.Store("Model", lstReq, "ModelID", EStoreMode.Auto);
                if (lstReq != null) {
                    SearchState.modelREC = lstReq;
                    SearchState.modelID = lstReq["ModelID"].Convert<int>(0);
                    if (warn) DBUpdateInsertMessage("Model", lstReq["ModelName"]);
                }
                else DBErrorMessage();
                ListModels(true);
            }
        }

        /// <summary>
        /// Returns the decompressed diagram XML for a DiagramID, or null when no row or no
        /// DiagramXML value is found.
        /// </summary>
        string LoadDiagram(int diagramID) {
            TRecord lstNew, lstReq;
            lstNew = new TRecord() {
                { "DiagramID", diagramID },
            };
            lstReq = lstNew;

            lstReq = dbMwPharm.Select("Diagram", lstReq);
            if (lstReq == null || lstReq["DiagramXML"] == null) return null;
            string diaXML = lstReq["DiagramXML"].Convert<string>("");
            return Sysatro.Edsim.DatLib.Compress.UnZip(diaXML);
        }

        /// <summary>
        /// Inserts a compressed diagram with its MD5 hash and returns the new DiagramID.
        /// </summary>
        int StoreDiagram(string diaXML) {
            // The hash is taken over the compressed string, the same input FindDiagram hashes, so
            // lookups match stored rows.
            string hashCode = Encryption.CalculateMD5Hash(diaXML);
            TRecord lstNew, lstReq;
            lstNew = new TRecord() {
                { "HashCode", hashCode },
                { "DiagramXML", diaXML }
            };
            lstReq = lstNew;

            lstReq = dbMwPharm.Store("Diagram", lstReq, "DiagramID", EStoreMode.Insert);
            return (int)lstReq["DiagramID"];
        }

        /// <summary>
        /// Returns the ID of a stored diagram whose compressed XML equals diaXML, or 0 if none
        /// does.
        /// </summary>
        int FindDiagram(string diaXML) {
            int diagramID = 0;
            string hashCode = Encryption.CalculateMD5Hash(diaXML);
            TRecord lstNew, lstReq;
            lstNew = new TRecord() {
                { "HashCode", hashCode },
            };
            lstReq = lstNew;
            // Rows are first narrowed by hash, then compared in full below, so two different
            // diagrams with equal hashes are never confused.
            List<TRecord> lstRecs = dbMwPharm.List("Diagram", lstReq);
            if (lstRecs != null) {
                foreach (var diaREQ in lstRecs) {
                    string zipXML = diaREQ["DiagramXML"].Convert<string>("");
                    // If several rows match, the last one in the list wins.
                    if (diaXML == zipXML) diagramID = (int)diaREQ["DiagramID"];
                }
            }
            return diagramID;
        }


        #endregion

        #region Cases ....................................................................
        /// <summary>
        /// Shows the active case in the case list, widening the search by the case's date if the
        /// current list does not select it.
        /// </summary>
        void ActiveCase() {
            //Try route
            ListCases(true);
            // ListIndex -1 means the refreshed list selected nothing, so the date filter is
            // switched on with the active case's CaseDate and the list is rebuilt.
            if (lstCase.ListIndex == -1) {
                //Redo search
                chxCaseDate.Checked = true;
                filCaseDate.Value = ActiveState.caseREC["CaseDate"].ToString();
                ListCases(false);
            }
        }

        #endregion

        #region Case List Filters ........................................................
        /// <summary>
        /// Keeps a filter checkbox consistent with its text and refreshes the list that filter
        /// applies to.
        /// </summary>
        void ToggleCaseFilterState(ShapeCheckBox checkBox) {
            if (checkBox == chxDrugName) {
                // A name filter cannot be switched on while its text is empty.
                if (chxDrugName.Checked && filDrugName.Text == "") chxDrugName.Checked = false;
                ListDrugs(false);
            }
            else if (checkBox == chxModelName) {
                if (chxModelName.Checked && filModelName.Text == "") chxModelName.Checked = false;
                ListModels(false);
            }
            else if (checkBox == chxCaseDate) {
                // The case date and case drug filters are exclusive: switching one on unchecks and
                // empties the other, and it stays on only if its own text is not empty.
                if (chxCaseDate.Checked) {
                    chxCaseDrug.Checked = false;
                    filCaseDrug.Value = null;
                    if (filCaseDate.Text == "") chxCaseDate.Checked = false;
                }
                ListCases(false);
            }
            else if (checkBox == chxCaseDrug) {
                if (chxCaseDrug.Checked) {
                    chxCaseDate.Checked = false;
                    filCaseDate.Value = null;
                    if (filCaseDrug.Text == "") chxCaseDrug.Checked = false;
                }
                ListCases(false);
            }
        }

        /// <summary>
        /// Handles typed filter text: adds wildcards, ticks the matching checkbox when text is
        /// present, and routes it through ToggleCaseFilterState.
        /// </summary>
        void ToggleCaseFilterText(IRange range) {
            //Add Wildcard
            if (range.Text != "" && !range.Text.Contains("%")) {
                // Ranges whose defined name contains "Drug" get a trailing % only ("amox" gives
                // "amox%"); others get % on both sides ("amox" gives "%amox%"). Text that already
                // holds a % is left as typed.
                if (range.Name.Name.Contains("Drug")) range.Value = range.Value + "%";
                else range.Value = "%" + range.Value + "%";
            }

            if (range.Address == filDrugName.Address) {
                chxDrugName.Checked = range.Text != "";
                ToggleCaseFilterState(chxDrugName);
            }
            else if (range.Address == filModelName.Address) {
                chxModelName.Checked = range.Text != "";
                ToggleCaseFilterState(chxModelName);
            }
            else if (range.Address == filCaseDate.Address) {
                chxCaseDate.Checked = range.Text != "";
                ToggleCaseFilterState(chxCaseDate);
            }
            else if (range.Address == filCaseDrug.Address) {
                chxCaseDrug.Checked = range.Text != "";
                ToggleCaseFilterState(chxCaseDrug);
            }
        }
        #endregion

        #region Local Status .............................................................
        /// <summary>
        /// Binds the status sheet's named ranges and shapes to fields; it must run before any other
        /// status method reads them.
        /// </summary>
        void StatusInit() {
            chtStatus = wsStatus.Shapes["chtStatus"].Chart;
            rngPatJ1Fields = wsStatus.Range["rngPatJ1Fields"];
            rngPatJ1Labels = wsStatus.Range["rngPatJ1Labels"];
            rngPatJ2Fields = wsStatus.Range["rngPatJ2Fields"];
            rngPatJ2Labels = wsStatus.Range["rngPatJ2Labels"];
            rngPatCLcr = wsStatus.Range["rngPatCLcr"];
            rngPatBox = wsStatus.Range["rngPatBox"];
            // The reference plot range is on the wsBar sheet, not on wsStatus.
            rngRefPlot = wsBar.Range["rngRefPlot"];

            txtPatBw = wsStatus.Range["txtPatBw"];
            txtPatBh = wsStatus.Range["txtPatBh"];
            txtPatSex2 = wsStatus.Range["txtPatSex2"];
            txtPatRace = wsStatus.Range["txtPatRace"];
            txtPatRFuncW = wsStatus.Range["txtPatRFuncW"];
            txtPatKChild = wsStatus.Range["txtPatKChild"];
            txtPatRFunc = wsStatus.Range["txtPatRFunc"];
            txtPatCcr1 = wsStatus.Range["txtPatCcr1"];
            txtPatCcr0 = wsStatus.Range["txtPatCcr0"];
            txtPatCcr1A = wsStatus.Range["txtPatCcr1A"];
            txtPatCcr0A = wsStatus.Range["txtPatCcr0A"];
            txtPatDt = wsStatus.Range["txtPatDt"];
            txtPatPatho = wsStatus.Range["txtPatPatho"];
            txtPatLF = wsStatus.Range["txtPatLF"];
            txtPatCLcr = wsStatus.Range["txtPatCLcr"];
            txtPatCLcrN = wsStatus.Range["txtPatCLcrN"];
            txtPatBsa = wsStatus.Range["txtPatBsa"];
            txtPatLbm = wsStatus.Range["txtPatLbm"];
            txtPatLbmc = wsStatus.Range["txtPatLbmc"];
            txtPatFfm = wsStatus.Range["txtPatFfm"];
            txtPatBmi = wsStatus.Range["txtPatBmi"];

            txtPatModel = wsStatus.Range["txtPatModel"];
            txtPatCase = wsStatus.Range["txtPatCase"];

            txtPatFe = wsStatus.Range["txtPatFe"];
            txtPatCL = wsStatus.Range["txtPatCL"];

            txtPatV = wsStatus.Range["txtPatV"];
            txtPatV1 = wsStatus.Range["txtPatV1"];
            txtPatThalf = wsStatus.Range["txtPatThalf"];

            labPatCcr1 = wsStatus.Range["labPatCcr1"];
            butStatusPop = wsStatus.Shapes["butStatusPop"];

            //Drop lists
            SpecialCells.AddListbox(txtPatSex2, Sex.Values.ToList(), "");
            SpecialCells.AddListbox(txtPatRace, Race.Values.ToList(), "");
            SpecialCells.AddListbox(txtPatRFuncW, RFuncW.Values.ToList(), "");

            //Disable chart title
            chtStatus.HasTitle = false;
            IPoints points = chtStatus.SeriesCollection[0].Points;
            // Every point of the first chart series is drawn half transparent.
            for (int i = 0; i < points.Count; i++) points[i].Format.Fill.Transparency = 0.5;
        }

        /// <summary>
        /// Refreshes the status sheet on entry: renal-function list, a full recalculation, focus on
        /// body weight and the patient box; it always returns true.
        /// </summary>
        bool StatusUpdate() {
            //Stop recalc (visualization only)
            UpdateWindow(wsStatus);

            //Update renal function list
            UpdateRFuncList();

            //Calculate rest conditions
            CalcStatus();

            //Select Field
            txtPatBw.Select();
            WritePatientBox();

            return true;
        }

        /// <summary>
        /// Runs the action for a clicked status button by shape name; any other shape only
        /// refreshes the patient box.
        /// </summary>
        void StatusAction(IShape shape) {
            switch (shape.Name) {
                case "butStatusPop":
                    ResetToPopulation();
                    break;
                case "butStatusReport":
                    PrintReport();
                    break;
                default:
                    break;
            }

            WritePatientBox();
        }

        /// <summary>
        /// Reacts to an edited status cell: highlights user-set fields, syncs paired fields, then
        /// recalculates everything from the sheet.
        /// </summary>
        void StatusChange(IRange range) {
            // A cell without a defined name matches no case and goes straight to the
            // recalculation.
            string rangeName = range.Name == null ? "" : range.Name.Name;
            switch (rangeName) {
                case "txtPatBw":
                case "txtPatBh":
                    MarkField(range);
                    break;
                case "txtPatCcr1":
                case "txtPatCcr0":
                case "txtPatCcr1A":
                case "txtPatCcr0A":
                    // Ccr fields are highlighted first so SyncCcr copies the highlight style to
                    // the paired field.
                    MarkField(range);
                    SyncCcr(range);
                    break;
                case "txtPatCLcr":
                case "txtPatCLcrA":
                case "txtPatCLcrN":
                    SyncCLcr(range);
                    break;
                case "txtPatSex2":
                    SyncSex(range);
                    PatDefs();
                    break;
                case "txtPatRFunc":
                    UpdateRFuncFields();
                    break;
                // A pathology edit only refreshes the patient box and skips the recalculation.
                case "txtPatPatho":
                    WritePatientBox();
                    return;
            }

            CalcStatus();
            WritePatientBox();
        }

        /// <summary>
        /// Applies the highlight style to mark a user-entered value, or with reset the plain input
        /// style; both are looked up by name in the plugin workbook.
        /// </summary>
        void MarkField(IRange field, bool reset = false) {
            if (reset) field.Style = wbPlugin.Styles["mwpInput"];
            else field.Style = wbPlugin.Styles["mwpHighlight"]; //Highlight
        }

        /// <summary>
        /// Copies the sex value between txtPatSex and txtPatSex2; any field other than txtPatSex is
        /// treated as the source for txtPatSex.
        /// </summary>
        void SyncSex(IRange field) {
            if (field.Address == txtPatSex.Address) {
                txtPatSex2.Value = field.Value;
            }
            else {
                txtPatSex.Value = field.Value;
            }
        }

        /// <summary>
        /// Keeps each Ccr field and its A counterpart equal in value and style using the factor f.
        /// </summary>
        void SyncCcr(IRange field) {
            double Ccr = field.Value.Convert<double>(0);
            double f = 0.11312;

            if (field.Address == txtPatCcr1.Address) {
                // Forward conversion is Ccr * f / 10, e.g. 100 gives 100 * 0.11312 / 10 = 1.1312;
                // the reverse branches divide by f and multiply by 10, turning 1.1312 back into
                // 100.
                txtPatCcr1A.Value = Ccr * f / 10;
                txtPatCcr1A.Style = txtPatCcr1.Style;
            }
            else if(field.Address == txtPatCcr0.Address) {
                txtPatCcr0A.Value = Ccr * f / 10;
                txtPatCcr0A.Style = txtPatCcr0.Style;
            }
            else if (field.Address == txtPatCcr1A.Address) {
                txtPatCcr1.Value = Ccr / f * 10;
                txtPatCcr1.Style = txtPatCcr1A.Style;
            }
            else if (field.Address == txtPatCcr0A.Address) {
                txtPatCcr0.Value = Ccr / f * 10;
                txtPatCcr0.Style = txtPatCcr0A.Style;
            }
        }

        /// <summary>
        /// Converts between the typed clearance and its 1.73-normalized form using the body surface
        /// area in txtPatBsa.
        /// </summary>
        void SyncCLcr(IRange field) {
            double CLcr = field.Value.Convert<double>(0);
            double Asa = txtPatBsa.Value.Convert<double>(0);

            // For CLcr 100 and Bsa 2.0 the normalized value is 100 * 1.73 / 2.0 = 86.5; any field
            // other than txtPatCLcr, not only txtPatCLcrN, is treated as the normalized value.
            if (field.Address == txtPatCLcr.Address) {
                //Type > N-adjusted
                txtPatCLcrN.Value = CLcr * 1.73 / Asa;
            }
            else {
                //N-adjusted > type
                txtPatCLcr.Value = CLcr * Asa / 1.73;
            }
        }

        /// <summary>
        /// A fresh Patient is filled from the sheet, computed, written back and used for the
        /// reference plot, in that order, so the sheet and plot always show the same calculation.
        /// </summary>
        void CalcStatus() {
            Patient pat = new Patient(true);
            ReadStatus(pat);
            WriteStatus(pat);
            PlotReferences(pat);
        }

        /// <summary>
        /// Fills pat from the sheet, using Patient.Standard values as defaults, then calls
        /// Calculate.
        /// </summary>
        void ReadStatus(Patient pat) {
            Patient def = Patient.Standard;
            double g = 0.11312;
            // VF always comes from the standard patient and is never read from the sheet.
            pat.VF = def.VF;

            // The sheet shows LF and Bh times 100, so each default is given in sheet scale and the
            // read value is divided back, e.g. 80 gives 0.8 and 175 gives 1.75.
            pat.LF = txtPatLF.Value.Convert<double>(def.LF * 100) / 100;
            pat.Age = CalcAge();
            pat.Fd = ReadFd();
            pat.Bw = txtPatBw.Value.Convert<double>(def.Bw);
            pat.Bh = txtPatBh.Value.Convert<double>(def.Bh * 100) / 100;
            pat.KChild = txtPatKChild.Value.Convert<double>(def.KChild);
            pat.dt = txtPatDt.Value.Convert<double>(def.dt);
            // Ccr cells hold values in sheet units, so they are multiplied by g; the default
            // def.Ccr1 / g is in sheet units too, making the result def.Ccr1.
            pat.Ccr1 = txtPatCcr1.Value.Convert<double>(def.Ccr1 / g) * g;
            pat.Ccr0 = txtPatCcr0.Value.Convert<double>(def.Ccr0 / g) * g;
            // First requires the cell text to equal one of the dictionary values; text outside the
            // drop-list values makes First throw.
            pat.Sex = Sex.First(dict => dict.Value == txtPatSex2.Text).Key;
            pat.Race = Race.First(dict => dict.Value == txtPatRace.Text).Key;
            pat.RFuncW = RFuncW.First(dict => dict.Value == txtPatRFuncW.Text).Key;
            pat.RFunc = RFunc.First(dict => dict.Value == txtPatRFunc.Text).Key;
            pat.Calculate();

            if (pat.RFunc == Patient.ERFunc.USER) {
                // For the user-defined function the typed clearance field overrides the computed
                // CLcr. The field holds mL/min for the patient's size, so it is converted back to
                // the model unit by * 60 / 1000 / Bsa. Example: 100 mL/min at Bsa 2.0 gives 100 *
                // 60 / 1000 / 2.0 = 3.0. This must run after Calculate, since Bsa is only known
                // then.
                pat.CLcr = txtPatCLcr.Value.Convert<double>(def.CLcr * 1000 / 60 * pat.Bsa) * 60 / 1000 / pat.Bsa;
            }
        }

        /// <summary>
        /// Writes pat's inputs back in sheet scale together with the derived measures, then
        /// rebuilds the paired fields from them.
        /// </summary>
        void WriteStatus(Patient pat) {
            double f = 0.11312;

            txtPatBw.Value = pat.Bw;
            // Inverse of the read scaling, e.g. Bh 1.75 is shown as 175.
            txtPatBh.Value = pat.Bh * 100;
            txtPatKChild.Value = pat.KChild;
            txtPatDt.Value = pat.dt;
            txtPatCcr1.Value = pat.Ccr1 / f;
            txtPatCcr0.Value = pat.Ccr0 / f;
            txtPatLF.Value = pat.LF * 100;
            txtPatSex2.Value = Sex[pat.Sex];
            txtPatRace.Value = Race[pat.Race];
            txtPatRFuncW.Value = RFuncW[pat.RFuncW];
            txtPatRFunc.Value = RFunc[pat.RFunc];
            txtPatBsa.Value = pat.Bsa;
            txtPatLbm.Value = pat.Lbm;
            txtPatLbmc.Value = pat.Lbmc;
            txtPatFfm.Value = pat.Ffm;
            txtPatBmi.Value = pat.Bmi;
            // Inverse of the USER-branch conversion in ReadStatus, e.g. 3.0 * 1000 / 60 * 2.0 =
            // 100.
            txtPatCLcr.Value = pat.CLcr * 1000 / 60 * pat.Bsa;
            //Write Derived from individual field synch routines
            SyncSex(txtPatSex2);
            // These syncs run after Bsa and CLcr are written, because SyncCLcr reads txtPatBsa and
            // the Ccr syncs convert the freshly written values.
            SyncCcr(txtPatCcr1);
            SyncCcr(txtPatCcr0);
            SyncCLcr(txtPatCLcr);

            WritePatientBox();
        }

        /// <summary>
        /// Returns the UnitValue of Fd from the TPatient object named "P" in the loaded model, or 0
        /// when there is no model or no such object.
        /// </summary>
        double ReadFd() {
            double val = 0;
            if (model != null) {
                TPatient p = model.FindObject<TPatient>("P", false);
                if (p != null) val = p.Fd.UnitValue;
            }
            return val;
        }

        /// <summary>
        /// Fills the reference plot's first column with clearance values in the same sheet scale as
        /// txtPatCLcr: the patient, the patient with default Ccr, the standard patient, then one
        /// row per age.
        /// </summary>
        void PlotReferences(Patient pat) {
            Patient def = Patient.Standard;
            // The standard reference keeps the patient's renal-function choices and KChild so only
            // the demographics differ.
            def.RFunc = pat.RFunc;
            def.RFuncW = pat.RFuncW;
            def.KChild = pat.KChild;
            def.Calculate();

            //Same demographics, standard Ccr
            Patient def1 = pat.Clone();
            Patient def2 = pat.Clone();
            // DefCcr for the patient's age, sex and race is scaled by 0.11312 to match how
            // ReadStatus stores Ccr values.
            def1.Ccr1 = def2.Ccr1 = Patient.DefCcr(pat.Age, pat.Sex, pat.Race) * 0.11312;
            def1.Ccr0 = def2.Ccr0 = Patient.DefCcr(pat.Age, pat.Sex, pat.Race) * 0.11312;
            // Only def1 is calculated here; def2 is recalculated inside the loop for each age.
            def1.Calculate();

            //Reference row 1
            rngRefPlot.Cells[0, 0].Value = pat.CLcr * pat.Bsa * 1000 / 60;

            //Reference row 2
            rngRefPlot.Cells[1, 0].Value = def1.CLcr * def1.Bsa * 1000 / 60;
            //Reference row 3
            rngRefPlot.Cells[2, 0].Value = def.CLcr * def.Bsa * 1000 / 60;

            //Default rows
            int[] ages = new int[] { 20, 30, 40, 50, 60, 70, 80, 90 };
            // Eight rows for ages 20 to 90 in steps of 10 fill rows 3 to 10; def2 is reused, so
            // fields not reset below keep the patient's values.
            for (int i = 0; i < ages.Length; i++) {
                def2.Age = ages[i];
                def2.Bh = Patient.DefBh(def2.Age);
                def2.Bw = Patient.DefBw(def2.Bh, def2.Sex);
                // Height, weight and Ccr are recomputed from each age in order, since weight
                // depends on height and Ccr on age.
                def2.Ccr1 = def2.Ccr0 = Patient.DefCcr(def2.Age, def2.Sex, def2.Race) * 0.11312;
                def2.Calculate();
                // Row index 3 + i places age 20 in row 3, directly after the three reference rows.
                rngRefPlot.Cells[3 + i, 0].Value = def2.CLcr * def2.Bsa * 1000 / 60;
            }
        }
        #endregion

    }
}
