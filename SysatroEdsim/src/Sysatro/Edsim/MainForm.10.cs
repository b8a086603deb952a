/*
 * Helpers that link the diagram, the chart view and the spreadsheet view of the main form.
 * UpdateDiagramImages draws chart snapshots onto diagram shapes whose objects have observations.
 * The range helpers find editable cells and colour them by lock state, where a cell's colour and
 * its WrapText flag stand for each other. The list builders gather names either from the tags of
 * diagram nodes or from a work model. Any call with fromModel set to true rebuilds that work model
 * through BuildWorkModel and stores it in modelInfo.Model.
 */
using System;
using System.Drawing;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Media;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Windows.Forms;
using SpreadsheetGear.Shapes;
using MindFusion.Diagramming;
using MindFusion.Diagramming.Export;
using MindFusion.Diagramming.Layout;
using MindFusion.Diagramming.Adapters;
using MindFusion.Common;
using SpreadsheetGear.Advanced.Cells;

using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.SyntaxEditor.Addons.DotNet.WinForms;

// Modules:
using Sysatro.Edsim;
using Sysatro.Edsim.FileLib;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.NumLib;
using Sysatro.PluLib;
using Sysatro.Edsim.XmlLib;

using MindFusion.Diagramming.WinForms;
using System.Xml.Linq;

namespace Sysatro.Edsim
{
   public partial class MainForm : Form
   {
      /// <summary>
      /// Returns at once when there is no model. All restyling and rendering happens between
      /// BeginUpdate and EndUpdate, and the finally block ends the update even if rendering throws.
      /// </summary>
      private void UpdateDiagramImages()
      {
         var LModel = modelInfo.Model;
         if (LModel == null) return;

         chartView.BeginUpdate();
         try
         {
            // The chart sheet is looked up by a loaded name, and the cast throws if that sheet is
            // not a chart sheet.
            IChart LChart = ((IChartSheet)chartView.ActiveWorkbook.Sheets[SecureLoader.AssemblyLoader.ReadBootstrapText(20854)]).Chart;

            foreach (ShapeNode LShape in diagram.Nodes)
            {
               var LObj = LShape.Tag as TObject;
               // Only shapes with no image or with a stretched image are refreshed, so a shape
               // whose image has any other alignment keeps that image.
               if (LShape.Image == null || LShape.ImageAlign == MindFusion.Drawing.ImageAlign.Stretch)
               {
                  if (LObj != null)
                  {
                     if (LObj.Variables.Values.Any(LV => LV.Observations.Count > 0))
                     {
                        // Before rendering, the chart series are styled for just this object's
                        // variables, so each snapshot is built from its own object's data.
                        ApplySeriesStyles(LChart, LObj.Variables.Values.ToList(), false);
                        Image LImage = RenderChartImage();
                        Bitmap BMap = new Bitmap(LImage);

                        LShape.Image = LImage;
                        LShape.ImageAlign = MindFusion.Drawing.ImageAlign.Stretch;
                        LShape.Shape = Shape.FromId(SecureLoader.AssemblyLoader.ReadBootstrapText(20868));
                        UpdateNodeText(LShape, false);
                     }
                  }
               }
            }
            // After the loop, the chart is restyled with the whole model's variables and true, so
            // the live chart view ends up showing the model rather than the last object rendered.
            ApplySeriesStyles(LChart, ((TModel)LModel).Variables.Values.ToList(), true);
         }
         finally
         {
            chartView.EndUpdate();
         }
      }
      /// <summary>
      /// Tests two sheet-and-range pairs, each named by loaded text. When the active sheet matches
      /// and the active cell lies inside the tested range, it returns a second, separately named
      /// range on that sheet; otherwise it returns null.
      /// </summary>
      private IRange FindTargetRange()
      {
         if (workbookView.ActiveWorksheet.Name == SecureLoader.AssemblyLoader.ReadBootstrapText(20890) &&
             workbookView.ActiveCell.Intersect(workbookView.ActiveWorksheet.Range[SecureLoader.AssemblyLoader.ReadBootstrapText(20900)]) != null)
            return workbookView.ActiveWorksheet.Range[SecureLoader.AssemblyLoader.ReadBootstrapText(20920)];
         if (workbookView.ActiveWorksheet.Name == SecureLoader.AssemblyLoader.ReadBootstrapText(20940) &&
             workbookView.ActiveCell.Intersect(workbookView.ActiveWorksheet.Range[SecureLoader.AssemblyLoader.ReadBootstrapText(20950)]) != null)
            return workbookView.ActiveWorksheet.Range[SecureLoader.AssemblyLoader.ReadBootstrapText(20970)];
         return null;
      }
      /// <summary>
      /// Returns the leading run of unlocked cells in the given row, ending just before the first
      /// locked cell. With columns 0 to 2 unlocked and column 3 locked, it returns columns 0 to 2.
      /// It returns null when column 0 is locked and the whole row when no cell is locked.
      /// </summary>
      private IRange GetUnlockedRowRange(IRange range, int row)
      {
         for (int LCol = 0; LCol < range.ColumnCount; LCol++) if (range.Cells[row, LCol].Locked) return (LCol == 0) ? null : range.Cells[row, 0, row, LCol - 1];
         return range.Cells[row, 0, row, range.ColumnCount - 1];
      }
      /// <summary>
      /// Cells whose value is null are skipped, so empty cells never make the result false, and a
      /// range with no valued cells returns true.
      /// </summary>
      private bool AllCellsHaveColor(IRange range, SpreadsheetGear.Color color)
      {
         foreach (IRange LCell in range.Cells)
         {
            if (color != LCell.Interior.Color && LCell.Value != null)
               return false;
         }
         return true;
      }
      private void ApplyCellColor(IRange range, SpreadsheetGear.Color color)
      {
         foreach (IRange LCell in range.Cells)
         {
            // LightGreen is painted onto every cell, including empty ones, while other colours are
            // painted only onto cells that hold a value.
            if (color == Colors.LightGreen || LCell.Value != null) LCell.Interior.Color = color;
            // WrapText is set from the colour the cell ends up with, and ColorCellsByLock later
            // reads it back to tell yellow cells from light green ones.
            LCell.WrapText = (LCell.Interior.Color == Colors.Yellow);
         }
      }
      private bool HasAnyValue(IRange range)
      {
         foreach (IRange LCell in range.Cells)
         {
            if (LCell.Value != null) return true;
         }
         return false;
      }
      private void ResetScrollPosition()
      {
         // Clamps the column scrollbar to its maximum so a far-right active cell cannot set an
         // out-of-range value, then scrolls the sheet back to its top-left corner.
         columnScrollBar.Value = Math.Min(workbookView.ActiveCell.Column, columnScrollBar.Maximum);
         workbookView.ActiveWorksheet.WindowInfo.ScrollColumn = 0;
         workbookView.ActiveWorksheet.WindowInfo.ScrollRow = 0;
      }
      private DateTime GetDateValue(IRange range)
      {
         // Non-numeric or missing values convert to 0.
         double LValue = MathExt.Convert<double>(range.Value, null, 0d);
         // Zero gives the default DateTime instead of the OLE Automation base date, so an empty
         // cell reads as no date.
         return (LValue == 0) ? new DateTime() : DateTime.FromOADate(LValue);
      }
      private void ColorCellsByLock(IRange range)
      {
         Boolean LProtectContents = range.Worksheet.ProtectContents;

         // Protection is turned off while the colours are written and then put back to its earlier
         // value.
         range.Worksheet.ProtectContents = false;
         for (int LArea = 0; LArea < range.Areas.Count; LArea++)
         {
            for (int LRow = 0; LRow < range.Areas[LArea].RowCount; LRow++)
            {
               for (int LCol = 0; LCol < range.Areas[LArea].ColumnCount; LCol++)
               {
                  // Locked cells become white. Unlocked cells become yellow if they wrap text and
                  // light green otherwise, which matches the encoding set by ApplyCellColor.
                  if (range.Areas[LArea].Cells[LRow, LCol].Locked) range.Areas[LArea].Cells[LRow, LCol].Interior.Color = Colors.White;
                  else range.Areas[LArea].Cells[LRow, LCol].Interior.Color = 
                       (range.Areas[LArea].Cells[LRow, LCol].WrapText) ? Colors.Yellow : Colors.LightGreen;
               }
            }
         }
         range.Worksheet.ProtectContents = LProtectContents;
      }
      /// <summary>
      /// Collects the distinct UnitTobs values of all observations and sorts them in ascending
      /// order. The cast to TVariable holds because GetSymbols returns only variables.
      /// </summary>
      private List<double> CollectObservedUnits(TObject obj, Boolean fromModel = false)
      {
         var LList = new List<double>();
         foreach (TSymbol LSym in GetSymbols(obj, fromModel))
         {
            var LV = (TVariable)LSym;
            foreach (TObservation LObs in LV.Observations)
            {
               if (!LList.Contains(LObs.UnitTobs)) LList.Add(LObs.UnitTobs);
            }
         }
         LList.Sort();
         return LList;
      }
      /// <summary>
      /// Keeps the first occurrence of each substance name in node order and skips data collections
      /// that have no substance.
      /// </summary>
      private List<String> GetSubstanceNames()
      {
         var LList = new List<string>();
         foreach (var LDn in diagram.Nodes.Where(LDn => LDn.Tag is TDataCollection))
         {
            var LDc = (TObject)LDn.Tag;
            if (LDc.Substance != null && !LList.Contains(LDc.Substance.Name)) LList.Add(LDc.Substance.Name);
         }
         return LList;
      }
      private List<String> GetCompatibleObjectNames(TObject obj)
      {
         var LList = new List<string>();
         foreach (var LDn in diagram.Nodes.Where(LDn => LDn.Tag is TObject))
         {
            var LObj = (TObject)LDn.Tag;
            // Compatibility is checked in both directions. Names are not deduplicated, and obj
            // itself is listed if it is compatible with itself.
            if (TModel.isCompatible(obj, LObj) || TModel.isCompatible(LObj, obj)) LList.Add(LObj.Name);
         }
         return LList;
      }
      /// <summary>
      /// Lists objects that have any of three methods named by loaded text. One fixed loaded entry
      /// is always appended last, even when no object qualifies.
      /// </summary>
      private List<String> GetMethodObjectNames()
      {
         var LList = new List<string>();
         foreach (var LDn in diagram.Nodes.Where(LDn => LDn.Tag is TObject))
         {
            var LObj = (TObject)LDn.Tag;
            var LReplicatable = LObj.hasMethod(SecureLoader.AssemblyLoader.ReadBootstrapText(20990)) || LObj.hasMethod(SecureLoader.AssemblyLoader.ReadBootstrapText(21008)) || LObj.hasMethod(SecureLoader.AssemblyLoader.ReadBootstrapText(21028));
            if (LReplicatable) LList.Add(LObj.Name);
         }
         LList.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(21048));
         return LList;
      }
      private List<String> GetSymbolFullNames()
      {
         var LList = new List<string>();
         foreach (var LDn in diagram.Nodes.Where(LDn => LDn.Tag is TObject))
         {
            var LObj = (TObject)LDn.Tag;
            foreach (var LEq in LObj.Symbols.Values.Where(LEq => LEq is TEquation))
            {
               LList.Add(LEq.FullName);
            }
         }
         LList.Sort();
         return LList;
      }
      private List<String> GetNonCircularSymbolNames(TObject obj)
      {
         var LList = new List<string>();
         foreach (var LDn in diagram.Nodes.Where(LDn => LDn.Tag is TObject))
         {
            var LObj = (TObject)LDn.Tag;
            if (!TParameter.CircularReference(obj, LObj))
            {
               // Categories are left out even though they are parameters. Objects that
               // CircularReference flags against obj add nothing.
               foreach (var LP in LObj.Symbols.Values.Where(LP => LP is TParameter && !(LP is TCategory)))
               {
                  LList.Add(LP.FullName);
               }
            }
         }
         LList.Sort();
         return LList;
      }
      private List<String> GetUnitNames(TQuantity quantity)
      {
         var LList = new List<string>();
         // Because false sorts before true, non-primary units come first, and within each group
         // units are ordered by name.
         foreach (var LUn in quantity.Units.Values.OrderBy(LUn => LUn.isPrimary).ThenBy(LUn => LUn.Name))
         {
            LList.Add(LUn.Name);
         }
         return LList;
      }
      private List<String> GetSymbolNames(List<TSymbol> symbols, Boolean includeExtra = false)
      {
         var LList = new List<string>();
         foreach (var LSym in symbols)
         {
            LList.Add(LSym.FullName);
            // When includeExtra is set, each symbol gets a second entry with a loaded suffix,
            // placed right after its plain name.
            if (includeExtra) LList.Add(LSym.FullName + SecureLoader.AssemblyLoader.ReadBootstrapText(21058));
         }
         return LList;
      }
      private List<String> GetModelVariableNames(Boolean addOption = true)
      {
         var LList = new List<string>();
         // The list always starts with an empty entry, then an optional loaded entry, then the
         // model's variables. This call rebuilds the work model.
         LList.Add("");
         if (addOption) LList.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(21068));
         foreach (var LSym in GetSymbols(null, true))
         {
            LList.Add(LSym.FullName);
         }
         return LList;
      }
      /// <summary>
      /// With fromModel false, obj must not be null, and the symbols come from that object alone.
      /// With fromModel true, obj is ignored and the work model is rebuilt and stored. In both
      /// cases flows sort after the other variables, since false orders before true, and ties are
      /// broken by full name.
      /// </summary>
      private List<TSymbol> GetSymbols(TObject obj, Boolean fromModel = false, Boolean includeFlows = true)
      {
         if (!fromModel)
         {
            if (includeFlows)
            {
               return obj.Symbols.Values.Where(LV => LV is TVariable).OrderBy(LV => LV is TFlow).ThenBy(LV => LV.FullName).ToList();
            }
            return obj.Symbols.Values.Where(LV => LV is TVariable && !(LV is TFlow)).OrderBy(LV => LV.FullName).ToList();
         }
         modelInfo.Model = BuildWorkModel();
         if (includeFlows)
         {
            // Internal symbols of the work model are left out.
            return ((TModel)modelInfo.Model).Symbols.Values.Where(LSym => LSym is TVariable && !LSym.isInternal).OrderBy(LV => LV is TFlow).ThenBy(LV => LV.FullName).ToList();
         }
         return ((TModel)modelInfo.Model).Symbols.Values.Where(LSym => LSym is TVariable && !LSym.isInternal && !(LSym is TFlow)).OrderBy(LV => LV.FullName).ToList();
      }
      private List<TSymbol> GetObjectSymbols(TObject obj, Boolean fromModel = false)
      {
         if (!fromModel)
         {
            // Reference symbols are placed after all others, and ties are broken by full name.
            return obj.Symbols.Values.Where(LS => LS is TEquation || LS is TQuantity || LS is TParameter).OrderBy(LS => LS is TReference).ThenBy(LS => LS.FullName).ToList();
         }
         modelInfo.Model = BuildWorkModel();
         return ((TModel)modelInfo.Model).Symbols.Values.Where(LS => LS is TEquation || LS is TQuantity || LS is TParameter).OrderBy(LS => LS is TReference).ThenBy(LS => LS.FullName).ToList();
      }
      private List<TSymbol> GetModelSymbols(Boolean includeInternal = false)
      {
         // Calls GetObjectSymbols with fromModel set, so this call also rebuilds the work model.
         // It keeps only quantities and drops internal ones unless includeInternal is set.
         if (!includeInternal) return GetObjectSymbols(null, true).Where(LSym => LSym is TQuantity && !LSym.isInternal).ToList();
         return GetObjectSymbols(null, true).Where(LSym => LSym is TQuantity).ToList();
      }
   }
}
