/*
 * Fills the main form's SpreadsheetGear worksheets from the loaded model's settings and from the
 * application's saved preferences. Each method fetches its worksheet from the active workbook by
 * name and saves its ProtectContents flag. It then turns protection off while it writes values and
 * adds checkbox, listbox, numeric and color-picker cells through SpecialCells, and finally
 * restores the saved flag. ResetInputSheet rebuilds the variable area for one object, and the
 * three fill methods copy modelInfo's simulation, plot and fit settings, or Settings.Default
 * values, into named cells after calling a clearing helper.
 */
using System;
using System.Windows.Forms;
using SpreadsheetGear;
using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim
{
	// ----------------------------------------------------------------------------------------------
	// MainForm - main form
	// ----------------------------------------------------------------------------------------------
	public partial class MainForm : Form
	{

		#region Method

		// ------------------------------------------------------------------------------------------
		private void ResetInputSheet(TObject RenObj = null)
		{
			// update variable list
			IWorksheet Sheet = workbookView.ActiveWorkbook.Worksheets[STR.TWN];

			// The caller's protection state is kept so it can be put back at the end, whatever it
			// was; cells are written and relocked only while protection is off.
			bool XXX = Sheet.ProtectContents;
			Sheet.ProtectContents = false;

			// The checkbox value is read before the variable area is cleared and is re-added with
			// the same value further down, so the isolate-only flag survives the reset.
			bool CheckVars = SpecialCells.GetCheckBox(Sheet.Range[STR.KFIXSELVAR]);

			// remove all variables
			IRange Range = SpecialCells.UsedRange(Sheet.Range[STR.KVAR]);
			// Every cell of the used range starting at KVAR is emptied, locked and painted white,
			// so when RenObj is null the whole area ends up locked.
			Range.ClearComments();
			Range.Value = null;
			Range.Locked = true;
			Range.Interior.Color = Colors.White;

			// unlock editable variables
			if (RenObj != null) {

				int I = 0;

				foreach (TSymbol Var in GetSortedExternals(RenObj, CheckVars)) {

					if (!Var.ExtFix) Sheet.Range[STR.KVAR].Offset(I, 1).Locked = false;
					I++;
				}
			}

			// set isolate only flag
			SpecialCells.AddCheckBox(Sheet.Range[STR.KFIXSELVAR], CheckVars, true);

			// reset protection status
			Sheet.ProtectContents = XXX;

			// color cells by lock state
			ColorCellsByLock(SpecialCells.UsedRange(Sheet.Range[STR.KVAR]));
		}

		// ------------------------------------------------------------------------------------------
		private void FillSimulationSheet()
		{
			// interface - setup
			ClearInputSheet();

			IWorksheet Sheet = workbookView.ActiveWorkbook.Worksheets[STR.TSET];

			// Sys, SimSet and PlotSet are read from modelInfo and dereferenced without null
			// checks, so a model must already be loaded.
			TSystem Sys = modelInfo.Sys;
			ModSim.SimSet Sso = modelInfo.SimSet;
			TPlotSet Pst = modelInfo.PlotSet;

			// disable protection
			bool XXX = Sheet.ProtectContents;
			Sheet.ProtectContents = false;

			// add or update unit option listbox
			SpecialCells.AddListbox(Sheet.Range[STR.KSeTUnit].Offset(0, 2), GetUnitNames(Sys.Tend.Unit.Quantity), "");
			// The unit listbox sits two columns right of KSeTUnit and offers the unit names of the
			// same quantity as the end time's unit.
			Sheet.Range[STR.KSeTUnit].Offset(0, 2).Validation.ErrorTitle = STR.IERRUNET;

			// parse settings
			Sheet.Range[STR.KSeTUnitV].Value = Sys.Tend.UnitValue;
			Sheet.Range[STR.KSeTUnit].Offset(0, 2).Value = Sys.Tend.Unit.Name;
			Sheet.Range[STR.KSeSXres].Value = Sso.Xres;
			Sheet.Range[STR.KSEExint].Value = Sso.dXint;
			Sheet.Range[STR.KSeExfac].Value = Sso.dXfac;
			Sheet.Range[STR.KSeYinf].Value = Sso.Yerr;
			Sheet.Range[STR.KSeXinf].Value = Sso.Xerr;
			Sheet.Range[STR.KSeTdal].Value = Sso.Profile.Tdal;
			Sheet.Range[STR.kSeTtop].Value = Sso.Profile.Ttop;

			// An unset plot variable clears its cell, so a name from a previous model does not
			// remain.
			if (Pst.Xvar != null) Sheet.Range[STR.KpLvarX].Value = Pst.Xvar.FullName;
			else Sheet.Range[STR.KpLvarX].Value = null;

			if (Pst.Yvar != null) Sheet.Range[STR.KpLvarY].Value = Pst.Yvar.FullName;
			else Sheet.Range[STR.KpLvarY].Value = null;

			// text options
			char[] Sep = Culture.TextInfo.ListSeparator.ToCharArray();
			// Each enum value is used as an index into the option list held in the list cell's
			// validation Formula1, split on the culture's list separator. For example, with
			// Formula1 "Euler;RK4;BDF", separator ";" and IntMethod 1, the cell receives "RK4".
			// The enum order must therefore match the list order.
			Sheet.Range[STR.kIntM].Value = Sheet.Range[STR.KIntMlist].Validation.Formula1.Split(Sep)[(int)Sso.IntMethod];
			Sheet.Range[STR.KPrDetU].Value = Sheet.Range[STR.KPrDetUlist].Validation.Formula1.Split(Sep)[(int)Sso.Preset.DetectPeak];
			Sheet.Range[STR.KPrDetD].Value = Sheet.Range[STR.KPrDetDlist].Validation.Formula1.Split(Sep)[(int)Sso.Preset.DetectLevel];

			// check boxes
			SpecialCells.AddCheckBox(Sheet.Range[STR.KsETnorm], Sso.Preset.NormOutput, false);
			SpecialCells.AddCheckBox(Sheet.Range[STR.KsEsave], Sso.Preset.ObsOutput, false);
			SpecialCells.AddCheckBox(Sheet.Range[STR.KsETEx], Sso.Preset.EventOutput, false);
			SpecialCells.AddCheckBox(Sheet.Range[STR.KPrEXY], Sso.Preset.UseProfile, false);

			SpecialCells.AddCheckBox(Sheet.Range[STR.KPlogx], Pst.Xlog, false);
			SpecialCells.AddCheckBox(Sheet.Range[STR.KPlogY], Pst.Ylog, false);

			SpecialCells.AddCheckBox(Sheet.Range[STR.KPlgdx], Pst.Xgrid, false);
			SpecialCells.AddCheckBox(Sheet.Range[STR.KPlgdY], Pst.Ygrid, false);

			// numeric fields
			SpecialCells.AddNumeric(Sheet.Range[STR.KpLfrqL], false, 100, 10000);
			// The X and Y plot limits accept values from -1e100 to 1e100 with the flag set to
			// true. The frequency field above is limited to 100–10000, and the two T limits below
			// use narrower ranges.
			SpecialCells.AddNumeric(Sheet.Range[STR.KpLminX], true, -1e100, 1e100);
			SpecialCells.AddNumeric(Sheet.Range[STR.KpLmaxX], true, -1e100, 1e100);
			SpecialCells.AddNumeric(Sheet.Range[STR.KpLminY], true, -1e100, 1e100);
			SpecialCells.AddNumeric(Sheet.Range[STR.KpLmaxY], true, -1e100, 1e100);
			SpecialCells.AddNumeric(Sheet.Range[STR.KpLminT], false, -1e2, 1e2);
			SpecialCells.AddNumeric(Sheet.Range[STR.KpLmaxT], false, 0, 1e2);

			// event object
			if (Sso.Profile.EventObject != null && GetMethodObjectNames().Contains(Sso.Profile.EventObject.Name))
				Sheet.Range[STR.KSeEvOb].Value = Sso.Profile.EventObject.Name;

			// profile variable
			if (Sso.Profile.ProfileVar != null && GetStateVarList(true).Contains(Sso.Profile.ProfileVar.FullName))
				Sheet.Range[STR.KSePrVar].Value = Sso.Profile.ProfileVar.FullName;

			// list boxes
			SpecialCells.AddListbox(Sheet.Range[STR.KPrEobL], GetMethodObjectNames(), "");

			// variable list values
			SpecialCells.AddListbox(Sheet.Range[STR.KPrEvaL], GetStateVarList(false), STR.IPROFVARA);
			// The profile listbox is built with GetStateVarList(true), the same filter used above
			// to check whether ProfileVar may be shown. The activity and plot-Y lists use false.
			SpecialCells.AddListbox(Sheet.Range[STR.KPrEsL], GetStateVarList(true), STR.IPROFVARS);
			SpecialCells.AddListbox(Sheet.Range[STR.KPlyvL], GetStateVarList(false), STR.IPLOTVARY);

			// reset protection status
			Sheet.ProtectContents = XXX;
		}

	
		// ------------------------------------------------------------------------------------------
		private void FillFitSheet()
		{
			// interface - fitting
			ClearSheetContents();

			// This method follows the same sequence as the setup sheet, but it clears with
			// ClearSheetContents instead of ClearInputSheet.
			IWorksheet Sheet = workbookView.ActiveWorkbook.Worksheets[STR.TFIT];

			ModFit.FitSet Fst = modelInfo.FitSet;

			// disable protection
			bool XXX = Sheet.ProtectContents;
			Sheet.ProtectContents = false;

			// parse settings
			SpecialCells.AddCheckBox(Sheet.Range[STR.KFbAyes], Fst.Bayes, false);
			SpecialCells.AddCheckBox(Sheet.Range[STR.KFbAPlot], Fst.PorrBayes, false);

			char[] Sep = Culture.TextInfo.ListSeparator.ToCharArray();
			// The fit method name is chosen by index from the KFmTdlist validation list, in the
			// same way as the integration method.
			Sheet.Range[STR.kFmTd].Value = Sheet.Range[STR.KFmTdlist].Validation.Formula1.Split(Sep)[(int)Fst.Method];
			Sheet.Range[STR.KFStAc].Value = Fst.Stop;
			Sheet.Range[STR.KFmItM].Value = Fst.MaxIter;
			Sheet.Range[STR.KFItNr].Value = Fst.OutIter;
			Sheet.Range[STR.KFmFac].Value = Fst.PFactor;

			// Numeric validation is added after the values are written: stopping accuracy is
			// limited to 1e-12–1e-2, iteration counts to 0–int.MaxValue, and the factor to 1–1000.
			SpecialCells.AddNumeric(Sheet.Range[STR.KFStAc], false, 1e-12, 1e-2);
			SpecialCells.AddNumeric(Sheet.Range[STR.KFmItM], false, 0, int.MaxValue);
			SpecialCells.AddNumeric(Sheet.Range[STR.KFItNr], false, 0, int.MaxValue);
			SpecialCells.AddNumeric(Sheet.Range[STR.KFmFac], false, 1, 1e3);

			// reset protection status
			Sheet.ProtectContents = XXX;
		}

		// ------------------------------------------------------------------------------------------
		private void FillOptionsSheet()
		{
			// interface - options
			RemoveSpecialCellsFromSheet();

			IWorksheet Sheet = workbookView.ActiveWorkbook.Worksheets[STR.TOPT];

			// disable protection
			bool XXX = Sheet.ProtectContents;
			Sheet.ProtectContents = false;

			// setup color picker
			SpecialCells.AddColorPicker(Sheet.Range[STR.KODC], global::Edsim.Properties.Settings.Default.DesktopColor, false);
			SpecialCells.AddColorPicker(Sheet.Range[STR.KOOC], global::Edsim.Properties.Settings.Default.ObjectColor, false);
			SpecialCells.AddColorPicker(Sheet.Range[STR.KOLC], global::Edsim.Properties.Settings.Default.LinkColor, false);

			// check boxes
			SpecialCells.AddCheckBox(Sheet.Range[STR.KSACE], global::Edsim.Properties.Settings.Default.StartExcel, false);
			SpecialCells.AddCheckBox(Sheet.Range[STR.KSACV], global::Edsim.Properties.Settings.Default.StartVisio, false);
			SpecialCells.AddCheckBox(Sheet.Range[STR.KSEDM], global::Edsim.Properties.Settings.Default.ErrorDialog, false);
			SpecialCells.AddCheckBox(Sheet.Range[STR.KSDLB], global::Edsim.Properties.Settings.Default.LargeButtons, false);
			SpecialCells.AddCheckBox(Sheet.Range[STR.KSDSD], global::Edsim.Properties.Settings.Default.ScaleDiagram, false);
			SpecialCells.AddCheckBox(Sheet.Range[STR.KSDSDI], global::Edsim.Properties.Settings.Default.ScaleInput, false);
			SpecialCells.AddCheckBox(Sheet.Range[STR.KSDSO], global::Edsim.Properties.Settings.Default.ScaleOutput, false);
			SpecialCells.AddCheckBox(Sheet.Range[STR.KSDPI], global::Edsim.Properties.Settings.Default.ScalePlugIns, false);
			SpecialCells.AddCheckBox(Sheet.Range[STR.KPLCU], global::Edsim.Properties.Settings.Default.IniCurve, false);
			SpecialCells.AddCheckBox(Sheet.Range[STR.KPFPC], global::Edsim.Properties.Settings.Default.PopCurve, false);

			// reset protection status
			Sheet.ProtectContents = XXX;
		}
		#endregion
	}
}
