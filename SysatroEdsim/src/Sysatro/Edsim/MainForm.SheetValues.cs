/*
 * Copies values edited on the worksheets of the active workbook back into model objects, and
 * renders small charts onto diagram nodes. Each Load method opens one named sheet, reads its
 * "add_sub_names" flag (and sometimes "add_pop_values"), then walks the object's symbols and reads
 * cells at offsets from the sheet's "var_o" anchor. Row i is matched to the enumeration position,
 * so the sheet rows must be in the same order the Get method returns the symbols. The chart
 * methods swap node shapes for rendered chart bitmaps and back. The remaining helpers shade,
 * colour and scan cell ranges, and collect observation times and substance names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MindFusion.Diagramming;
using MindFusion.Drawing;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.NumLib.Fitting;
using Sysatro.Edsim.PluLib;
using Color = SpreadsheetGear.Color;

namespace Sysatro.Edsim
{
	public partial class MainForm : Form
	{
		#region General
		
		/// <summary>
		/// Does nothing unless update is true. Values start two rows below "var_o", with the value
		/// in column 1 and the standard deviation in column 3. The "add_pop_values" flag chooses
		/// whether the population fields or the individual fields are written.
		/// </summary>
		private void LoadUnitValues(TObject? obj, bool update = true)
		{
			if (obj is null || !update)
			{
				return;
			}
			
			IWorksheet wksh = workbookView.ActiveWorkbook.Worksheets["Units"];
			bool addSubNames = wksh.Range["add_sub_names"].GetCheckBox();
			bool addPopValues = wksh.Range["add_pop_values"].GetCheckBox();

			var variables = GetFittedParameters(addSubNames);
			int variables_count = variables.Count;

			for (int i = 0; i < variables_count; i++)
			{
				TParameter variable = variables[i] as TParameter;
				double value = wksh.Range["var_o"].Offset(i + 2, 1).Value.Convert(defValue: 0d);
				double sdev = wksh.Range["var_o"].Offset(i + 2, 3).Value.Convert(defValue: 0d);

				if (!addPopValues)
					variable.UnitValue = value;
				else
					variable.UnitPopValue = value;

				if (!addPopValues)
					variable.UnitSdev = sdev;
				else
					variable.UnitPopSdev = sdev;
			}

			// Reads the lower triangle of the correlation matrix. For the pair (i, j) with j > i,
			// the cell is at row j+2 and column i*2+5, so (0,1) is at row 3, column 5 and (1,2) is
			// at row 4, column 7.
			for (int i = 0; i < variables_count - 1; i++)
			{
				for (int j = i + 1; j < variables_count; j++)
				{
					IRange cell = wksh.Range["var_o"].Offset(j + 2, i * 2 + 5);
					double rho = cell.Value.Convert(defValue: 0d);
					TCorrelation? correlation = modelInfo.GetCorrelation(variables[i].FullName, variables[j].FullName, addPopValues);
					// Keeps the Fitted flag of an existing correlation. A pair that has no
					// correlation yet is stored as not fitted.
					var fitted = correlation is not null && correlation.Fitted;

					modelInfo.SetCorrelation(variables[i].FullName, variables[j].FullName, rho, addPopValues, fitted);
				}
			}
		}
		
		/// <summary>
		/// Unit, observed, axis, line, colour, weighting, alias and label are always read. Value
		/// and the four Sd columns are read only when update is true.
		/// </summary>
		private void LoadSymbolSettings(TObject? obj, bool update = true)
		{
			if (obj is null)
			{
				return;
			}
			
			IWorksheet wksh = workbookView.ActiveWorkbook.Worksheets["States"];
			bool addSubNames = wksh.Range["add_sub_names"].GetCheckBox();
			bool addPopValues = wksh.Range["add_pop_values"].GetCheckBox();
			int i = 0;

			foreach (TVariable variable in GetVariables(obj, addSubNames, true))
			{
				// Only units that are not fixed are replaced from the text in column 3.
				if (!variable.Unit.IsFixed)
				{
					variable.Unit = ResolveUnit(variable.Unit, wksh.Range["var_o"].Offset(i, 3).Value, null);
				}

				variable.Observed = wksh.Range["var_o"].Offset(i, 5).GetCheckBox();
				variable.Axis = wksh.Range["var_o"].Offset(i, 6).GetCheckBox() ? 1 : 0;
				variable.Line = wksh.Range["var_o"].Offset(i, 7).GetCheckBox() ? 1 : 0;
				variable.Color = wksh.Range["var_o"].Offset(i, 8).GetColorPicker();
				
				// Columns 9 and 10 apply only to the matching variable subtypes. Other variables
				// ignore those cells.
				if (variable is TDifVariable extDifVariable)
				{
					extDifVariable.DetectPeak = wksh.Range["var_o"].Offset(i, 9).GetCheckBox();
				}

				if (variable is TIntVariable intVariable)
				{
					intVariable.NoInt = wksh.Range["var_o"].Offset(i, 10).GetCheckBox();
				}

				variable.LogDist = wksh.Range["var_o"].Offset(i, 11).GetCheckBox();

				// The parse ignores case. Text that names no EWeighting member makes Enum.Parse
				// throw.
				variable.Weighting = (EWeighting)Enum.Parse(typeof(EWeighting), wksh.Range["var_o"].Offset(i, 13).Text, true);

				variable.Alias = wksh.Range["var_o"].Offset(i, 23).Text;
				variable.Label = wksh.Range["var_o"].Offset(i, 25).Text;

				if (update)
				{
					double units_v = wksh.Range["var_o"].Offset(i, 1).Value.Convert(defValue: 0d);
					
					variable.UnitSd0 = wksh.Range["var_o"].Offset(i, 15).Value.Convert(defValue: 0d);
					variable.UnitSd1 = wksh.Range["var_o"].Offset(i, 17).Value.Convert(defValue: 0d);
					variable.UnitSd2 = wksh.Range["var_o"].Offset(i, 19).Value.Convert(defValue: 0d);
					variable.UnitSd3 = wksh.Range["var_o"].Offset(i, 21).Value.Convert(defValue: 0d);

					if (!addPopValues)
						variable.UnitValue = units_v;
					else
						variable.UnitPopValue = units_v;
				}

				i++;
			}
		}

		private void LoadParameters(TObject? obj, bool update = true)
		{
			if (obj is null)
			{
				return;
			}
			
			IWorksheet wksh = workbookView.ActiveWorkbook.Worksheets["Estimates"];
			bool addSubNames = wksh.Range["add_sub_names"].GetCheckBox();
			bool addPopValues = wksh.Range["add_pop_values"].GetCheckBox();
			int i = 0;

			foreach (TParameter variable in GetParameters(obj, addSubNames))
			{
				// Unit, alias and label are read even for read-only parameters. The read-only
				// branch still advances i so that later parameters stay on their own rows.
				variable.Unit = ResolveUnit(variable.BaseUnit, wksh.Range["var_o"].Offset(i, 5).Value, variable.BaseUnit);

				variable.Alias = wksh.Range["var_o"].Offset(i, 19).Text;
				variable.Label = wksh.Range["var_o"].Offset(i, 21).Text;

				if (variable.ReadOnly)
				{
					i++;
					continue;
				}

				variable.Fitted = wksh.Range["var_o"].Offset(i, 7).GetCheckBox();
				variable.Bayes = wksh.Range["var_o"].Offset(i, 8).GetCheckBox();
				variable.LogDist = wksh.Range["var_o"].Offset(i, 9).GetCheckBox();

				// An empty scaler factor cell defaults to 1, not 0. The format value is truncated
				// to an int by the cast.
				variable.ScalerFactor = wksh.Range["var_o"].Offset(i, 13).Value.Convert(defValue: 1d);
				variable.ScalerFormat = (int)wksh.Range["var_o"].Offset(i, 15).Value.Convert(defValue: 0d);

				variable.ScalerSymbol = FindSymbolByName(wksh.Range["var_o"].Offset(i, 11).Value) as TVariable;
				variable.CovarSymbol = FindSymbolByName(wksh.Range["var_o"].Offset(i, 17).Value) as TVariable;

				if (update)
				{
					double value = wksh.Range["var_o"].Offset(i, 1).Value.Convert<double>();
					double sdev = wksh.Range["var_o"].Offset(i, 3).Value.Convert<double>();
				
					if (!addPopValues)
						variable.UnitValue = value;
					else
						variable.UnitPopValue = value;

					if (!addPopValues)
						variable.UnitSdev = sdev;
					else
						variable.UnitPopSdev = sdev;
				}

				// Runs after the update block, so it checks the population values just loaded. If
				// either the population value or the population deviation is zero, the constraint
				// is logged, the Bayes panel is closed and Bayes is switched off. When both are
				// zero, the log line is written twice.
				if (variable.Bayes)
				{
					if (variable.UnitPopValue == 0.0)
					{
						logger.Out(SgfConstraint + variable.FullName);
						
						ToggleSplitPanel(mainSplitter, BayesButton, false);
						variable.Bayes = false;
					}

					if (variable.UnitPopSdev == 0.0)
					{
						logger.Out(SgfConstraint + variable.FullName);
						
						ToggleSplitPanel(mainSplitter, BayesButton, false);
						variable.Bayes = false;
					}
				}
				
				i++;
			}
		}
		
		private void LoadConstants(TObject? obj, bool update = true)
		{
			if (obj is null)
			{
				return;
			}
			
			IWorksheet wksh = workbookView.ActiveWorkbook.Worksheets["Constants"];
			bool addSubNames = wksh.Range["add_sub_names"].GetCheckBox();
			int i = 0;

			// Alias and label are read for every constant, but read-only constants skip the unit
			// and value columns.
			foreach (TConstant constant in GetConstants(obj, addSubNames))
			{
				constant.Alias = wksh.Range["var_o"].Offset(i, 5).Text;
				constant.Label = wksh.Range["var_o"].Offset(i, 7).Text;

				if (constant.ReadOnly)
				{
					i++;
					continue;
				}

				// The unit is looked up by the cell's text among the units of the constant's own
				// quantity.
				constant.Unit = constant.Unit.Quantity.Units[wksh.Range["var_o"].Offset(i, 3).Value.ToString()];

				if (update)
				{
					constant.UnitValue = wksh.Range["var_o"].Offset(i, 1).Value.Convert(defValue: 0d);
				}

				i++;
			}
		}
		
		private void LoadOptions(TObject? obj, bool update = true)
		{
			if (obj is null)
			{
				return;
			}
			
			IWorksheet wksh = workbookView.ActiveWorkbook.Worksheets["Links"];
			bool addSubNames = wksh.Range["add_sub_names"].GetCheckBox();
			int i = 0;

			foreach (TOptConstant oConstant in GetOptionalConstants(obj, addSubNames))
			{
				if (oConstant.ReadOnly)
				{
					i++;
					continue;
				}

				if (update)
				{
					// An empty cell becomes an empty option string.
					oConstant.Option = wksh.Range["var_o"].Offset(i, 1).Value.Convert(defValue: "");
				}

				i++;
			}

			// Final() runs even when update is false. After that, the arrows of links entering the
			// active diagram node are redrawn to match the new options.
			obj.Final();

			if (diagram.ActiveItem is DiagramNode node)
			{
				foreach (DiagramLink l in node.IncomingLinks)
				{
					UpdateLinkArrows(l);
				}
			}
		}
		
		private void LoadExternalNames(TObject? obj, bool update = true)
		{
			if (obj is null || !update)
			{
				return;
			}
			
			IWorksheet wksh = workbookView.ActiveWorkbook.Worksheets["Symbols"];
			bool addSubNames = wksh.Range["add_sub_names"].GetCheckBox();
			int i = 0;

			foreach (TSymbol symbol in GetExternals(obj, addSubNames))
			{
				// An empty cell clears the external name to "".
				symbol.ExtName = wksh.Range["var_o"].Offset(i, 1).Value?.ToString() ?? "";
				
				i++;
			}
		}

		/// <summary>
		/// Reverts only nodes whose image is stretched, which is how RefreshChartImages marks its
		/// chart bitmaps. Such a node gets its object's shape back, loses the image and is made
		/// opaque again.
		/// </summary>
		private void ResetChartNodes()
		{
			chartWorkbookView.BeginUpdate();
			
			try
			{
				IChart chart = ((IChartSheet)chartWorkbookView.ActiveWorkbook.Sheets["Chart"]).Chart;

				// Every node is cast to ShapeNode, so any other node type would throw here.
				foreach (DiagramNode node in diagram.Nodes)
				{
					var sNNd = (ShapeNode)node;
					if (sNNd.Image is not null && sNNd.ImageAlign == ImageAlign.Stretch)
					{
						sNNd.Shape = GetShapeFor((TObject)node.Tag);
						sNNd.Image = null;
						sNNd.Transparent = false;

						UpdateNodeLabel(sNNd, false);
					}
				}
			}
			finally
			{
				chartWorkbookView.EndUpdate();
			}
		}

		/// <summary>
		/// Skips nodes that carry a non-stretched image and nodes whose object has no observed
		/// variable. For each remaining node the chart is configured with that object's variables,
		/// then rendered to a bitmap and stretched onto the node.
		/// </summary>
		private void RefreshChartImages()
		{
			TWorkModel? model = modelInfo.Model;

			if (model is null)
			{
				return;
			}

			chartWorkbookView.BeginUpdate();

			try
			{
				IChart chart = ((IChartSheet)chartWorkbookView.ActiveWorkbook.Sheets["Chart"]).Chart;
				foreach (DiagramNode node in diagram.Nodes)
				{
					var sNode = (ShapeNode)node;
					var obj = node.Tag as TObject;

					if (sNode.Image is not null && sNode.ImageAlign != ImageAlign.Stretch)
					{
						continue;
					}

					if (obj is null || !obj.Variables.Values.Any(v => v.Observed))
					{
						continue;
					}
					
					ConfigureChartSeries(chart, obj.Variables.Values.ToList(), false);

					var bitmap = RenderChartImage();
					
					sNode.Image = bitmap;
					sNode.ImageAlign = ImageAlign.Stretch;
					sNode.Shape = Shape.FromId(SSH_STRING_1);

					UpdateNodeLabel(sNode, false);
				}
				
				// Configures the chart once more with all model variables, so the chart sheet ends
				// up showing the whole model rather than the last node drawn.
				ConfigureChartSeries(chart, model.Variables.Values.ToList(), true);
			}
			finally
			{
				chartWorkbookView.EndUpdate();
			}
		}
		#endregion

		#region Data Operations

		/// <summary>
		/// Returns the fixed input block that contains the active cell, on the "Dataset" or
		/// "Analysis" sheet. In every other case it returns null.
		/// </summary>
		private IRange? GetActiveRange()
		{
			if (workbookView.ActiveWorksheet.Name == "Dataset")
			{
				if (workbookView.ActiveCell.Intersect(workbookView.ActiveWorksheet.Range["d8:d23"]) is not null)
				{
					return workbookView.ActiveWorksheet.Range["d8:d23"];
				}

				return null;
			}

			if (workbookView.ActiveWorksheet.Name == "Analysis")
			{
				if (workbookView.ActiveCell.Intersect(workbookView.ActiveWorksheet.Range["b4:b11"]) is not null)
				{
					return workbookView.ActiveWorksheet.Range["b4:b11"];
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the leading unlocked run of one row. For example, if columns 0 to 2 are unlocked
		/// and column 3 is locked, the result is Cells[row,0,row,2]. If no cell is locked, the
		/// whole row is returned.
		/// </summary>
		private IRange GetUnlockedRowRange(IRange range, int row)
		{
			for (int column = 0; column < range.ColumnCount; column++)
			{
				if (range.Cells[row, column].Locked)
				{
					// The first locked column ends the run; if column 0 is locked, there is none.
					return column == 0 ? null : range.Cells[row, 0, row, column - 1];
				}
			}

			return range.Cells[row, 0, row, range.ColumnCount - 1];
		}

		/// <summary>
		/// Empty cells are ignored, so a range with only empty cells always matches.
		/// </summary>
		private bool AllCellsMatchColor(IRange range, Color color)
		{
			foreach (IRange cell in range.Cells)
			{
				if (color != cell.Interior.Color && cell.Value is not null)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// LightGreen is applied to every cell, while any other colour is applied only to non-empty
		/// cells. Wrap text is then turned on exactly for yellow cells, which mirrors
		/// ApplyLockedShading, where unlocked cells with wrap text become yellow.
		/// </summary>
		private void ApplyInteriorColor(IRange range, Color color)
		{
			foreach (IRange cell in range.Cells)
			{
				if (color == Colors.LightGreen || cell.Value is not null)
				{
					cell.Interior.Color = color;
				}

				cell.WrapText = cell.Interior.Color == Colors.Yellow;
			}
		}

		private bool HasAnyValue(IRange range)
		{
			foreach (IRange cell in range.Cells)
			{
				if (cell.Value is not null)
				{
					return true;
				}
			}

			return false;
		}

		private void ResetScroll()
		{
			// The column scrollbar follows the active cell's column, clamped to the bar's maximum
			// so the assignment stays in range.
			columnScrollBar.Value = Math.Min(workbookView.ActiveCell.Column, columnScrollBar.Maximum);

			workbookView.ActiveWorksheet.WindowInfo.ScrollColumn = 0;
			workbookView.ActiveWorksheet.WindowInfo.ScrollRow = 0;
		}

		private DateTime GetDate(IRange cell)
		{
			double value = cell.Value.Convert(defValue: 0d);
			// A zero or empty cell gives default(DateTime) instead of the OLE base date that
			// FromOADate(0) would return.
			return value == 0d ? default : DateTime.FromOADate(value);
		}

		#endregion
		
		#region Subordinate Methods
		
		/// <summary>
		/// Protection is lifted so cell colours can be changed, then the earlier state is restored.
		/// Each area is walked separately, so ranges made of several areas are handled.
		/// </summary>
		private void ApplyLockedShading(IRange range)
		{
			var oldProtectionState = range.Worksheet.ProtectContents;
			 
			range.Worksheet.ProtectContents = false;
					
			for (int i = 0; i < range.Areas.Count; i++)
			{
				for (int j = 0; j < range.Areas[i].RowCount; j++)
				{
					for (int k = 0; k < range.Areas[i].ColumnCount; k++)
					{
						if (range.Areas[i].Cells[j, k].Locked)
						{
							// Locked cells become white. Unlocked cells become yellow if they wrap
							// text and light green otherwise.
							range.Areas[i].Cells[j, k].Interior.Color = Colors.White;
						}
						else
						{
							range.Areas[i].Cells[j, k].Interior.Color = range.Areas[i].Cells[j, k].WrapText ? Colors.Yellow : Colors.LightGreen;
						}
					}
				}
			}

			range.Worksheet.ProtectContents = oldProtectionState;
		}

		/// <summary>
		/// Collects the distinct observation times of the object's variables, using exact double
		/// equality, and returns them sorted ascending.
		/// </summary>
		private List<double> GetObservationTimes(TObject obj, bool addSubNames = false)
		{
			List<double> times = new();

			foreach (TVariable variable in GetVariables(obj, addSubNames, true))
			{
				foreach (TObservation observation in variable.Observations)
				{
					if (!times.Contains(observation.UnitTobs))
					{
						times.Add(observation.UnitTobs);
					}
				}
			}

			times.Sort();
			return times;
		}

		/// <summary>
		/// Returns each substance name once, in the order nodes appear in the diagram. Nodes whose
		/// Tag is not a TObject, and objects without a substance, are skipped.
		/// </summary>
		private List<string> GetSubstanceNames()
		{
			List<string> names = new();

			foreach (DiagramNode node in diagram.Nodes.Where(node => node.Tag is TObject))
			{
				var obj = (TObject)node.Tag;
				if (obj.Substance is not null && !names.Contains(obj.Substance.Name))
				{
					names.Add(obj.Substance.Name);
				}
			}

			return names;
		}
		#endregion
	}
}
