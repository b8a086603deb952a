/*
 * Fills three worksheets of the active workbook with data about one model object: Sheet1 with its
 * properties, substance, links, notes and event table; Sheet2 with the observed values of its
 * variables; Sheet3 with parameters and their pairwise correlations. Each method returns at once
 * on a null object and runs a sheet setup helper first. It then saves the sheet's ProtectContents
 * flag, clears it while writing and restores it at the end. List boxes, check boxes, numeric
 * validation and cell comments are added through PluLib.SpecialCells, with names and units taken
 * from form helpers.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using MindFusion.Drawing;
using MindFusion.Diagramming;

using SecureLoader;

namespace Sysatro.Edsim
{
	public partial class MainForm:Form
	{
		// ============
		// Object sheet
		// ============

		/// <summary>Writes the properties of an object in the object sheet.</summary>
		/// <param name="a">A reference to the object.</param>
		private void FillObjectSheet(ModLib.TObject a)
		{
			if (a == null) { return; }
			PopulateMainSheet(a);

			SpreadsheetGear.IWorksheet sheet1 = workbookView.ActiveWorkbook.Worksheets["Sheet1"];
			// Protection is lifted so the value writes and Locked changes below take effect; the
			// saved flag is restored at the end, so an early return added in between would leave
			// the sheet unprotected.
			bool isLocked = sheet1.ProtectContents; sheet1.ProtectContents = false;

			sheet1.Range["$C$2"].Value = a.Name;
			sheet1.Range["$C$3"].Value = a.GetType().Name;
			if (a.Substance != null)
			{
				// The substance list box is attached only when its cell is unlocked, while the
				// substance name and molecular weight are written in either case.
				if (!sheet1.Range[AssemblyLoader.ReadBootstrapText(15352)].Locked)
				{
					List<string> substances = GetSubstanceNames();
					PluLib.SpecialCells.AddListbox(sheet1.Range[AssemblyLoader.ReadBootstrapText(15374)], substances, "");
					sheet1.Range[AssemblyLoader.ReadBootstrapText(15396)].Validation.InputTitle = AssemblyLoader.ReadBootstrapText(15418);
				}
				sheet1.Range[AssemblyLoader.ReadBootstrapText(15434)].Value = a.Substance.Name;
				sheet1.Range[AssemblyLoader.ReadBootstrapText(15456)].Value = a.Substance.MolWeight;
			}
			else
			{
				// Without a substance, fixed text goes into the two cells that otherwise hold the
				// name and molecular weight.
				sheet1.Range[AssemblyLoader.ReadBootstrapText(15478)].Value = AssemblyLoader.ReadBootstrapText(15500);
				sheet1.Range[AssemblyLoader.ReadBootstrapText(15540)].Value = AssemblyLoader.ReadBootstrapText(15562);
			}
			PluLib.SpecialCells.AddCheckBox(sheet1.Range[AssemblyLoader.ReadBootstrapText(15602)], a.Interactant, false);
			// Restricts the cell to values from 1 to 1e6, with the log flag off.
			PluLib.SpecialCells.AddNumeric(sheet1.Range[AssemblyLoader.ReadBootstrapText(15628)], false, 1, 1e+06);

			ShapeNode node = diagram.FindNodeById(a.Name) as ShapeNode;
			if (node != null)
			{
				// The settings color is the fallback when the node has no brush; otherwise the
				// brush color is passed as an ARGB integer.
				int color = global::Edsim.Properties.Settings.Default.ObjectColor;
				if (node.Brush != null)
				{
					color = ((SolidBrush) node.Brush).Color.ToArgb();
				}
				PluLib.SpecialCells.AddColorPicker(sheet1.Range[AssemblyLoader.ReadBootstrapText(15650)], color, false);
			}
			if (a.LinkObject != null)
			{
				sheet1.Range[AssemblyLoader.ReadBootstrapText(15676)].Value = a.LinkObject.Name;
			}
			PluLib.SpecialCells.AddListbox(sheet1.Range[AssemblyLoader.ReadBootstrapText(15700)], GetCompatibleObjectNames(a), "");

			List<string> methodObjects = GetMethodObjectNames();
			// The event-object list box appears only when the object has the named method and at
			// least one method object exists. The current event object is written only if its name
			// is in that list, so a reference to anything else leaves the cell empty.
			bool hasEventObject = a.hasMethod(AssemblyLoader.ReadBootstrapText(15724)) && methodObjects.Count > 0;
			if (hasEventObject)
			{
				if (a.EventObject != null && methodObjects.Contains(a.EventObject.Name))
				{
					sheet1.Range[AssemblyLoader.ReadBootstrapText(15738)].Value = a.EventObject.Name;
				}
				PluLib.SpecialCells.AddListbox(sheet1.Range[AssemblyLoader.ReadBootstrapText(15764)], methodObjects, "");
			}
			bool hasEvents = a.hasMethod(AssemblyLoader.ReadBootstrapText(15790)) || a.hasMethod(AssemblyLoader.ReadBootstrapText(15808)) || a.hasMethod(AssemblyLoader.ReadBootstrapText(15828));

			if (a.Notes != null && a.Notes != "")
			{
				// Notes are split on paragraph tags, one piece per row below E1, and pieces past
				// the range's row count are dropped. StringSplitOptions.None keeps empty pieces,
				// so "<p>A</p><p>B</p>" gives "", "A", "", "B", "", which is five rows including
				// three blanks.
				int length = sheet1.Range["$E$1"].RowCount;
				string[] notes = a.Notes.Split(new string[] { "<p>", "</p>" }, StringSplitOptions.None);
				for (int i = 0; i < notes.Length; i++)
				{
					if (i < length) { sheet1.Range["$E$1"].Cells[i, 0].Value = notes[i]; }
				}
			}

			if (hasEvents)
			{
				sheet1.Range[AssemblyLoader.ReadBootstrapText(15902)].Offset(0, 0).RowHeight = sheet1.Range[AssemblyLoader.ReadBootstrapText(15920)].RowHeight;
				sheet1.Range[AssemblyLoader.ReadBootstrapText(15928)].Offset(1, 0).RowHeight = sheet1.Range[AssemblyLoader.ReadBootstrapText(15946)].RowHeight;
				sheet1.Range[AssemblyLoader.ReadBootstrapText(15954)].Interior.Color = SpreadsheetGear.Colors.LightGreen;

				// Each event constant takes one column, advanced by column. Its name goes in the
				// header row and a unit list box goes in the row below. The column also gets a
				// description comment and numeric validation over all event rows, using the
				// constant's bounds and log flag.
				int column = 0;
				int rows   = sheet1.Range[AssemblyLoader.ReadBootstrapText(15974)].RowCount;
				foreach (ModLib.TSymbol s in GetEventConstants(a))
				{
					PluLib.SpecialCells.AddListbox(sheet1.Range[AssemblyLoader.ReadBootstrapText(15994)].Offset(1, column), GetUnitNames(s.Unit.Quantity), "");
					sheet1.Range[AssemblyLoader.ReadBootstrapText(16012)].Offset(0, column).Value  = s.Name;
					sheet1.Range[AssemblyLoader.ReadBootstrapText(16030)].Offset(1, column).Value  = s.Unit.Name;
					sheet1.Range[AssemblyLoader.ReadBootstrapText(16048)].Offset(1, column).Locked = false;
					PluLib.SpecialCells.AddComment(sheet1.Range[AssemblyLoader.ReadBootstrapText(16066)].Offset(0, column), s.Description, 1, 1);
					PluLib.SpecialCells.AddNumeric(sheet1.Range[AssemblyLoader.ReadBootstrapText(16084)].Range[0, column, rows, column], s.LogDist, s.MinValue, s.MaxValue);
					column++;
				}

				// Events beyond the row count of the event range are not shown.
				for (int i = 0; i < a.Events.Count; i++)
				{
					if (i >= sheet1.Range[AssemblyLoader.ReadBootstrapText(16104)].RowCount) { break; }
					ModLib.TEvent ev = a.Events[i];
					// Eval, Tnul, Tdur, Tint and Nevt are read after SetEvent(ev, true) and
					// GetEvent(ev, false), and before GetEvent(ev, true); keep this order when
					// changing the row output.
					a.SetEvent(ev, true);
					a.GetEvent(ev, false);
					sheet1.Range[AssemblyLoader.ReadBootstrapText(16124)].Cells[i, 0].Value = ev.Eval;
					sheet1.Range[AssemblyLoader.ReadBootstrapText(16144)].Cells[i, 1].Value = ev.Tnul;
					// A zero or negative duration or interval leaves its cell blank.
					if (ev.Tdur > 0)
					{
						sheet1.Range[AssemblyLoader.ReadBootstrapText(16164)].Cells[i, 2].Value = ev.Tdur;
					}
					if (ev.Tint > 0)
					{
						sheet1.Range[AssemblyLoader.ReadBootstrapText(16184)].Cells[i, 3].Value = ev.Tint;
					}
					sheet1.Range[AssemblyLoader.ReadBootstrapText(16204)].Cells[i, 4].Value = ev.Nevt;
					a.GetEvent(ev, true);
					// Columns 0 to 4 of the row turn yellow for an excluded event and light green
					// otherwise.
					sheet1.Range[AssemblyLoader.ReadBootstrapText(16224)].Cells[i, 0, i, 4].Interior.Color = ev.Exclude ? SpreadsheetGear.Colors.Yellow : SpreadsheetGear.Colors.LightGreen;
				}
			}

			sheet1.WindowInfo.ScrollRow = 10;
			PluLib.SpecialCells.AddComment(sheet1.Range["$A$1"], a.Description, 1.5, 1);

			sheet1.ProtectContents = isLocked;
		}

		// ==================
		// Observations sheet
		// ==================

		/// <summary>Writes the observed values of the variables of an object in the observations sheet.</summary>
		/// <param name="a">A reference to the object.</param>
		private void FillObservationsSheet(ModLib.TObject a)
		{
			if (a == null) { return; }
			SetupNumericSheet(a);

			SpreadsheetGear.IWorksheet sheet2 = workbookView.ActiveWorkbook.Worksheets["Sheet2"];
			bool isLocked = sheet2.ProtectContents; sheet2.ProtectContents = false;

			// The E92 check box selects unpooled symbols for the list box, for GetSymbols and for
			// CollectObservedUnits, and in that mode the list box gets a non-empty extra argument.
			bool unpooled = PluLib.SpecialCells.GetCheckBox(sheet2.Range["$E$92"]);
			if (!unpooled)
			{
				PluLib.SpecialCells.AddListbox(sheet2.Range["$B$2"], GetSymbolNames(GetSymbols(a, unpooled, false), true), "");
			}
			else
			{
				PluLib.SpecialCells.AddListbox(sheet2.Range["$B$2"], GetSymbolNames(GetSymbols(a, unpooled, false), true), AssemblyLoader.ReadBootstrapText(16326));
			}
			// The time unit name goes one row below and one column left of the range's first cell.
			sheet2.Range[AssemblyLoader.ReadBootstrapText(16338)].Cells[0, 0].Offset(1, -1).Value = modelInfo.Sys.Tend.Unit.Name;

		    // Each of the ten cells B14 to K14 gets a formula in the row below, built around that
		    // cell's own address.
		    for (int i = 0; i < 10; i++)
			{
				SpreadsheetGear.IRange r = sheet2.Range["$B$14"].Cells[0, i];
				r.Offset(1, 0).Formula = AssemblyLoader.ReadBootstrapText(16382) + r.Address + AssemblyLoader.ReadBootstrapText(16404);
			}

			// The row of each observation is the position of its time value in order, so
			// observations of different variables at the same time share a row.
			List<double> order = CollectObservedUnits(a, unpooled);
			// rowIndex is a column offset from A19, starting at column B. Each variable with
			// observations takes one column, plus an SD column when any observation has a positive
			// Sdev. With X (no SD) then Y (with SD), X is in B, Y in C and Y's SD in D, and the
			// next variable starts at E.
			int rowIndex = 1;
			foreach (ModLib.TVariable v in GetSymbols(a, unpooled, false))
			{
				if (v.Observations.Count > 0)
				{
					bool isGiven = false;
					// The variable name is written two rows above the first data row. Then 1000
					// rows are unlocked in the time column and in this variable's column.
					sheet2.Range["$A$19"].Cells[0, rowIndex].Offset(-2, 0).Value = v.FullName;
					sheet2.Range["$A$41"].Cells[0, 0].Range[  0, 0, 999, 0].Locked = false;
					sheet2.Range["$A$19"].Cells[0, rowIndex].Range[0, 0, 999, 0].Locked = false;

					foreach (ModLib.TObservation o in v.Observations)
					{
						int oIndex	   = order.IndexOf(o.UnitTobs);
                        sheet2.Range["$A$41"].Cells[oIndex, 0].Value				= o.UnitTobs;
                        sheet2.Range["$A$19"].Cells[oIndex, rowIndex].Value			= o.UnitValue;
						if (o.UnitSdev > 0) 
						{ 
							isGiven = true;
							sheet2.Range["$A$19"].Cells[oIndex, rowIndex + 1].Value = o.UnitSdev;
						}
						sheet2.Range["$A$19"].Cells[oIndex, rowIndex].Interior.Color= o.Exclude ? SpreadsheetGear.Colors.Yellow : SpreadsheetGear.Colors.LightGreen;
						sheet2.Range["$A$19"].Cells[oIndex, rowIndex].WrapText = o.Exclude;
					}	
					if (isGiven) 
					{ 
						sheet2.Range["$A$18"].Cells[0, rowIndex + 1].Offset(-2, 0).Value = v.FullName + "      SD"; 
						sheet2.Range["$A$19"].Cells[0, rowIndex + 1].Range[0, 0, 999, 0].Locked = false;
						rowIndex += 1;
					}
					rowIndex += 1;
				}
			}

			// The time column gets numeric validation over its full row count with the log flag
			// set and effectively unbounded limits.
			int length = sheet2.Range["$A$41"].RowCount;
			PluLib.SpecialCells.AddNumeric(sheet2.Range["$A$41"].Range[0, 0, length, 0], true, -1e+100, 1e+100);

			sheet2.ProtectContents = isLocked;
			// Cells are colored by lock state after protection is restored, over the used part of
			// the named range.
			ColorCellsByLock(PluLib.SpecialCells.UsedRange(sheet2.Range[AssemblyLoader.ReadBootstrapText(16660)]));
		}

		// =================
		// Correlation sheet
		// =================

		/// <summary>Writes the parameters of an object and their correlations in the correlation sheet.</summary>
		/// <param name="a">A reference to the object.</param>
		private void FillCorrelationSheet(ModLib.TObject a)
		{
			if (a == null) { return; }
			SetupCheckBoxSheet(a);

			SpreadsheetGear.IWorksheet sheet3 = workbookView.ActiveWorkbook.Worksheets["Sheet3"];
			bool isLocked    		= sheet3.ProtectContents;                   sheet3.ProtectContents = false;
			// K96 selects unpooled symbols and K97 selects population (posterior) values instead
			// of plain values and deviations.
			bool unpooled   		= PluLib.SpecialCells.GetCheckBox(sheet3.Range["$K$96"]);
			bool observations   	= PluLib.SpecialCells.GetCheckBox(sheet3.Range["$K$97"]);
			List<ModLib.TSymbol> order 	= GetModelSymbols(unpooled);
			int length      	 	= order.Count;
			// The row height above C110 is copied to every parameter row in the loop.
			double height      	  	= sheet3.Range["$C$110"].Offset(-1, 0).RowHeight;

			sheet3.Range["$D$93"].Offset(0, 1).Value = !observations ? "Pooled" : "Unpooled";
			sheet3.Range["$D$93"].Offset(0, 3).Value = !observations ? "Observations" : "Posterior";
			sheet3.Range["$D$95"].Offset(0, length * 2 + 5).Value = "uncorrelated";
			sheet3.Range["$D$95"].Offset(0, length * 2 + 5).Font.Bold = true ;

			// Parameter i gets one title row and one column pair, stepping two columns per
			// parameter. The pair is a header column rotated 90 degrees and a spacer 1.5 wide. The
			// row gets an editable value and deviation in light blue, each with numeric
			// validation, plus the unit name after the matrix.
			for (int i = 0; i < length; i++)
			{
                ModLib.TParameter p = order[i] as ModLib.TParameter;
                SpreadsheetGear.IRange rTitles = sheet3.Range["$D$100"].Offset(i + 2, 0);
                rTitles.Value  = p.FullName;
                rTitles.Font.Bold = true;
                SpreadsheetGear.IRange rColumns = sheet3.Range["$C$100"].Offset(0, i * 2 + 5);
                rColumns.Value = order[i].FullName;
                rColumns.Font.Bold = true;
                rColumns.HorizontalAlignment = SpreadsheetGear.HAlign.Center;
                rColumns.Orientation = 90;
                sheet3.Range["$E$98"].Offset(i + 2, i * 2 + 5).Value = 1;
                sheet3.Range["$R$99"].Offset(0, i * 2 + 5 + 1).ColumnWidth = 1.5;
                sheet3.Range["$D$99"].Offset(i + 2, 1).Value =  !observations ? p.UnitValue : p.UnitPopValue;
                sheet3.Range["$E$99"].Offset(i + 2, 2).Value = "±";
                sheet3.Range["$F$99"].Offset(i + 2, 3).Value =  !observations ? p.UnitSdev : p.UnitPopSdev;
                sheet3.Range["$D$95"].Offset(i + 2, length * 2 + 5).Value = p.Unit.Name;
                sheet3.Range["$D$99"].Offset(i + 2, 1).Interior.Color = SpreadsheetGear.Colors.LightBlue;
                sheet3.Range["$F$100"].Offset(i + 2, 3).Interior.Color = SpreadsheetGear.Colors.LightBlue;
                sheet3.Range["$A$101"].Offset(i + 2, 1).Locked = false;
                sheet3.Range["$A$100"].Offset(i + 2, 3).Locked = false;
                sheet3.Range["$F$99"].Offset(i + 2, 2).Font.Size = 12;
                PluLib.SpecialCells.AddNumeric(sheet3.Range["$D$101"].Offset(i + 2, 1), p.LogDist, p.UnitMinValue, p.UnitMaxValue);
                PluLib.SpecialCells.AddNumeric(sheet3.Range["$A$100"].Offset(i + 2, 3), true, -1e+100, 1e+100);
                sheet3.Range["$C$110"].Offset(i + 2, 0).RowHeight = height;
			}
			// Only pairs with i < j are written, one cell per pair; with three parameters these
			// are (0,1), (0,2) and (1,2). The row follows j and the column follows i.
			for (int i = 0; i < length - 1; i++)
			{
				for (int j = i + 1; j < length; j++)
				{
				    double correlation 	= modelInfo.GetCorrelation(order[i].FullName, order[j].FullName, observations);
				    SpreadsheetGear.IRange rMatrix = sheet3.Range["$D$101"].Offset(j + 2,  i * 2 + 5);
					// A zero correlation leaves the cell empty, but the cell is still formatted,
					// unlocked, colored and limited to the range -1 to 1.
					if (correlation != 0) { rMatrix.Value = correlation; }
					rMatrix.NumberFormat = "0.00";
					rMatrix.Locked = false;
					rMatrix.Interior.Color = SpreadsheetGear.Colors.LightGreen;
					PluLib.SpecialCells.AddNumeric(rMatrix, false, -1, 1);
				}
			}		

			// Restores the protection state saved before the writes.
			sheet3.ProtectContents = isLocked;
		}
	}
}
