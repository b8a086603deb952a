/*
 * Moves settings between the property worksheets of the workbook view and the model. Two writers
 * fill the PropertiesSys sheet with option constants and external symbols. Loaders read
 * simulation, fit, object and event values back into modelInfo, the given object or the
 * application settings. Dropdown cells become enum values by their position in the cell's
 * validation list, split on the culture's list separator, and numeric cells fall back to the
 * defaults given to MathExt.Convert.
 */
using System;
using System.Linq;
using System.Text;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.MatLib;
using Plu= Sysatro.Edsim.PluLib;
using System.Windows.Forms;

namespace Sysatro.Edsim
{
	public partial class MainForm: Form
	{
//------------------------------------------------------------------------------
#region Properties worksheets
//------------------------------------------------------------------------------

		private void WriteConstantOptions(TObject o)
		{
			if(o== null) return;
			SetupReadOnlySheet(o);
			var wsSys= workbookView.ActiveWorkbook.Worksheets["PropertiesSys"];
			// Protection is lifted so the writes below reach locked cells, and the earlier state
			// is put back at the end.
			bool protect= wsSys.ProtectContents; wsSys.ProtectContents= false;
			// The checkbox state is passed to GetSortedTypedSymbols to choose which options are
			// listed.
			bool doFull= Plu.SpecialCells.GetCheckBox(wsSys.Range["rcbOptionFull"]);
			int k= 0;
			// Row k holds one option: the name goes under varOption, and the setting goes one
			// column right of valOption.
			foreach(TOptConstant opt in GetSortedTypedSymbols(o,doFull))
			{
				wsSys.Range["varOption"].Offset(k,0).Value= opt.FullName;
				wsSys.Range["valOption"].Offset(k,1).Value= opt.Option;
				Plu.SpecialCells.AddComment(wsSys.Range["varOption"].Offset(k,0),"@ "+opt.Description,2.5,0.5);
				// Read-only options get no listbox and no colouring, but every option still
				// advances k, so rows stay contiguous.
				if(opt.ReadOnly) k++; else
				{
					Plu.SpecialCells.AddListbox(wsSys.Range["valOption"].Offset(k,1),opt.Options);
					// The cell beside the name is light blue when the value differs from its
					// default Vdef after rounding, and light green when it matches.
					if(!AreEqualRounded(opt.Value,opt.Vdef))
						wsSys.Range["varOption"].Offset(k,1).Interior.Color= SpreadsheetGear.Colors.LightBlue;
					else
						wsSys.Range["varOption"].Offset(k,1).Interior.Color= SpreadsheetGear.Colors.LightGreen;
					k++;
				}
			}
			wsSys.ProtectContents= protect;
		}

		/// <summary>
		/// Lists the object's external symbols, one row each from varParameter down, after
		/// ResetInputSheet has prepared the input sheet.
		/// </summary>
		private void WriteSymbolList(TObject o)
		{
			if(o== null) return;
			ResetInputSheet(o);
			var wsSys= workbookView.ActiveWorkbook.Worksheets["PropertiesSys"];
			bool protect= wsSys.ProtectContents; wsSys.ProtectContents= false;
			bool doFull= Plu.SpecialCells.GetCheckBox(wsSys.Range["rcbParameterFull"]);
			int k= 0;
			foreach(TSymbol par in GetSortedExternals(o,doFull))
			{
				wsSys.Range["varParameter"].Offset(k,0).Value= par.FullName;
				wsSys.Range["valParameter"].Offset(k,1).Value= par.ExtName;
				Plu.SpecialCells.AddComment(wsSys.Range["varParameter"].Offset(k,0),"@ "+par.Description,2.5,0.5);
				k++;
			}
			wsSys.ProtectContents= protect;
		}

		/// <summary>
		/// With apply false only the end-time unit is taken and the stored end time is kept, while
		/// every other setting is read in both cases.
		/// </summary>
		private void LoadSimSettings(bool apply=true)
		{
			var ws= workbookView.ActiveWorkbook.Worksheets["PropertiesSys"];
			TSystem sys= modelInfo.Sys;
			SimSet sis= modelInfo.SimSet;
			TPlotSet pls= modelInfo.PlotSet;

			// The unit name sits two columns right of varTend, and the simulation time Tsim is
			// given the same unit.
			sys.Tend.Unit= sys.Tend.Quantity.Units[ws.Range["varTend"].Offset(0,2).Value.ToString()];
			sys.Tsim.Unit= sys.Tend.Unit;
			if(apply)
			{
				sys.Tend.UnitValue= MathExt.Convert<double>(ws.Range["valTend"].Value,null,0);
				// Vbak keeps a copy of the end time that was just entered.
				sys.Tend.Vbak= sys.Tend.Value;
			}
			sis.Xres= (int)MathExt.Convert<double>(ws.Range["varXres"].Value,null,1000);
			sis.dXint= MathExt.Convert<double>(ws.Range["varDXint"].Value,null,0.1);
			sis.dXfac= MathExt.Convert<double>(ws.Range["varDXfac"].Value,null,0.15);
			sis.Yerr= MathExt.Convert<double>(ws.Range["varYerr"].Value,null,1e-6);
			sis.Xerr= MathExt.Convert<double>(ws.Range["varXerr"].Value,null,1e-6);
			sis.Profile.Tdal= MathExt.Convert<double>(ws.Range["varTdal"].Value,null,0);
			sis.Profile.Ttop= MathExt.Convert<double>(ws.Range["varTtop"].Value,null,0);
			char[] sep= Culture.TextInfo.ListSeparator.ToCharArray();
			// Example: with separator ";" and validation list "first;second", a cell holding
			// "second" gives index 1, the enum member with value 1.
			sis.IntMethod= (IntMethod)Array.IndexOf(ws.Range["intMethod"].Validation.Formula1.Split(sep),ws.Range["intMethod"].Value);
			sis.Preset.DetectPeak= (PeakDetect)Array.IndexOf(ws.Range["detectPeak"].Validation.Formula1.Split(sep),ws.Range["detectPeak"].Value);
			sis.Preset.DetectLevel= (LevelDetect)Array.IndexOf(ws.Range["detectLevel"].Validation.Formula1.Split(sep),ws.Range["detectLevel"].Value);
			sis.Preset.NormOutput= Plu.SpecialCells.GetCheckBox(ws.Range["rcbNormOutput"]);
			sis.Preset.ObsOutput= Plu.SpecialCells.GetCheckBox(ws.Range["rcbObsOutput"]);
			sis.Preset.EventOutput= Plu.SpecialCells.GetCheckBox(ws.Range["rcbEventOutput"]);
			sis.Preset.UseProfile= Plu.SpecialCells.GetCheckBox(ws.Range["rcbUseProfile"]);
			// Aborting on steady state is always cleared here, whatever the sheet shows.
			sis.Preset.AbortOnSS= false;
			pls.Xlog= Plu.SpecialCells.GetCheckBox(ws.Range["rcbXlog"]);
			pls.Ylog= Plu.SpecialCells.GetCheckBox(ws.Range["rcbYlog"]);
			pls.Xgrid= Plu.SpecialCells.GetCheckBox(ws.Range["rcbXgrid"]);
			pls.Ygrid= Plu.SpecialCells.GetCheckBox(ws.Range["rcbYgrid"]);
			// Links are resolved by name, and the "as TVariable" casts give null when the symbol
			// found is not a variable.
			sis.Profile.EventObject= FindObjectByName(ws.Range["linkEvent"].Value);
			sis.Profile.ProfileVar= FindSymbolByFullName(ws.Range["linkResource"].Value) as TVariable;
			pls.Xvar= FindSymbolByFullName(ws.Range["linkX"].Value) as TVariable;
			pls.Yvar= FindSymbolByFullName(ws.Range["linkY"].Value) as TVariable;
		}

		private void LoadFitSettings(bool apply=true)
		{
			var ws= workbookView.ActiveWorkbook.Worksheets["PropertiesSys"];
			FitSet fis= modelInfo.FitSet;
			TSystem sys= modelInfo.Sys;
			char[] sep= Culture.TextInfo.ListSeparator.ToCharArray();
			fis.Method= (FitMethod)Array.IndexOf(ws.Range["fitMethod"].Validation.Formula1.Split(sep),ws.Range["fitMethod"].Value);
			fis.Stop= MathExt.Convert<double>(ws.Range["valStop"].Value,null,1e-8);
			fis.MaxIter= (int)MathExt.Convert<double>(ws.Range["varMaxIter"].Value,null,0);
			fis.OutIter= (int)MathExt.Convert<double>(ws.Range["varOutIter"].Value,null,1);
			fis.PFactor= (int)MathExt.Convert<double>(ws.Range["varPFactor"].Value,null,10);
			fis.Bayes= Plu.SpecialCells.GetCheckBox(ws.Range["rcbBayes"]);
			fis.PorrBayes= Plu.SpecialCells.GetCheckBox(ws.Range["rcbPorrBayes"]);
			// A Bayes run needs fit parameters, so the working model is rebuilt and its parameters
			// with FitMode above zero are counted. With none, the Bayes panel is closed and Bayes
			// is switched off.
			if(fis.Bayes)
			{
				modelInfo.Model= BuildWorkModel();
				var pars= ((TModel)modelInfo.Model).Parameters.Values;
				int n= pars.Count(m => m.FitMode> 0);
				if(n== 0)
				{
					logger.Out("No fit parameters in model",null);
					ToggleSplitPanel(ChartSplit,BayesToolButton,false);
					fis.Bayes= false;
				}
			}
			// PorrBayes is kept only while Bayes stays on.
			if(!fis.Bayes)
				fis.PorrBayes= false;
		}

		/// <summary>
		/// Copies colour pickers and checkboxes into the user settings and saves them. It then
		/// rescales the GUI and toolbar so the scaling options take effect at once.
		/// </summary>
		private void SaveAppSettings(bool apply=true)
		{
			var ws= workbookView.ActiveWorkbook.Worksheets["PropertiesSys"];
			global::Edsim.Properties.Settings.Default.DesktopColor= Plu.SpecialCells.GetColorPicker(ws.Range["pickDesk"]);
			global::Edsim.Properties.Settings.Default.ObjectColor= Plu.SpecialCells.GetColorPicker(ws.Range["pickWire"]);
			global::Edsim.Properties.Settings.Default.LinkColor= Plu.SpecialCells.GetColorPicker(ws.Range["pickLink"]);
			global::Edsim.Properties.Settings.Default.StartExcel= Plu.SpecialCells.GetCheckBox(ws.Range["startExcel"]);
			global::Edsim.Properties.Settings.Default.StartVisio= Plu.SpecialCells.GetCheckBox(ws.Range["startVisio"]);
			global::Edsim.Properties.Settings.Default.ErrorDialog= Plu.SpecialCells.GetCheckBox(ws.Range["errorDialog"]);
			
			global::Edsim.Properties.Settings.Default.LargeButtons= Plu.SpecialCells.GetCheckBox(ws.Range["rcbLargeButtons"]);
			
			global::Edsim.Properties.Settings.Default.ScaleDiagram= Plu.SpecialCells.GetCheckBox(ws.Range["rcbScaleDiagram"]);
			global::Edsim.Properties.Settings.Default.ScaleInput= Plu.SpecialCells.GetCheckBox(ws.Range["rcbScaleInput"]);
			global::Edsim.Properties.Settings.Default.ScaleOutput= Plu.SpecialCells.GetCheckBox(ws.Range["rcbScaleOutput"]);
			global::Edsim.Properties.Settings.Default.ScalePlugIns= Plu.SpecialCells.GetCheckBox(ws.Range["rcbScalePlugIns"]);
			
			global::Edsim.Properties.Settings.Default.IniCurve= Plu.SpecialCells.GetCheckBox(ws.Range["rcbIniCurve"]);
			global::Edsim.Properties.Settings.Default.PopCurve= Plu.SpecialCells.GetCheckBox(ws.Range["rcbPopCurve"]);
			global::Edsim.Properties.Settings.Default.Save();
			GuiScale(true);
			ApplyToolbarScale(); 
		}

		private void LoadObjectDetails(TObject o, bool usePlus= true)
		{
			if(o== null) return;
			var ws= workbookView.ActiveWorkbook.Worksheets["PropertiesObj"];
			// The lock state of rcbProtect acts as the flag: the substance is only rebuilt from
			// the sheet while that cell is unlocked.
			bool protect= ws.Range["rcbProtect"].Locked;
			if(!protect)
			{
				// The default substance applies when the name cell is empty, and a name without a
				// value uses the single-argument constructor.
				o.Substance= new TSubstance("Substance 1",1.0);
				if(ws.Range["varSubstance"].Value!= null)
				{
					if(ws.Range["valSubstance"].Value!= null)
						o.Substance= new TSubstance(ws.Range["varSubstance"].Value.ToString(),MathExt.Convert<double>(ws.Range["valSubstance"].Value,1.0));
					else
						o.Substance= new TSubstance(ws.Range["varSubstance"].Value.ToString());
				}
			}
			o.LinkObject= null;
			o.LinkObject= FindObjectByName(ws.Range["linkPort"].Value);
			// The event link is cleared first and only read back when its cell is unlocked, so a
			// locked cell leaves the object without an event link.
			o.EventObject= null;
			if(!ws.Range["linkEvent"].Locked)
				o.EventObject= FindObjectByName(ws.Range["linkEvent"].Value);
			o.Interactant= Plu.SpecialCells.GetCheckBox(ws.Range["rcbInputHide"]);
			o.Notes= "";
			// Each row's text in the first column is appended with a newline.
			object[,] notes= (object[,])ws.Range["notesObj"].Value;
			for(int i=0;i<notes.Length;i++)
			{
				if(notes[i,0]!= null) o.Notes+= notes[i,0].ToString();
				o.Notes+= Environment.NewLine;
			}
			// TrimEnd strips the trailing line break characters, including those left by empty
			// last rows.
			o.Notes= o.Notes.TrimEnd(Environment.NewLine.ToCharArray());
			if(!ws.Range["addEvents"].Locked)
			{
				var events= ws.Range["addEvents"];
				// The start area is locked when the object has no events.
				ws.Range["addStart"].Locked= !o.hasEvents;
				if(o.hasEvents)
				{
					int k= 0;
					// The units of the event constants are read from the row below addStart, one
					// column per constant, in GetEventConstants order.
					foreach(TSymbol qux in GetEventConstants(o))
						qux.Unit= ResolveUnit(qux.Unit,ws.Range["addStart"].Offset(1,k++).Value,null);
					// With usePlus false only the units are updated and the existing events are
					// kept.
					if(!usePlus) return;
					o.Events.Clear();
					// Columns per row are time, dem0, conv, rem0 and the maximum count (default
					// 1). Rows with an empty time cell are skipped, and a yellow time cell marks
					// the event as excluded.
					for(int i=0;i<events.RowCount;i++)
					{
						double time= MathExt.Convert<double>(events.Cells[i,0].Value,null,0);
						if(events.Cells[i,0].Value== null) continue;
						double dem0= MathExt.Convert<double>(events.Cells[i,1].Value,null,0);
						double conv= MathExt.Convert<double>(events.Cells[i,2].Value,null,0);
						double rem0= MathExt.Convert<double>(events.Cells[i,3].Value,null,0);
						double events_max= MathExt.Convert<double>(events.Cells[i,4].Value,null,1);
						var evnt= o.AddUnitEvent(time,dem0,conv,rem0,(int)events_max);
						evnt.Exclude= events.Cells[i,0].Interior.Color== SpreadsheetGear.Colors.Yellow;
					}
					// Rows may be entered in any order, so events are sorted after loading.
					o.SortEvents();
				}
			}
		}

#endregion
	}
}
