/*
 * Drives the patient worksheet of the MwPharm plug-in and the patient summary box shown with each
 * case. PatientInit binds the sheet's named ranges and shapes to fields that every other method
 * here uses, so it has to run first. User clicks go through PatientAction and cell edits through
 * PatientChange; both end in UpdatePatientGUI, which sets button and sheet visibility from the
 * patient and case IDs in ActiveState and SearchState. ListPatients fills the list box from the
 * database and keeps SearchState.patLIST aligned with it row for row, so SelectPatient and
 * DeletePatient can use the list index to find the record.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using Sysatro.Dialogs;
using Sysatro.Edsim.DatLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.MwpLib;
using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.PatLib;
using Patient = Sysatro.Edsim.PatLib.Patient;
using Sysatro.Edsim.DosLib;
using Sysatro.Edsim.NumLib;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.ModSim;

#endregion

namespace Sysatro.Edsim.PlugIns {
	public partial class MwPharm : PlugInGear {
		private void UpdateRFuncList () {
			// By age, the renal function formulae offered are: under 18, only SCHWARTZ; 20 and
			// over, every formula except SCHWARTZ. From 18 up to but not including 20, the full
			// RFunc set is kept; for example, age 19 matches neither branch.
			double age = CalcAge ();

			Dictionary<Patient.ERFunc, string> d = RFunc;

			if (age < 18) {
				d = RFunc.Where (pair => pair.Key == Patient.ERFunc.SCHWARTZ).ToDictionary (dict => dict.Key, dict => dict.Value);
			} else if (age >= 20) {
				d = RFunc.Where (pair => pair.Key != Patient.ERFunc.SCHWARTZ).ToDictionary (dict => dict.Key, dict => dict.Value);
			}

			SpecialCells.AddListbox (txtPatRFunc, d.Select (dict => dict.Value).ToList (), "");

			// If the current choice is no longer offered, the standard patient's formula is picked
			// when it is in the filtered set, otherwise the first entry.
			if (!d.ContainsValue (txtPatRFunc.Text)) {
				if (d.ContainsKey (Patient.Standard.RFunc)) {
					txtPatRFunc.Value = d [Patient.Standard.RFunc];
				} else {
					txtPatRFunc.Value = d.First ().Value; // non-standard pat.RFunc: default to first
				}
			}

			UpdateRFuncFields ();
		}
		private void UpdateRFuncFields () {
			// Looks up the key by the displayed text in the full RFunc map rather than the
			// filtered one, so it works whichever age filter was applied.
			var key = RFunc.First (dict => dict.Value == txtPatRFunc.Text).Key;

			if (key == Patient.ERFunc.USER) {
				// formulae#1
				FormatRange (rngPatCLcr, wbPlugin.Styles["mwpInput"], false);  // getrennte Eingabe enabled

				FormatRange (rngPatJ1Labels, wbPlugin.Styles["mwpNormalHidden"], true);
				FormatRange (rngPatJ1Fields, wbPlugin.Styles["mwpNormalHidden"], true);
				FormatRange (rngPatJ2Labels, wbPlugin.Styles["mwpNormalHidden"], true);
				FormatRange (rngPatJ2Fields, wbPlugin.Styles["mwpNormalHidden"], true);
			} else {
				// formulae#2
				FormatRange (rngPatCLcr, wbPlugin.Styles["mwpOutput"], true);    // read-only

				FormatRange (rngPatJ1Labels, wbPlugin.Styles["mwpLabel"], true); // J1 immer sichtbar
				// J1 input fields are only restyled when they are hidden, so fields that are
				// already visible keep their current style.
				if (txtPatCcr1.Style.Name == "mwpNormalHidden") {
					FormatRange (rngPatJ1Fields, wbPlugin.Styles["mwpInput"], false);
				}

				if (key == Patient.ERFunc.JELLIFFE22) {
					// two serum creatinine measuremants are required
					labPatCcr1.Value = "Serum Creatinine 1";
					FormatRange (rngPatJ2Labels, wbPlugin.Styles["mwpLabel"], true);
					if (txtPatCcr0.Style.Name == "mwpNormalHidden") {
						FormatRange (rngPatJ2Fields, wbPlugin.Styles["mwpInput"], false);
					}
				} else {
					// all other formulae t s. remove second carea row
					labPatCcr1.Value = "Serum Creatinine";
					FormatRange (rngPatJ2Labels, wbPlugin.Styles["mwpNormalHidden"], true);
					FormatRange (rngPatJ2Fields, wbPlugin.Styles["mwpNormalHidden"], true);
				}
			}

			// The focus list is rebuilt because hiding or showing the J1/J2 rows changes which
			// cells are input fields.
			cells = Navigation.BuildFieldList (wsStatus.UsedRange);  // update focus list after field state change
		}
		private void ResetToPopulation () {
			// With no model loaded there is nothing to reset. If the user cancels the dialog, the
			// model is left unchanged.
			if (model != null) {
				// reset a parameter after model was manually changed to a populations average
				string msg = "Replace INDIVIDUAL data with POPULATION data?";
				if (MsgBox.Show (form, msg, "Reset Model.", MessageBoxButtons.OKCancel) != DialogResult.OK) {
					return;
				}
				model.SetPopParm ();
			}
		}
		private void WritePatientBox () {
			butStatusPop.Visible = false;

			// The box is hidden and the drug header reset first, so the early returns below leave
			// no stale values on screen.
			FormatRange (rngPatBox, wbPlugin.Styles["mwpNormalHidden"], true);
			DrugHeaderStyle (wbPlugin.Styles["mwpHeadDrug"]);

			if (ActiveState.caseREC == null) {
				return;
			}

			if (model == null) {
				return;
			}
			model.FinalObjects ();

			txtPatModel.Value = model.IsPopulation ? "Population" : "Individual";
			string caseStr = string.Format ("{0} [{1}]", ActiveState.caseREC["DrugName"], ActiveState.caseREC["ModelName"]);

			PatientBoxValue (txtPatCase, caseStr);

			FormatRange (txtPatModel, wbPlugin.Styles["mwpNormalBold"], true);

			// For an individual (non-population) model, the population reset button is shown and
			// the case text and drug headers are highlighted.
			if (!model.IsPopulation) {
				butStatusPop.Visible = true;
				FormatRange (txtPatCase, wbPlugin.Styles["mwpHighlight"], true);
				DrugHeaderStyle (wbPlugin.Styles["mwpHighlightBold"]);
			}

			Mwp2Eds ();

			// remove all observations
			TWorkModel wm = TWorkModel.CreateFromXMLString (model.GetXML ());

			foreach (TVariable v in wm.Variables.Values) {
				v.Observations.Clear ();
			}

			wm.Build ();

			TPolyMon pk = wm.FindObject<TPolyMon> ("PK", false);

			if (pk == null) {
				return;
			}

			// When PK status is below 2, computed values are shown; otherwise placeholders are
			// written. V1 is only filled for models with more than one compartment.
			if (pk.Status.Value < 2) {
				PatientBoxValue (txtPatFe, pk.fe.UnitValue);
				PatientBoxValue (txtPatCL, pk.CL.UnitValue);
				PatientBoxValue (txtPatV, pk.Vb.UnitValue);

				if (pk.Ncomp.Value > 1) {
					PatientBoxValue (txtPatV1, pk.V1.UnitValue);
				}

				// Four half-life rows are always zeroed, and only the first Ncomp are filled. With
				// Ncomp = 2, rows 0 and 1 get values and rows 2 and 3 are left at 0.
				for (int i = 0; i < 4; i++) {
					var c = txtPatThalf.Offset (i, 0);

					c.Value = 0;  // erase possibly old content

					if (i < pk.Ncomp.Value) {
						PatientBoxValue (c, pk.Thalf[i].UnitValue);
					}
				}
			} else  {
				PatientBoxValue (txtPatFe, "n.d.");
				PatientBoxValue (txtPatCL, "n.d.");

				if (pk.Ncomp.Value > 1) {
					PatientBoxValue (txtPatV1, "n.a.");
					PatientBoxValue (txtPatV, "n.d.");
				} else {
					PatientBoxValue (txtPatV, "n.a.");
				}

				for (int i = 0; i < 4; i++) {
					var c = txtPatThalf.Offset (i, 0);

					c.Value = 0;  // erase possibly old content

					if (i < pk.Ncomp.Value) {
						PatientBoxValue (c, "n.d.");
					}
				}
			}
		}
		/// <summary>
		/// Writes the value and restyles three cells: the cell itself as output, the cell to its
		/// left as a label, and the cell to its right as normal.
		/// </summary>
		private void PatientBoxValue (IRange cell, object value) {
			cell.Value = value;

			FormatRange (cell, wbPlugin.Styles["mwpOutput"], true);
			FormatRange (cell.Offset (0, -1), wbPlugin.Styles["mwpLabel"], true);
			FormatRange (cell.Offset (0, +1), wbPlugin.Styles["mwpNormal"], true);
		}
		/// <summary>
		/// Applies the style to the range named "DrugHeader" on the case, history, simulation and
		/// fitting sheets, skipping any sheet whose contents are protected.
		/// </summary>
		private void DrugHeaderStyle (IStyle style) {
			string n = "DrugHeader";

			// only change then sheet is open
			if (!wsCase.ProtectContents) {
				wsCase.Range[n].Style = style;
			}
			if (!wsHistory.ProtectContents) {
				wsHistory.Range[n].Style = style;
			}
			if (!wsSimulation.ProtectContents) {
				wsSimulation.Range[n].Style = style;
			}
			if (!wsFitting.ProtectContents) {
				wsFitting.Range[n].Style = style;
			}
		}

		#region pat
		private void PatientInit () {
			rngPatFields = wsPatient.Range["rngPatFields"];
			shpPatient = wsPatient.Shapes["lstPatient"];
			lstPatient = shpPatient.ControlFormat;
			chxPatNum = new ShapeCheckBox (wsPatient.Shapes ["chxPatNum"]);
			chxPatName = new ShapeCheckBox (wsPatient.Shapes ["chxPatName"]);
			chxPatDob = new ShapeCheckBox (wsPatient.Shapes ["chxPatDob"]);
			filPatNum = wsPatient.Range["filPatNum"];
			filPatName = wsPatient.Range["filPatName"];
			filPatDob = wsPatient.Range["filPatDob"];
			txtPatNum = wsPatient.Range["txtPatNum"];
			txtPatName = wsPatient.Range["txtPatName"];
			txtPatDob = wsPatient.Range["txtPatDob"];
			txtPatSex = wsPatient.Range["txtPatSex"];
			txtPatAddress = wsPatient.Range["txtPatAddress"];
			txtPatZip = wsPatient.Range["txtPatZip"];
			txtPatCity = wsPatient.Range["txtPatCity"];
			txtPatDoctor = wsPatient.Range["txtPatDoctor"];
			txtPatPhysician = wsPatient.Range["txtPatPhysician"];
			txtPatWard = wsPatient.Range["txtPatWard"];
			txtPatRoom = wsPatient.Range["txtPatRoom"];
			txtPatDesc = wsPatient.Range["txtPatDesc"];
			txtPatLastMed = wsPatient.Range["txtPatLastMed"];
			txtPatAge = wsPatient.Range["txtPatAge"];
			txtPatDom = wsPatient.Range["txtPatDom"];
			txtPatDoc = wsPatient.Range["txtPatDoc"];
			txtListMode = wsPatient.Range["txtListMode"];
			butPatStandard = wsPatient.Shapes["butPatStandard"];
			butPatLoad = wsPatient.Shapes["butPatLoad"];
			butPatActive = wsPatient.Shapes["butPatActive"];
			butPatDelete = wsPatient.Shapes["butPatDelete"];
			butPatUpdate = wsPatient.Shapes["butPatUpdate"];
			butPatInsert = wsPatient.Shapes["butPatInsert"];

			// Consolas is monospaced, so the fixed-width columns that ListPatients builds with
			// string.Format line up in the list box.
			SpecialCells.AddListbox (txtPatSex, Sex.Values.ToList (), "");
			shpPatient.TextFrame.Characters.Font.Name = "Consolas";
			shpPatient.TextFrame.Characters.Font.Size = 10;

			// Must come after the checkbox wrappers are created above, because it resets their
			// Checked state.
			ResetPatientScreen ();
		}
		private bool PatientUpdate () {
			UpdateWindow (wsPatient);
			ListPatients ();
			txtPatNum.Select ();
			UpdatePatientGUI ();

			// History sorting and transfer of the patient's Hsd data only happen when both a model
			// and mwp data exist. The method always returns true.
			if (model != null && mwp != null) {
				SortHistory ();
				Mwp2Eds (mwp.Patient.Hsd);
			}

			return true;
		}
		private void PatientAction (IShape shape) {
			// Any shape name not listed is ignored, but the GUI is still refreshed after the
			// switch.
			switch (shape.Name) {
			case "lstPatient":
				SelectPatient ();
				break;
			case "butPatStandard":
				StandardPatient ();
				break;
			case "butPatLoad":
				LoadPatient ();
				break;
			case "butPatActive":
				ActivePatient ();
				break;
			case "butPatDelete":
				DeletePatient ();
				break;
			case "butPatUpdate":
				UpdatePatient (EStoreMode.Update);
				break;
			case "butPatInsert":
				UpdatePatient (EStoreMode.Insert);
				break;
			case "chxPatNum":
				TogglePatFilterState (chxPatNum);
				break;
			case "chxPatName":
				TogglePatFilterState (chxPatName);
				break;
			case "chxPatDob":
				TogglePatFilterState (chxPatDob);
				break;
			case "butPatReport":
				PrintReport ();
				break;
			}

			UpdatePatientGUI ();
		}
		private void PatientChange (IRange range) {
			// A range without a name maps to an empty string, which matches no case.
			string n = (range.Name == null) ? "" : range.Name.Name;

			switch (n) {
			case "txtPatDob":
				PatDefs ();
				break;
			case "txtPatDom":
				PatDefs ();
				break;
			case "txtPatSex":
				// The sex is synced before PatDefs, so the defaults are computed from the new
				// value.
				SyncSex (range);
				PatDefs ();
				break;
			case "filPatDob":
			case "filPatNum":
			case "filPatName":
				TogglePatFilterText (range);
				break;
			case "txtListMode":
				ListPatients ();
				break;
			}

			UpdatePatientGUI ();
		}
		private void ResetPatientScreen () {
			ClearRange (rngPatFields);

			chxPatNum.Checked = chxPatName.Checked = chxPatDob.Checked = false;

			UpdatePatientGUI ();
		}
		private void UpdatePatientGUI () {
			butPatStandard.Visible = true;
			butPatInsert.Visible = true;

			// An ID of 0 means nothing is set. Activate and update need an active patient; load
			// and delete need a selected list entry.
			butPatActive.Visible = butPatUpdate.Visible = (ActiveState.patID != 0);  // list entry is active patient
			butPatLoad.Visible = butPatDelete.Visible = (SearchState.patID != 0);     // some patient selected

			// The history, simulation, fitting and dosing sheets are only visible while a case is
			// active.
			SheetVisibility v = (ActiveState.caseID == 0) ? SheetVisibility.Hidden : SheetVisibility.Visible;

			wsHistory.Visible = wsSimulation.Visible = wsFitting.Visible = wsDosing.Visible = v;
		}
		private void ListPatients (bool clearFilters = false) {
			if (clearFilters) {
				filPatDob.Value = filPatNum.Value = filPatName.Value = null;
				chxPatNum.Checked = chxPatName.Checked = chxPatDob.Checked = false;
			}

			lstPatient.RemoveAllItems ();

			if (dbMwPharm == null) {
				return;
			}

			// The first character of txtListMode picks the mode: '1' lists patients only, '2'
			// shows the drug in the Name column, '3' shows the drug in the Number column.
			char listMode = txtListMode.Text[0];

			filPatName.Offset (-1, 0).Value = "      " + ((listMode == '2') ? "Drug" : "Name");
			filPatNum.Offset (-1, 0).Value = "      " + ((listMode == '3') ? "Drug" : "Number");

			TRecord filter;

			// Filter precedence is birth date, then name, then number. With no checkbox set, a
			// number (or drug) filter is still built, but filtered is passed as false.
			if (chxPatDob.Checked) {
				filter = new TRecord { { "BirthDate", filPatDob.Value } };
			} else if (chxPatName.Checked) {
				filter = new TRecord { { (listMode == '2') ? "DrugName" : "PatName", filPatName.Value } };
			} else {
				filter = new TRecord { { (listMode == '3') ? "DrugName" : "PatNUM", filPatNum.Value } };
			}

			bool filtered = chxPatNum.Checked || chxPatName.Checked || chxPatDob.Checked;

			filPatDob.Offset (-1, 0).Font.Bold = filPatNum.Offset (-1, 0).Font.Bold = filPatName.Offset (-1, 0).Font.Bold = false;

			if (filtered) {
				if (chxPatDob.Checked) {
					filPatDob.Offset (-1, 0).Font.Bold = true;
				} else if (chxPatNum.Checked) {
					filPatNum.Offset (-1, 0).Font.Bold = true;
				} else if (chxPatName.Checked) {
					filPatName.Offset (-1, 0).Font.Bold = true;
				}
			} else {
				filPatNum.Offset (-1, 0).Font.Bold = true;
			}

			string table = "Patient";

			// Joined modes produce one row per case, so the same patient can come back several
			// times with different drugs.
			if (listMode != '1') { // show drug and padcode for each record; avoids ambiguty
				table = @"Patient
                          INNER JOIN Casus ON RefPatID   = PatID
                          INNER JOIN Model ON RefModelID = ModelID
                          INNER JOIN Drug  On RefDrugID  = DrugID";
			}

			// Sorted case-insensitively on the filter column and capped at 1000 rows. A null
			// result is reported as a status message, and the list stays empty.
			SearchState.patLIST = dbMwPharm.List (table, filter, "Lower(" + filter.First ().Key + ")", filtered, 1000);

			if (SearchState.patLIST == null) {
				pman.DoStatus (dbMwPharm.Error);
				return;
			}

			// Birth date right-aligned in 10 characters, then two left-aligned columns of 20 and
			// 50.
			const string fmt = "{0,10}   {1,-20}  {2,-50}";

			List<TRecord> invalidated = new List<TRecord> ();

			foreach (var v in SearchState.patLIST) {
				DateTime bd = DateExt.FromISO (v["BirthDate"]);
				string bdStr = string.Format (cult, "{0:d}", bd);
				string item = "";

				switch (listMode) {
				case '1':
					item = string.Format (fmt, bdStr, v["PatNUM"], v["PatName"]);
					break;
				case '2': // show drug
					item = string.Format (fmt, bdStr, v["PatNUM"], v["DrugName"]);
					break;
				case '3': // show drug, switch order !
					item = string.Format (fmt, bdStr, v["DrugName"], v["PatName"]);
					break;
				}

				if (listMode != '1') {
					// ensure no duplicate listbox entries
					if (!lstPatient.List.Contains(item)) {
						lstPatient.AddItem (item);
					} else {
						// Skipped rows are collected here and removed after the loop, because a
						// List cannot be changed while foreach enumerates it. Removing them keeps
						// patLIST indices equal to list box indices.
						invalidated.Add (v);
					}
				} else {
					lstPatient.AddItem (item);
				}

				// Auto-selects the active patient's row. In joined modes the drug must also match.
				// The row added last is the one selected; its record is taken once the duplicates
				// are gone from patLIST.
				if ((int)v["PatID"] == ActiveState.patID) {
					if (listMode == '1' || ((listMode != '1') && (int)v["DrugID"] == ActiveState.drugID)) {
						lstPatient.ListIndex = lstPatient.ListCount - 1; // synchronizes SearchState with current state
					}
				}
			}

			// discard duplicate entries
			foreach (var v in invalidated) {
				SearchState.patLIST.Remove (v);
			}
			// Takes the record for whichever row was auto-selected. If none was selected, the
			// search state is cleared below.
			SelectPatient ();

			if (lstPatient.ListIndex == -1) {
				SearchState.patREC = null;
				SearchState.patID = 0;
			}
		}
		private void SelectPatient () {
			if (lstPatient.ListIndex == -1) {
				return;
			}

			// Relies on patLIST and the list box having the same order and length.
			TRecord rec = SearchState.patREC = SearchState.patLIST[lstPatient.ListIndex];

			SearchState.patID = MathExt.Convert<int> (rec["PatID"]);
		}
		private void ActivePatient () {
			// Filters are cleared first so the active patient's row can be auto-selected by
			// ListPatients.
			ListPatients (true);

			if (lstPatient.ListIndex == -1) { // not in list !?
				chxPatNum.Checked = true;

				string tmpRPatNumStr = ActiveState.patREC["PatNUM"].ToString ();

				// strip secondary NUM
				if (tmpRPatNumStr.Length > 1) {
					tmpRPatNumStr = tmpRPatNumStr.Remove (tmpRPatNumStr.Length - 2);
				}

				filPatNum.Value = tmpRPatNumStr + "%";

				ListPatients ();
			}
		}
		private void DeletePatient (bool warn = true) {
			if (lstPatient.ListIndex == -1) {
				return;
			}

			TRecord rec = SearchState.patLIST[lstPatient.ListIndex];

			if (warn) {
				if (!DBDeleteMessage ("Patient", rec["PatName"], rec["PatNUM"], "This will delete all associated cases as well!")) {
					return;
				}
			}

			dbMwPharm.Delete ("Patient", rec);

			// Compares the selected ID rather than rec's ID with the active patient before
			// clearing the active state.
			if (SearchState.patID == ActiveState.patID) {
				ActiveState.Clear ();
			}

			ListPatients ();
		}
		private void StandardPatient (bool warn = true) {
			if (warn) {
				if (MsgBox.Show (form, "You will lose any edited values (if not saved). Continue?", "Standard Patient.", MessageBoxButtons.OKCancel) != DialogResult.OK) {
					return;
				}
			}

			// The list selection is dropped first, so the edits below are not tied to a listed
			// patient.
			lstPatient.ListIndex = -1;

			ClearRange (rngPatFields);

			Patient p = Patient.Standard;

			pman.DoLoad (null, ref model);
			ActiveState.Clear ();
			SearchState.Clear ();
			txtPatNum.Value = 1;
			txtPatName.Value = "MW";
			txtPatBw.Value = p.Bw;
			txtPatBh.Value = p.Bh*100;
			txtPatCcr1.Value = p.Ccr1 / 0.11312;
			txtPatCcr0.Value = p.Ccr0 / 0.11312;
			txtPatDt.Value = p.dt;
			txtPatCLcr.Value = p.CLcr * 1000 / 60 * p.Bsa; // from l/min to ml/sec
			txtPatBsa.Value = p.Bsa;
			txtPatLbm.Value = p.Lbm;
			txtPatLbmc.Value = p.Lbmc;
			txtPatFfm.Value = p.Ffm;
			txtPatBmi.Value = p.Bmi;
			txtPatLF.Value = p.LF * 100;
			// The cast applies to Age before the multiply, so any fraction is dropped and leap
			// days are ignored: an Age of 40.5 gives 40 × 365 = 14600 days before today.
			txtPatDob.Value = DateTime.Now.Date.AddDays (-(int)p.Age*365.0);
			txtPatDom.Value = DateTime.Now.Date;
			txtPatDoc.Value = null;
			txtPatSex.Value = Sex[p.Sex];
			txtPatRace.Value = Race[p.Race];
			txtPatRFuncW.Value = RFuncW[p.RFuncW];
			txtPatRFunc.Value = RFunc[p.RFunc];

			// Sync calls run after every raw value is written, so dependent fields see the
			// complete standard data.
			SyncSex (txtPatSex);
			SyncCcr (txtPatCcr1);
			SyncCLcr (txtPatCLcr);

			MarkField (txtPatBw);
			MarkField (txtPatBh);
			MarkField (txtPatCcr1);
			MarkField (txtPatCcr0);
			MarkField (txtPatCcr1A);
			MarkField (txtPatCcr0A);

			CalcStatus ();

			chxPatNum.Checked = chxPatName.Checked = chxPatDob.Checked = false;

			// With ActiveState cleared, no row is auto-selected, so SearchState ends up empty.
			ListPatients ();

			DeleteInitialCurve ();
			txtPatNum.Select ();
		}
		#endregion
	}
}
