using System;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.DatLib;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.MwpLib;
using Sysatro.Edsim.XmlLib;

namespace Sysatro.Edsim.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        #region CaseBuilder

        private void CaseInit()
        {
            rngCaseFields = wsCase.Range["rngCaseFields"];
            rngCaseDrugFields = wsCase.Range["rngCaseDrugFields"];
            rngCaseModelFields = wsCase.Range["rngCaseModelFields"];
            rngCaseCaseFields = wsCase.Range["rngCaseCaseFields"];

            shpDrug = wsCase.Shapes["lstDrug"];
            shpModel = wsCase.Shapes["lstModel"];
            shpCase = wsCase.Shapes["lstCase"];
            lstDrug = shpDrug.ControlFormat;
            lstModel = shpModel.ControlFormat;
            lstCase = shpCase.ControlFormat;

            chxDrugName = new ShapeCheckBox(wsCase.Shapes["chxDrugName"], null);
            chxModelName = new ShapeCheckBox(wsCase.Shapes["chxModelName"], null);
            chxCaseDate = new ShapeCheckBox(wsCase.Shapes["chxCaseDate"], null);
            chxCaseDrug = new ShapeCheckBox(wsCase.Shapes["chxCaseDrug"], null);

            filDrugName = wsCase.Range["filDrugName"];
            filModelName = wsCase.Range["filModelName"];
            filCaseDate = wsCase.Range["filCaseDate"];
            filCaseDrug = wsCase.Range["filCaseDrug"];

            txtDrugName = wsCase.Range["txtDrugName"];
            txtDrugATC = wsCase.Range["txtDrugATC"];
            txtDrugDesc = wsCase.Range["txtDrugDesc"];
            txtModelName = wsCase.Range["txtModelName"];
            txtModelPMID = wsCase.Range["txtModelPMID"];
            txtModelDesc = wsCase.Range["txtModelDesc"];
            txtCaseDrug = wsCase.Range["txtCaseDrug"];
            txtCaseModel = wsCase.Range["txtCaseModel"];
            txtCaseDesc = wsCase.Range["txtCaseDesc"];

            butDrugDelete = wsCase.Shapes["butDrugDelete"];
            butDrugUpdate = wsCase.Shapes["butDrugUpdate"];
            butDrugInsert = wsCase.Shapes["butDrugInsert"];

            butModelDelete = wsCase.Shapes["butModelDelete"];
            butModelDefault = wsCase.Shapes["butModelDefault"];
            butModelUpdate = wsCase.Shapes["butModelUpdate"];
            butModelInsert = wsCase.Shapes["butModelInsert"];

            butCaseDelete = wsCase.Shapes["butCaseDelete"];
            butCaseActive = wsCase.Shapes["butCaseActive"];
            butCaseUpdate = wsCase.Shapes["butCaseUpdate"];
            butCaseLoad = wsCase.Shapes["butCaseLoad"];
            butCaseInsert = wsCase.Shapes["butCaseInsert"];
            butCaseCopy = wsCase.Shapes["butCaseCopy"];

            // Initialize list boxes
            shpDrug.TextFrame.Characters.Font.Name = "Consolas";
            shpDrug.TextFrame.Characters.Font.Size = 10;
            shpModel.TextFrame.Characters.Font.Name = "Consolas";
            shpModel.TextFrame.Characters.Font.Size = 10;
            shpCase.TextFrame.Characters.Font.Name = "Consolas";
            shpCase.TextFrame.Characters.Font.Size = 10;

            ResetCaseScreen();
        }

        /// <summary>
        /// Refreshes the case builder window
        /// </summary>
        private bool CaseUpdate()
        {
            UpdateWindow(wsCase);

            ResetCaseScreen();
            ListCases(false);
            ListDrugs(false);
            txtCaseDesc.Select();
            UpdateCaseGUI();

            // The screen still opens without a patient. Only a status warning shows, and the case
            // list stays empty.
            if (ActiveState.patID == 0)
            {
                pman.DoStatus("WARNING: You must insert new or load an existing patient for building a case.");
            }

            return true;
        }

        private void CaseAction(IShape shape)
        {
            switch (shape.Name)
            {

                // Drug
                case "butDrugDelete": DeleteDrug(true); break;
                case "butDrugUpdate": UpdateDrug(EStoreMode.Update, true); break;
                case "butDrugInsert": UpdateDrug(EStoreMode.Insert, true); break;

                // Model
                case "butModelDelete": DeleteModel(true); break;
                case "butModelDefault": DefaultModel(true); break;
                case "butModelUpdate": UpdateModel(true); break;
                case "butModelInsert": InsertModel(true); break;

                // Case
                case "butCaseActive": ActiveCase(); break;
                case "butCaseLoad": LoadCase(SearchState.caseID); break;
                case "butCaseDelete": DeleteCase(true); break;
                case "butCaseUpdate": UpdateCase(SearchState.caseID, true); break;
                case "butCaseInsert": InsertCase(true); break;
                case "butCaseCopy": CopyCase(true); break;

                // Filters
                case "chxDrugName": ToggleCaseFilterState(chxDrugName); break;
                case "chxModelName": ToggleCaseFilterState(chxModelName); break;
                case "chxCaseDate": ToggleCaseFilterState(chxCaseDate); break;
                case "chxCaseDrug": ToggleCaseFilterState(chxCaseDrug); break;

                // Lists with actions
                case "lstDrug": SelectDrug(); break;
                case "lstModel": SelectModel(); break;
                case "lstCase": SelectCase(); break;
            }

            // Every button or list action ends with a refresh, so button visibility always follows
            // the new selection state.
            UpdateCaseGUI();
        }

        private void CaseChange(IRange range)
        {
            // Unnamed cells have a null Name and fall through the switch to an empty string. Only
            // the GUI refresh runs for them.
            string rnam = range.Name == null ? "" : range.Name.Name;

            switch (rnam)
            {
                case "filDrugName":
                case "filModelName":
                case "filCaseDate":
                case "filCaseDrug":
                    ToggleCaseFilterText(range);
                    break;
            }

            UpdateCaseGUI();
        }

        /// <summary>Resets the case builder screen to empty</summary>
        private void ResetCaseScreen()
        {
            ClearRange(rngCaseFields);

            chxDrugName.Checked = chxModelName.Checked =
                    chxCaseDate.Checked = chxCaseDrug.Checked = false;

            UpdateCaseGUI();
        }

        /// <summary>Update GUI with controls reflecting the current state</summary>
        private void UpdateCaseGUI()
        {
            int lev = ActiveState.accessLevel;
            int pid = ActiveState.patID;
            int did = SearchState.drugID;
            int mid = SearchState.modelID;
            int cid = SearchState.caseID;

            // Drug form things
            butDrugInsert.Visible = lev >= 2;                     // Selected: patient + edit
            // Level 3 is needed to delete and level 2 to insert or edit. Every drug, model and
            // case button below follows the same levels.
            butDrugDelete.Visible = lev >= 3 && did != 0;         // Selected: drug + admin
            butDrugUpdate.Visible = lev >= 2 && did != 0;         // Selected: drug + edit

            // Model form things
            butModelInsert.Visible = lev >= 2 && did != 0;         // Selected: drug + edit
            butModelDelete.Visible = lev >= 3 && mid != 0;   // Selected: model + admin
            butModelDefault.Visible =                           // Selected: model + edit
                butModelUpdate.Visible = lev >= 2 && mid != 0;

            // Case form things
            butCaseActive.Visible = pid != 0;            // Selected: patient
            butCaseDelete.Visible =                      // Selected: patient + case
                butCaseUpdate.Visible = butCaseLoad.Visible = pid != 0 && cid != 0;
            butCaseInsert.Visible = pid != 0 && mid != 0;   // Selected: patient + model
            butCaseCopy.Visible = cid != 0;

            // Make model sheets visible only when we have an active case
            SheetVisibility whide = ActiveState.caseID == 0 ? SheetVisibility.Hidden : SheetVisibility.Visible;
            wsHistory.Visible = wsSimulation.Visible = wsFitting.Visible = wsDosing.Visible = whide;
        }

        /// <summary>
        /// Update search results dependent on current filter settings.
        /// Pass true to clear filters before looking up cases.
        /// </summary>
        private void ListCases(bool clearFilters = false)
        {
            if (clearFilters)
            {
                filCaseDate.Value = filCaseDrug.Value = null;
                chxCaseDate.Checked = chxCaseDrug.Checked = false;
            }

            lstCase.RemoveAllItems();
            ClearRange(rngCaseCaseFields);
            // Cases always belong to a patient. With no patient loaded, the list stays empty.
            if (ActiveState.patID == 0) return;

            // Build the query
            TRecord qrec = new TRecord();
            qrec.Add("RefPatID", ActiveState.patID);
            if (chxCaseDate.Checked) qrec.Add("CaseDate", filCaseDate.Text);
            if (chxCaseDrug.Checked) qrec.Add("DrugName", filCaseDrug.Text);

            string tabl = "Casus INNER JOIN Model ON Casus.RefModelID = Model.ModelID"
                                 + " INNER JOIN Drug ON Model.RefDrugID = Drug.DrugID";
            string sort = "CaseDate DESC, Lower(ModelName) ASC";
            string[] flds = { "CaseID", "CaseDate", "CaseDesc", "RefModelID", "RefDrugID", "ModelName", "DrugName" };

            // Execute query
            SearchState.caseLIST = dbMwPharm.List(tabl, qrec, sort, true, 1000, flds);
            if (SearchState.caseLIST == null)
            {
                pman.DoStatus(dbMwPharm.Error);
                return;
            }

            // Process and find default item in results
            const string qfmt = "{0,-16}  {1}";

            foreach (TRecord rec in SearchState.caseLIST)
            {
                // Format date/time
                DateTime date = DateExt.FromISO(rec["CaseDate"], true);
                string dstr = string.Format(cult, "{0:g}", date);
                lstCase.AddItem(string.Format(qfmt, dstr, rec["ModelName"]));

                // Check if this is the default case
                int cid = MathExt.Convert<int>(rec["CaseID"], null, 0);   // Case ID
                // This reads the patient's default case ID. When it matches a row, that row is
                // selected, which also fills the drug and model lists through SelectCase.
                int did = MathExt.Convert<int>(ActiveState.patREC["DefCaseID"], null, 0);
                if (did == cid)
                {
                    lstCase.ListIndex = lstCase.ListCount - 1;
                    SelectCase();
                }
            }

            // Update if we deselected in SelectCase above
            if (lstCase.ListIndex == -1)
            {
                SearchState.caseREC = null;
                SearchState.caseID = 0;
            }
        }

        /// <summary>Set case REC/ID from selected case list</summary>
        private void SelectCase()
        {
            if (lstCase.ListIndex == -1) return;

            TRecord rec = SearchState.caseREC = SearchState.caseLIST[lstCase.ListIndex];
            SearchState.caseID = MathExt.Convert<int>(rec["CaseID"], null, 0);
            SearchState.drugID = MathExt.Convert<int>(rec["RefDrugID"], null, 0);
            SearchState.modelID = MathExt.Convert<int>(rec["RefModelID"], null, 0);

            ListDrugs(false);

            txtCaseDrug.Value = rec["DrugName"];
            txtCaseModel.Value = rec["ModelName"];
            txtCaseDesc.Value = rec["CaseDesc"];
        }

        /// <summary>
        /// Update drug search results.
        /// Pass true to clear filters before looking up drugs.
        /// </summary>
        private void ListDrugs(bool clearFilters = false)
        {
            if (clearFilters)
            {
                filDrugName.Value = filModelName.Value = null;
                chxDrugName.Checked = chxModelName.Checked = false;
            }

            lstDrug.RemoveAllItems();
            lstModel.RemoveAllItems();
            ClearRange(rngCaseDrugFields);
            ClearRange(rngCaseModelFields);

            TRecord qrec = new TRecord() { { "DrugName", filDrugName.Value } };
            // The last argument passes the checkbox state, so the name filter applies only while
            // chxDrugName is ticked.
            SearchState.drugLIST = dbMwPharm.List("Drug", qrec, "Lower(DrugName)", chxDrugName.Checked);
            if (SearchState.drugLIST == null)
            {
                pman.DoStatus(dbMwPharm.Error);
                return;
            }

            foreach (TRecord rec in SearchState.drugLIST)
            {
                lstDrug.AddItem(rec["DrugName"].ToString());
                // A direct cast is used here, so DrugID must come back boxed as an int. ModelID
                // below has the same requirement.
                if ((int)rec["DrugID"] == SearchState.drugID)
                {
                    lstDrug.ListIndex = lstDrug.ListCount - 1;
                    SelectDrug();
                }
            }

            // Update if we deselected in SelectDrug above
            if (lstDrug.ListIndex == -1)
            {
                SearchState.modelREC = null;
                SearchState.drugREC = null;
                SearchState.drugID = SearchState.modelID = 0;
            }
        }

        /// <summary>
        /// Set drug REC/ID from selected drug list and update model search results.
        /// </summary>
        private void SelectDrug()
        {
            if (lstDrug.ListIndex == -1) return;

            TRecord rec = SearchState.drugREC = SearchState.drugLIST[lstDrug.ListIndex];
            int did = MathExt.Convert<int>(rec["DrugID"], null, 0);
            // The default model is taken from the drug only when the drug really changes.
            // ListDrugs calls this method again for the drug that is already selected, and
            // resetting modelID there would lose the case's own model when a case is shown.
            if (did != SearchState.drugID)
            {
                // Only change default model ID if we are actual changing the drug
                // to avoid corrupting it when updating view state for case activation
                SearchState.modelID = MathExt.Convert<int>(rec["DefModelID"], null, 0);
                chxModelName.Checked = false;
                filModelName.Value = null;
            }
            SearchState.drugID = did;

            txtDrugName.Value = rec["DrugName"];
            txtDrugATC.Value = rec["ATCode"];
            txtDrugDesc.Value = rec["DrugDesc"];

            // When changing selected drug, check for compatibility with case.
            // Don't do this when updating view state on case activation...
            if (SearchState.caseREC != null)
            {
                int caseDid = MathExt.Convert<int>(SearchState.caseREC["RefDrugID"], null, 0);
                if (did != caseDid)
                {
                    SearchState.caseREC = null;
                    SearchState.caseID = 0;
                    lstCase.ListIndex = -1;
                }
            }

            ListModels(false);
        }

        /// <summary>
        /// Update model search results.
        /// Pass true to clear filters before looking up models.
        /// </summary>
        private void ListModels(bool clearFilters = false)
        {
            if (clearFilters)
            {
                filModelName.Value = null;
                chxModelName.Checked = false;
            }

            lstModel.RemoveAllItems();
            ClearRange(rngCaseModelFields);
            // Models are listed only under a selected drug. Without one, drugID may be stale.
            if (lstDrug.ListIndex == -1) return;

            TRecord qrec = new TRecord() { { "RefDrugID", SearchState.drugID } };
            if(chxModelName.Checked) qrec.Add("ModelName", filModelName.Text);
            SearchState.modelLIST = dbMwPharm.List("Model", qrec, "Lower(ModelName)", true);
            if (SearchState.modelLIST == null)
            {
                pman.DoStatus(dbMwPharm.Error);
                return;
            }

            foreach (TRecord rec in SearchState.modelLIST)
            {
                lstModel.AddItem(rec["ModelName"].ToString());
                if ((int)rec["ModelID"] == SearchState.modelID)
                {
                    lstModel.ListIndex = lstModel.ListCount - 1;
                    SelectModel();
                }
            }

            // Update if we deselected in SelectModel above
            if (lstModel.ListIndex == -1)
            {
                SearchState.modelREC = null;
                SearchState.modelID = 0;
            }
        }

        /// <summary>Set model REC/ID from selected model list</summary>
        private void SelectModel()
        {
            if (lstModel.ListIndex == -1) return;

            TRecord rec = SearchState.modelREC = SearchState.modelLIST[lstModel.ListIndex];
            SearchState.modelID = MathExt.Convert<int>(rec["ModelID"], null, 0);

            txtModelName.Value = rec["ModelName"];
            txtModelPMID.Value = rec["PubMedID"];
            txtModelDesc.Value = rec["ModelDesc"];
        }

        /// <summary>
        /// Delete the currently selected Case in the database.
        /// This will update caseID to 0.
        /// </summary>
        private void DeleteCase(bool warn = true)
        {
            TRecord rec = SearchState.caseREC;
            if (rec == null) return;

            // Warn user
            if (warn)
            {
                DateTime date = DateExt.FromISO(rec["CaseDate"], true);
                string when = string.Format(cult, "{0:d}", date);
                if (!DBDeleteMessage("Casus", when, rec["ModelName"], "")) return;
            }

            // Delete
            dbMwPharm.Delete("Casus", rec);
            // Compares the search-side case ID, not the deleted record's ID. Both are the same
            // here because rec came from SearchState.caseREC. The active model is dropped only
            // when a patient is loaded and the deleted case is the active one.
            if (ActiveState.patID != 0 && SearchState.caseID == ActiveState.caseID )
            {
                // Deleting active case. Force Active to be empty and clear the default case
                ActiveState.caseREC = null; ActiveState.drugID = ActiveState.modID = ActiveState.caseID = 0;
                // Clears the patient's default case so that ListCases does not try to reselect a
                // case that no longer exists.
                SetDefaultCase(null);
            }

            SearchState.caseREC = null; SearchState.caseID = 0;
            ListCases(true);
        }

        /// <summary>
        /// Insert case in DB for currently selected drug and model.
        /// Requires a valid drug, model and case desc
        /// </summary>
        /// <param name="warn">Display message box on success</param>
        private void InsertCase(bool warn = true)
        {
            if (SearchState.modelID == 0) return;

            // Build XML for open model
            string xmlStr = SearchState.modelREC["PopulationXML"].ToString();
            TWorkModel workModel = TWorkModel.CreateFromXMLString(xmlStr);
            // Wipe out all Events and Observations
            foreach (TObject obj in workModel.Objects.Values) obj.Events.Clear();
            foreach (TVariable var in workModel.Variables.Values) var.Observations.Clear();
            xmlStr = workModel.GetXML();

            // Save new case
            TRecord rec = new TRecord()
            {
                { "RefModelID", SearchState.modelID },
                { "RefCaseDiaID", SearchState.modelREC["RefModDiaID"] },
                { "RefPatID", ActiveState.patID },
                { "CaseDate", DateExt.ToISO(DateTime.Now, true) },
                { "CaseDesc", txtCaseDesc.Value },
                { "ModelXML", xmlStr }
            };
            rec = dbMwPharm.Store("Casus", rec, "CaseID", EStoreMode.Insert);
            if (rec != null)
            {
                // The inserted record becomes both the active and the selected case. LoadCase then
                // replaces the active record with the full joined one.
                ActiveState.caseREC = SearchState.caseREC = rec;
                ActiveState.caseID = SearchState.caseID = MathExt.Convert<int>(rec["CaseID"], null, 0);

                // The message is given before LoadCase, which stores the patient's default case:
                // it tells an insert from an update by the last statement the database ran.
                if (warn)
                {
                    DateTime date = DateExt.FromISO(rec["CaseDate"], true);
                    string when = string.Format(cult, "{0:d}", date);
                    DBUpdateInsertMessage("Casus", when, SearchState.modelREC["ModelName"]);
                }
                LoadCase(ActiveState.caseID);
            }
            else DBErrorMessage();

            // Clearing the filters makes sure the new case is listed. It is selected again because
            // LoadCase made it the default.
            ListCases(true);
            resetUserRegimen = true;
        }

        /// <summary>Insert a copy of the currently shown case</summary>
        private void CopyCase(bool warn = true)
        {
            if (SearchState.caseID == 0 || SearchState.modelID == 0) return;

            // Load existing case and store backups for use after the update
            LoadCase(SearchState.caseID);
            TWorkModel modelBackup = TWorkModel.CreateFromXMLString(model.GetXML());
            MwpData mwpBackup = XmlTools.DeSerialize<MwpData>(XmlTools.Serialize(mwp));

            // InsertCase wipes events and observations from the population XML and makes the new
            // case the active and selected one. From here on ActiveState.caseID names the copy,
            // not the source case.
            InsertCase(false);

            // Reload Events
            foreach (TObject obj in model.Objects.Values)
            {
                if (modelBackup.Objects.ContainsKey(obj.Name))
                {
                    TObject backup = modelBackup.Objects[obj.Name];
                    obj.Events.Clear();
                    foreach (TEvent ev in backup.Events)
                        obj.AddEvent(ev.Eval, ev.Tnul, ev.Tdur, ev.Tint, ev.Nevt, 0);
                }
            }

            // Reload Observations
            foreach (TVariable var in model.Variables.Values)
            {
                if (modelBackup.Variables.ContainsKey(var.FullName))
                {
                    TVariable backup = modelBackup.Variables[var.FullName];
                    var.Observations.Clear();
                    foreach (TObservation obs in backup.Observations)
                        var.AddObservation(obs.Tobs, obs.Value, false);
                }
            }

            // Load backed up Data record and update case in DB from reloaded stuff
            mwp = mwpBackup;
            pman.SetData<MwpData>("MwPharm", mwp);
            WriteHistory();
            // This saves the copy, which is now the active case, with the restored model and
            // diagram. ListCases and LoadCase then refresh the list and reload the copy from the
            // database.
            UpdateCase(ActiveState.caseID, warn);
            ListCases(true);
            LoadCase(ActiveState.caseID);
        }

        /// <summary>Update case in DB for currently selected drug and model</summary>
        /// <param name="caseID">Case ID to update</param>
        /// <param name="warn">Display message box on success</param>
        private void UpdateCase(int caseID, bool warn = true)
        {
            if (caseID == 0) return;

            // Create base case record without model XML and case diagram
            TRecord rec = new TRecord()
            {
                { "CaseID", caseID },
                { "CaseDesc", txtCaseDesc.Value },
                { "CaseDate", null },
                { "ModelXML", null },
                { "RefCaseDiaID", null},
            };

            // Get current model and diagram XML if updating active case
            if (caseID == ActiveState.caseID)
            {
                // Pushes the current MwPharm data into the model before building, so the stored
                // XML includes the latest edits.
                Mwp2Eds();

                // Get model and diagram XML
                string str = pman.DoBuild(ref model, true);
                rec["CaseID"] = caseID;
                // The case date follows the patient's Hsd value, not the time of saving.
                rec["CaseDate"] = DateExt.ToISO(mwp.Patient.Hsd, true);
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(str);
                string mxml = doc.SelectSingleNode("Edsim/TWorkModel").OuterXml;
                string dxml = Compress.Zip(doc.SelectSingleNode("Edsim/Diagram").OuterXml);
                rec["ModelXML"] = mxml;

                // Update case diagram Id only if it has changed
                if (ActiveState.diaXML != dxml)
                {
                    int dx = FindDiagram(dxml);
                    // FindDiagram returns 0 when no match exists, and only then is a new diagram
                    // stored. This lets cases share identical diagrams.
                    if (dx == 0) dx = StoreDiagram(dxml);
                    rec["RefCaseDiaID"] = dx;
                }
                else rec.Remove("RefCaseDiaID");

                // Update ActiveState to match current case
                ActiveState.modXML = mxml;
                ActiveState.diaXML = dxml;
            }
            else
            {
                // If we are not saving the active case, leave model
                // and diagram alone and update information only
                rec.Remove("CaseDate");
                rec.Remove("ModelXML");
                rec.Remove("RefCaseDiaID");
            }

            // Store the case
            rec = dbMwPharm.Store("Casus", rec, null, EStoreMode.Update);
            if (rec != null)
            {
                // Only the description is mirrored into the cached search record, because the
                // other columns may have changed only in the database.
                if (SearchState.caseREC != null) SearchState.caseREC["CaseDesc"] = txtCaseDesc.Value;

                if (warn)
                {
                    DateTime date = DateExt.FromISO(rec["CaseDate"], true);
                    string when = string.Format(cult, "{0:d}", date);
                    // SearchState.caseREC is assumed non-null whenever warn is true.
                    DBUpdateInsertMessage("Casus", when, SearchState.caseREC["ModelName"]);
                }
            }
            else DBErrorMessage();
        }

        /// <summary>Load case from database into model and diagram</summary>
        /// <param name="caseID">Case ID, or 0 to unset the active case</param>
        private void LoadCase(int caseID, bool warn = false)
        {
            // Unset active case if caseID is 0
            if (caseID == 0) { ActiveState.caseREC = null; return; }

            // Get case and update Active caseREC and ID together with drug and model IDs
            // This will return a full record of all joined tables
            TRecord qrec = new TRecord() { { "CaseID", caseID } };
            TRecord rec = dbMwPharm.Select("Casus INNER JOIN Model ON Casus.RefModelID = Model.ModelID"
                                            + " INNER JOIN Drug ON Model.RefDrugID = Drug.DrugID", qrec);
            if (rec != null)
            {
                ActiveState.caseREC = rec;
                ActiveState.caseID = MathExt.Convert<int>(rec["CaseID"], null, 0);
                ActiveState.modID = MathExt.Convert<int>(rec["RefModelID"], null, 0);
                ActiveState.diaID = MathExt.Convert<int>(rec["RefCaseDiaID"], null, 0);
                ActiveState.drugID = MathExt.Convert<int>(rec["RefDrugID"], null, 0);

                // Update Default to reflect the loaded case ID
                SetDefaultCase(ActiveState.caseID);
            }
            else { Dialogs.MsgBox.Show(form, "Database Error", "Could not load case!", MessageBoxButtons.OK); return; }

            // Load the model object and find diagram XML
            string modxmlo = MathExt.Convert<string>(rec["ModelXML"], null, null);
            string diaxmlo = LoadDiagram(ActiveState.diaID);
            // The case record is already active at this point, so a failure here leaves
            // ActiveState pointing at a case whose model was not loaded.
            if (modxmlo == null || diaxmlo == null)
            {
                Dialogs.MsgBox.Show(form, "Database Error", "Could no load model/diagram XML!", MessageBoxButtons.OK);
                return;
            }

            // Wrap XML so DoLoad can import it
            string xmlstr = "<Edsim>" + modxmlo + diaxmlo + "</Edsim>";
            xmlstr = pman.DoLoad(xmlstr, ref model);
            PatchModel();

            // So we have to parse out and compress the diagram in ActiveState...
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(xmlstr);
            ActiveState.modXML = doc.SelectSingleNode("Edsim/TWorkModel").OuterXml;
            ActiveState.diaXML = Compress.Zip(doc.SelectSingleNode("Edsim/Diagram").OuterXml);

            // Get patient from stored case
            mwp = pman.GetData<MwpData>("MwPharm");
            // An older stored case may have no patient data. The patient is then created with Hsd
            // set to the case date and written back.
            if (mwp.Patient == null)
            {
                mwp.Patient = new Patient();
                mwp.Patient.Hsd = DateExt.FromISO(rec["CaseDate"], true);
                pman.SetData("MwPharm", mwp);
            }
            // A default Hsd falls back to now, so the date box and later saves never get the
            // minimum DateTime.
            if (mwp.Patient.Hsd == default(DateTime)) mwp.Patient.Hsd = DateTime.Now;
            txtPatLastMed.Value = mwp.Drug.Name;
            txtPatDom.Value = mwp.Patient.Hsd;

            // Update remaining GUI
            WriteHistory();
            WriteDoseSettings(false);
            WritePatientBox();
            Mwp2Eds();

            // Tells other screens that the user regimen must be rebuilt for the newly loaded
            // model.
            resetUserRegimen = true;

            // Select the history sheet
            wsHistory.Select();

            DeleteInitialCurve();
        }

        /// <summary>
        /// Delete the selected drug, and the active case if selected
        /// </summary>
        /// <param name="warn">Display message box if true</param>
        private void DeleteDrug(bool warn = true)
        {
            TRecord rec = SearchState.drugREC;
            if (rec == null) return;

            // Warn user
            if (warn)
            {
                // The warning says models and cases go with the drug. No cascade is coded here, so
                // it must come from the database.
                string more = "This will delete all associated models and cases as well!";
                if (!DBDeleteMessage("Drug", rec["DrugName"], null, more)) return;
            }

            // Delete
            dbMwPharm.Delete("Drug", rec);
            // Compares the selected drug with the active drug. When they match, the active case
            // disappears, but the patient's default case ID is not cleared here.
            if (ActiveState.patID != 0 && SearchState.drugID == ActiveState.drugID)
            {
                // Deleting active case. Force Active to be empty and model to revert back to generic one
                ActiveState.caseREC = null; ActiveState.drugID = ActiveState.modID = ActiveState.caseID = 0;
                ListCases(true);
            }

            SearchState.modelREC = null; SearchState.drugREC = null;
            SearchState.drugID = SearchState.modelID = 0;
            ListDrugs(true);
        }
        #endregion
    }
}
