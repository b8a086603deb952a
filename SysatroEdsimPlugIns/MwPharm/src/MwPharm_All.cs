using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sysatro.Edsim.DatLib;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.MwpLib;
using Sysatro.Edsim.NumLib;
using Sysatro.Edsim.OutSsg;
using Sysatro.Edsim.PatLib;
using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.PolExp;
using Sysatro.Edsim.TheLib;
using SpreadsheetGear;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;

namespace Sysatro.Edsim.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        /// <summary>Set the color of a rows of ranges, defined by the style</summary>
        private void SetRowColor(IRange range, int row, IStyle style)
        {
            // The input style is applied to every cell in the row, including empty ones. Other
            // styles are applied only to cells that hold a value, so blank cells keep their
            // appearance.
            foreach (IRange area in range.Areas)
                foreach (IRange column in area.Columns)
                    if (style.Name == "mwpInput" || column.Cells[row, 0].Value != null)
                        column.Cells[row, 0].Style = style;
        }


        /// <summary>Check the color of a rows of ranges, defined by the style</summary>
        private bool CheckRowColor(IRange range, int row, IStyle style)
        {
            foreach (IRange area in range.Areas)
                foreach (IRange column in area.Columns)
                    if (column.Cells[row, 0].Style.Name != style.Name && column.Cells[row, 0].Value != null)
                        return false;
            return true;
        }
        

        /// <summary>
        /// This returns the milliseconds since the last restart and then either restarts or stops
        /// the timer. It also clears the tick counter each time.
        /// </summary>
        private long Tick(bool start)
        {
            // The counter is reset whenever a timing starts or ends, so ticks counts only within
            // one interval.
            ticks = 0;
            long elapsed = timer.ElapsedMilliseconds;
            if (start)
                timer.Restart();
            else
                timer.Stop();
            return elapsed;
        }
        
        #region Interface routines =====
        
        /// <summary>Transfer data from MwPharm to Edsims</summary>
		private void Mwp2Eds(DateTime dom = default(DateTime))
		{
			if (model != null && mwp != null)
			{
				PatLib.Patient pat = new PatLib.Patient(true);
                // Set a new date of observation
                if (dom != default(DateTime))
                {
                    // The observation date cell cannot be written while the sheet is protected.
                    // The sheet is unprotected only for the write and then protected again with an
                    // empty password.
                    if (wsPatient.ProtectContents) // The sheet is protected, unprotect it
                    {
                        wsPatient.Unprotect(null);
                        txtPatDom.Value = dom;
                        wsPatient.Protect("");
                    }
                    else
                        txtPatDom.Value = dom;
                }
				// Read in data from MwPharm++
				ReadStatus(pat);
			    TPatient p = model.FindObject<TPatient>("P", false);
				// Copy to the patient object
				if (p != null)
				{
				    double Ccr_unit = 1.13120e-1;
                    p.Age.UnitValue = pat.Age;
                    p.Bw.UnitValue = pat.Bw;
                    // The patient record holds height in metres and the model holds it in
                    // centimetres. Eds2Mwp divides by 100 to reverse this.
                    p.Bh.UnitValue = pat.Bh*100.0;
				    p.KChild.UnitValue = pat.KChild;
                    p.dt.UnitValue = pat.dt;
                    // Ccr moves between the two sides through the factor Ccr_unit: the model holds
                    // pat.Ccr1/Ccr_unit, and Eds2Mwp multiplies by the same factor, so a value of
                    // 1.0 here becomes about 8.84 in the model and returns as 1.0. Both constants
                    // must stay equal or every round trip drifts.
                    p.Ccr.UnitValue = pat.Ccr1/Ccr_unit;
                    p.Ccr0.UnitValue = pat.Ccr0/Ccr_unit;
				    // CLcr is scaled by 1000/60 and by body surface area going into the model.
				    // Eds2Mwp divides by p.Bsa instead of pat.Bsa, so the round trip matches only
				    // while both surface areas agree. For example, CLcr 6 with Bsa 2 gives 200
				    // here.
				    p.CLcr.UnitValue = pat.CLcr*1000.0/60.0*pat.Bsa;
                    p.Sex.UnitValue = (double) pat.Sex;
                    p.Race.UnitValue = (double) pat.Race;
                    p.RFuncW.UnitValue = (double) pat.RFuncW;
                    p.RFunc.UnitValue = (double) pat.RFunc;
					p.LF.UnitValue = pat.LF;
                    p.Final();
				}
				// Read in some data again
	            mwp = pman.GetData<MwpData>("MwPharm");
	            if (mwp.Patient == null)
                    mwp.Patient = new MwpLib.Patient();
                mwp.Patient.Num = txtPatNum.Text;
                mwp.Patient.Name = txtPatName.Text;
                // txtPatDob must hold a numeric OLE date. A blank or text cell makes this cast
                // throw.
                mwp.Patient.Dob = DateTime.FromOADate((double) txtPatDob.Value);
				mwp.Patient.Sex = (int) pat.Sex;
                mwp.Patient.Address = txtPatAddress.Text;
                mwp.Patient.Zip = txtPatZip.Text;
                mwp.Patient.City = txtPatCity.Text;
                mwp.Patient.Doctor = txtPatDoctor.Text;
				mwp.Patient.Physician = txtPatPhysician.Text;
                mwp.Patient.Patho = txtPatPatho.Text;
                mwp.Patient.Ward = txtPatWard.Text;
                mwp.Patient.Room = txtPatRoom.Text;
				// Read in and merge history from worksheet with patient
				ReadHistory(false);
                // Read in drug, partial and regimen for user defined doses
                ReadDoseSettings();

                // Save new arguments
                pman.SetData<MwpData>("MwPharm", mwp);
			}
		}


        /// <summary>Transfer data from Edsims to MwPharm</summary>
		private void Eds2Mwp()
		{
			if (model != null && mwp != null) 
			{
                // Write in history from worksheet with patient
                WriteHistory();
                // Write in drug, partial and regimen for user defined doses
                WriteDoseSettings(false);

				TPatient p = model.FindObject<TPatient>("P", false);
				if (p != null)
				{
				    double Ccr_unit = 1.13120e-1;
                    // Final() runs before the values are read, so derived values such as Bsa
                    // reflect the current inputs. Mwp2Eds calls it after assigning for the same
                    // reason.
                    p.Final();
					PatLib.Patient pat = new PatLib.Patient(true); // This is in PatLib.Patient
                    // Copy to the MwPharm++ arguments object
					pat.Age = p.Age.UnitValue;
                    pat.Bw = p.Bw.UnitValue;
                    pat.Bh = p.Bh.UnitValue/100.0;
                    pat.KChild = p.KChild.UnitValue;
                    pat.dt = p.dt.UnitValue;
                    pat.Ccr1 = p.Ccr.UnitValue*Ccr_unit;
				    pat.Ccr0 = p.Ccr0.UnitValue*Ccr_unit;
                    // This is the inverse of the CLcr conversion in Mwp2Eds, using the model's own
                    // Bsa. A zero Bsa gives infinity or NaN, not an exception.
                    pat.CLcr = p.CLcr.UnitValue*60.0/1000.0/p.Bsa.UnitValue;
					pat.Sex = (PatLib.Patient.ESex) (int) p.Sex.Value;
					pat.Race = (PatLib.Patient.ERace) (int) p.Race.Value;
                    pat.RFuncW = (PatLib.Patient.ERFuncW) (int) p.RFuncW.Value;
					pat.RFunc =  (PatLib.Patient.ERFunc) (int) p.RFunc.Value;
					pat.LF = p.LF.UnitValue;
                    // The observation date is rebuilt from the birth date (an OLE Automation date
                    // in days) plus the model age, taking a year as 365 days. So 40 years adds
                    // 14600 days and drifts by about ten days against calendar years.
                    txtPatDom.Value = (double) txtPatDob.Value + pat.Age*365.0;
					pat.Calculate();
					WriteStatus(pat);
				}
                // Some model parameters have have to be reset (i.e., the clearance of compound not CL when clearance is covariate).
                // This is only true for exact dosing, where information is contained in the model. 
                resetUserRegimen = true;
            }
		}


		/// <summary>Read in the follow up data from the mwp history controls</summary>
		private void His2Pat()
		{
			// Assume that valid data is in the history controls. 
			// Take the latest research to estimate patient properties to overwrite the most recent properties.
		    TPatient p = model.FindObject<TPatient>("P", false);
            if (p != null)
            {
                if (p.Bw.Observations.Count > 0)
                    txtPatBw.Value = p.Bw.Observations.Last().UnitValue;
                if (p.Ccr.Observations.Count > 0)
                    txtPatCcr1.Value = p.Ccr.Observations.Last().UnitValue;
                if (p.LF.Observations.Count > 0)
                    txtPatLF.Value = p.LF.Observations.Last().UnitValue*100.0;
            }
		}
		#endregion

		#region Model patching =====

        /// <summary>Patch model to be compatible with MwPharm, set LF as covariate on clearance</summary>
        private void PatchModel()
        {
            if (model != null)
            {
                // The LF covariate is attached to only one clearance parameter: ME.k if it is
                // present and writable, otherwise ME.CL. NL.Vmax gets it in addition, whether or
                // not it is read-only. The model must contain a P.LF variable, or the indexer
                // throws.
                if (model.Parameters.ContainsKey("ME.k") && !model.Parameters["ME.k"].ReadOnly)
                    model.Parameters["ME.k"].CovarSymbol = model.Variables["P.LF"];
                else if (model.Parameters.ContainsKey("ME.CL") && !model.Parameters["ME.CL"].ReadOnly)
                    model.Parameters["ME.CL"].CovarSymbol = model.Variables["P.LF"];
                if (model.Parameters.ContainsKey("NL.Vmax"))
                    model.Parameters["NL.Vmax"].CovarSymbol = model.Variables["P.LF"];
            }
        }

		/// <summary>Remove the final curve from the results file, thus providing the initial conditions for a new simulation.</summary>
		private void DeleteInitialCurve()
		{
			// The stored results file holds the final curve, which becomes the next simulation's
			// starting state. Deleting it makes the next run start from initial conditions.
			string file = Application.StartupPath + @"\MwPharm++.ecx";
			if (File.Exists(file))
				File.Delete(file);
		}
        #endregion


        #region Dosing ======

        /// <summary>Setup dosing mode</summary>
		private void DosingInit()
		{
			// Worksheet handling
			// Charts
			chtBar = wsDosing.Shapes["chtBar"].Chart;
			chtLine = wsDosing.Shapes["chtLine"].Chart;
			// Text
			txtError = wsDosing.Range["txtError"];
			txtDrug = wsDosing.Range["txtDrug"];
			txtInput = wsDosing.Range["txtInput"];
            txtTdur = wsDosing.Range["txtTdur"];
            txtRef = wsDosing.Range["txtRef"];
			txtVar = wsDosing.Range["txtVar"];
			txtLoad = wsDosing.Range["txtLoad"];
			txtDose = wsDosing.Range["txtDose"];
			txtTint = wsDosing.Range["txtTint"];
			txtNdos = wsDosing.Range["txtNdos"];
			txtpSS = wsDosing.Range["txtpSS"];
			txtTmin = wsDosing.Range["txtTmin"];
			txtTmax = wsDosing.Range["txtTmax"];
			labTmin = wsDosing.Range["labTmin"];
			labTmax = wsDosing.Range["labTmax"];
			labMin = wsDosing.Range["labMin"];
			labMax = wsDosing.Range["labMax"];
			txtMin = wsDosing.Range["txtMin"];
			txtMax = wsDosing.Range["txtMax"];
			txtAve = wsDosing.Range["txtAve"];
			txtVmin = wsBar.Range["txtVmin"];
			txtVmax = wsBar.Range["txtVmax"];
			txtVave = wsBar.Range["txtVave"];
			txtFTint = wsBar.Range["txtFTint"];
			txtLTarget = wsSettings.Range["txtLTarget"];
			txtMTarget = wsSettings.Range["txtMTarget"];
			txtTarget = wsSettings.Range["txtTarget"];
			txtAlgo = wsSettings.Range["txtAlgo"];
			txtSpeed = wsSettings.Range["txtSpeed"];
			txtpSST = wsSettings.Range["txtpSST"];
			txtTinf = wsSettings.Range["txtTinf"];
			txtTtop = wsSettings.Range["txtTtop"];
			txtTdal = wsSettings.Range["txtTdal"];
            // Only the first cell of each unit list is kept as the current unit. The full lists
            // are stored separately below.
            txtDoseUnit = wsSettings.Range["DoseUnits"].Cells[0,0];
            txtTimeUnit = wsSettings.Range["TimeUnits"].Cells[0,0];
            txtTimeOut = wsSettings.Range["txtTimeOut"];
            txtTintMax = wsSettings.Range["txtTintMax"];
            txtEps = wsSettings.Range["txtEps"];
            txtNmax = wsSettings.Range["txtNmax"];
            txtOmax = wsSettings.Range["txtOmax"];
            txtITmax = wsSettings.Range["txtITmax"]; 
            // Named ranges
            Output = wsLine.Range["Output"];
            DoseUnits = wsSettings.Range["DoseUnits"];
            TimeUnits = wsSettings.Range["TimeUnits"];
            // Check boxes
            chxUser = new ShapeCheckBox(wsDosing.Shapes["chxUser"]);
            chxExact = new ShapeCheckBox(wsDosing.Shapes["chxExact"]);
            chxP1 = new ShapeCheckBox(wsDosing.Shapes["chxP1"]);
            chxP2 = new ShapeCheckBox(wsDosing.Shapes["chxP2"]);
            chxP3 = new ShapeCheckBox(wsDosing.Shapes["chxP3"]);
            chxP4 = new ShapeCheckBox(wsDosing.Shapes["chxP4"]);
            chxMin = new ShapeCheckBox(wsDosing.Shapes["chxMin"]);
            chxMax = new ShapeCheckBox(wsDosing.Shapes["chxMax"]);
            chxAve = new ShapeCheckBox(wsDosing.Shapes["chxAve"]);
            chxSS = new ShapeCheckBox(wsDosing.Shapes["chxSS"]);
            chxTmax = new ShapeCheckBox(wsDosing.Shapes["chxTmax"]);
            chxTmin = new ShapeCheckBox(wsDosing.Shapes["chxTmin"]);
            chxSingle = new ShapeCheckBox(wsDosing.Shapes["chxSingle"]);
            chxForced = new ShapeCheckBox(wsDosing.Shapes["chxForced"]);
            chxLog = new ShapeCheckBox(wsDosing.Shapes["chxLog"]);
            chxEVTmax = new ShapeCheckBox(wsSettings.Shapes["chxEVTmax"]);
            // Buttons
            butInsertDose = wsDosing.Shapes["butInsertDose"];
            // Other shapes
            txtChartTitle = wsDosing.Shapes["txtChartTitle"];
            // Turn series on or off
            ShowHideSeries(chxUser, 0);
            ShowHideSeries(chxExact, 1);
            ShowHideSeries(chxP1, 2);
            ShowHideSeries(chxP2, 3);
            ShowHideSeries(chxP3, 4);
            ShowHideSeries(chxP4, 5);
            ShowHideSeries(chxMin, 6);
            ShowHideSeries(chxMax, 7);
            ShowHideSeries(chxAve, 8);
        }


        /// <summary>Refresh the dosing window with the current argument data. Also write everything out.</summary>
		private void DosingWindow(IWorksheet ws)
		{
			UpdateWindow(ws);
            // Restore and control input flags
            txtNdos.Style = wbPlugin.Styles["mwpInput"];
            chxForced.Checked = false;
		}


        /// <summary>Update the dosing window with new data from the graphics or other sheet</summary>
        private bool DosingUpdate()
		{
            DosingWindow(wsDosing);
            // The stored data is reloaded before the dose settings are written, so
            // WriteDoseSettings works on the manager's current copy. If writing fails, nothing is
            // stored and no regimen is recalculated.
            mwp = pman.GetData<MwpData>("MwPharm"); //Get data before everything so we can clear the elements and set the right input flags
            if (!WriteDoseSettings(false))
                return false;
            pman.SetData<MwpData>("MwPharm", mwp);
            CalcRegimens();
            UpdateChartScaling();
            // Create a list of ranges
            cells = new List<IRange> { txtLoad, txtDose, txtTint, txtNdos, txtVmax, txtVmin, txtVave, txtFTint, txtInput, txtTdur, txtRef };
            return true;
		}


        /// <summary>Handle actions, buttons or similar on the worksheet. Write data to argument list.</summary>
        private void DosingAction(IShape shape)
        {
            // Each shape action first syncs the settings and re-analyses the model, so the button
            // handlers below see the current input and reference objects. The analysis result is
            // not checked.
            ReadDoseSettings();
            AnalyzeModel();
            pman.SetData<MwpData>("MwPharm", mwp);
            // Handle button clicks
            switch (shape.Name)
            {
                case "butInsertDose": InsertDose(false); break;
                case "butCopyExact": CopyRegimen(1); break;
                case "butCopyP1": CopyRegimen(2); break;
                case "butCopyP2": CopyRegimen(3); break;
                case "butCopyP3": CopyRegimen(4); break;
                case "butCopyP4": CopyRegimen(5); break;
                case "chxUser": ShowHideSeries(chxUser, 0); break;
                case "chxExact": ShowHideSeries(chxExact, 1); break;
                case "chxP1": ShowHideSeries(chxP1, 2); break;
                case "chxP2": ShowHideSeries(chxP2, 3); break;
                case "chxP3": ShowHideSeries(chxP3, 4); break;
                case "chxP4": ShowHideSeries(chxP4, 5); break;
                case "chxMin": ShowHideSeries(chxMin, 6); break;
                case "chxMax": ShowHideSeries(chxMax, 7); break;
                case "chxAve": ShowHideSeries(chxAve, 8); break;
                // Display-only options just redraw the current regimen. The single and forced
                // options change the calculation, so they reset the user regimen and recalculate.
                case "chxTmax": case "chxTmin": case "chxSS": DisplayReg(reg); break;
                case "chxSingle": case "chxForced": resetUserRegimen = true; CalcRegimens(); break;
                case "butDoseReport": PrintReport(); break;
            }
            UpdateChartScaling();
        }


        /// <summary>Handle ranges on the worksheet, which might have changed. Write data to argument list.</summary>
        private void DosingChange(IRange range)
        {
            // A cell without a defined name gets an empty name and matches no case below, but the
            // settings are still synced and the chart is rescaled.
            string name = range.Name == null ? "" : range.Name.Name;
            // Only an edit to the input cell counts as a new input. It makes WriteDoseSettings
            // reset the infusion duration, and that value is then written back to txtTdur.
            bool newInput = name == "txtInput";
            ReadDoseSettings();
            WriteDoseSettings(newInput);
            pman.SetData<MwpData>("MwPharm", mwp);
            if (newInput) // Adjust infusion duration and limit
                txtTdur.Value = mwp.Drug.Tdur;
            // Handle worksheet changes
            switch(name)
            {
                case "Regimen": case "txtLoad": case "txtDose": case "txtTint": case "txtNdos": UpdateRegimen(); break;
                case "txtVmax": case "txtVmin": case "txtVave": case "txtFTint": case "txtInput": case "txtRef": case "txtTdur":
                    resetUserRegimen = true; CalcRegimens(); break;
            }
            UpdateChartScaling();
        }


        /// <summary>Initialize and analyze current model</summary>
        private bool AnalyzeModel(bool newInput = false)
        {
            // Initialize everything
            input = null;
            robj = null;
            myvar = null;

            // Always check if there is an input
            if (model == null || model.Objects.Count <= 2)
            {
                if (model == null)
                    txtError.Value = "No model defined. Dose calculation not possible.";
                else
                    txtError.Value = "Invalid model. Dose calculation not possible.";
                pman.DoStatus("ERROR: Invalid model.");
                return false;
            }
            // Try to use the default parameters, if there is no entry for the roa or the parental input
            if (string.IsNullOrEmpty(mwp.Drug.Roa))
                mwp.Drug.Roa = "IN";
            if (string.IsNullOrEmpty(mwp.Drug.Ref))
                mwp.Drug.Ref = "R01";
            // Get valid input object and clear mwp information
            input = model.FindObject<TInput>(mwp.Drug.Roa, true);
            if (input != null)
            {
                mwp.Drug.Roa = input.Name;
                // Drug might have been specified in the model, which we prefer
                if (input.Substance != null && input.Substance.Name != "None")
                    mwp.Drug.Name = input.Substance.Name;
                else
                    input.Substance = new TSubstance(mwp.Drug.Name);
                // Monitoring target defaults to plasma for intravenous infusion
                if (!(input is TInfusion) && mwp.Drug.MTarget == EMTarget.AVE_AUTO)
                    mwp.Drug.MTarget = (EMTarget) Enum.Parse(typeof (EMTarget), txtMTarget.Text, true);
                // Set default infusion time and duration
                if (newInput)
                {
                    if (input is TInfusion)
                        mwp.Drug.Tdur = mwp.Drug.Tinf;
                    else
                        mwp.Drug.Tdur = 0.0;
                }
                // Check for absorption parameters and give warnings
                if (input is TAbsorption)
                {
                    TAbsorption a = input as TAbsorption;
                    if (a.k.Value == 0.0)
                        pman.DoStatus($"Warning: Absorption rate constant {a.k.FullName} is zero.");
                    else if (a.F.Value == 0.0)
                        pman.DoStatus($"Warning: Bioavailability {a.F.FullName} is zero.");
                }

            }
            else
            {
                pman.DoStatus("ERROR: DoseCalc requires a model with at least one input object.");
                return false;
            }
            // Get valid reference object
            robj = model.FindObject<TReference>(mwp.Drug.Ref, true);
            if (robj != null)
            {
                mwp.Drug.Ref = robj.Name;
                myvar = model.FindSymbol<TVariable>(robj.M.FullName, true); // Get the variable
                if (myvar == null)
                {
                    pman.DoStatus("ERROR: Missing target variable.");
                    return false;
                }
                // Adjust reference and set limits
                bool adjusted = false;
                // Missing limits are derived from each other. For example, Min 0 with Max 10 gives
                // Min 5, and Max 0 with Min 4 gives Max 8. When both are zero, the defaults 0.5
                // and 1.0 are used.
                if (robj.Min.Value == 0.0)
                {
                    robj.Min.Value = robj.Max.Value/2.0;
                    adjusted = true;
                }
                if (robj.Max.Value == 0.0)
                {
                    robj.Max.Value = robj.Min.Value*2.0;
                    adjusted = true;
                }
                if (robj.Min.Value == 0.0 || robj.Max.Value == 0.0)
                {
                    robj.Max.Value = 1.0;
                    robj.Min.Value = 0.5;
                    adjusted = true;
                }
                // The average is moved to the midpoint whenever it lies outside the range. For
                // example, Min 5 and Max 10 give Ave 7.5.
                if (robj.Ave.Value < robj.Min.Value || robj.Ave.Value > robj.Max.Value)
                    robj.Ave.Value = (robj.Min.Value + robj.Max.Value)/2.0;
                if (adjusted)
                    pman.DoStatus("Warning: Minimum and/or maximum target level was missing. Using default values!");
                // Sort values
                var values = new[] { robj.Min.Value, robj.Ave.Value, robj.Max.Value };
                Array.Sort(values);
                robj.Min.Value = values[0];
                robj.Ave.Value = values[1];
                robj.Max.Value = values[2];
            }
            else
            {
                pman.DoStatus("ERROR: DoseCalc requires a model with at least one reference object.");
                return false;
            }
            return true;
        }
        #endregion
    }
}
