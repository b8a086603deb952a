/*
 * Feeds the model editors, charts, worksheet panels and status bar of the main form. The helper
 * methods list a model's symbols in sorted order, find objects and symbols by name, and turn a
 * unit name into a unit. The chart methods set the style of plotted series, and one renders a bare
 * chart image by switching decorations off and then back on. Other helpers copy worksheet values
 * into the substances on the diagram nodes and show blinking validation messages.
 * InitializeEditors sets up the two C# syntax editors, each with its own resolver and its own
 * completion filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.SyntaxEditor.Addons.CSharp;
using ActiproSoftware.SyntaxEditor.Addons.DotNet.Dom;
using Edsim;
using MindFusion.Diagramming;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using Sysatro.Dialogs;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PluLib;

namespace Sysatro.Edsim
{
	public partial class MainForm:Form
	{
		#region Makros
		/// <summary>
		/// With IsGlob false, keeps the plain constants of obj; with IsGlob true, first rebuilds
		/// modelInfo.Model through BuildWorkModel and uses the rebuilt model's editable ones.
		/// OrderBy on a bool puts false before true, so entries that are not read-only come first,
		/// and each group is sorted by label or qualified key.
		/// </summary>
		private List<TSymbol> GetSortedSymbols(TObject obj, bool IsGlob = false)
		{
			List<TSymbol> result;
			if (!IsGlob)
			{
				result = obj.Symbols.Values.Where(x => IsPlainConstant(x)).OrderBy(x => IsReadOnlyEntry(x)).ThenBy(x => GetSymbolLabel(x)).ToList();
			}
			else
			{
				modelInfo.Model = BuildWorkModel();
				result = modelInfo.Model.Symbols.Values.Where(x => IsEditablePlainConstant(x)).OrderBy(x => IsReadOnlyState(x)).ThenBy(x => GetQualifiedKey(x)).ToList();
			}
			return result;
		}
		/// <summary>
		/// Works like GetSortedSymbols but keeps the optional constants. Unlocked or unprotected
		/// entries come first, then entries sorted by sort name or path. The global branch also
		/// replaces modelInfo.Model on every call.
		/// </summary>
		private List<TSymbol> GetSortedTypedSymbols(TObject obj, bool IsGlob = false)
		{
			List<TSymbol> result;
			if (!IsGlob)
			{
				result = obj.Symbols.Values.Where(x => IsOptConstant(x)).OrderBy(x => IsLockedSymbol(x)).ThenBy(x => GetSymbolSortName(x)).ToList();
			}
			else
			{
				modelInfo.Model = BuildWorkModel();
				result = modelInfo.Model.Symbols.Values.Where(x => IsOptionalConstant(x)).OrderBy(x => IsProtected(x)).ThenBy(x => GetSymbolPath(x)).ToList();
			}
			return result;
		}
		/// <summary>
		/// Sorts externals by title, or sorts the rebuilt global model's externals by identifier.
		/// No filter is applied.
		/// </summary>
		private List<TSymbol> GetSortedExternals(TObject obj, bool IsGlob = false)
		{
			List<TSymbol> result;
			if (!IsGlob)
			{
				result = obj.Externals.Values.OrderBy(x => GetSymbolTitle(x)).ToList();
			}
			else
			{
				modelInfo.Model = BuildWorkModel();
				result = modelInfo.Model.Externals.Values.OrderBy(x => GetSymbolIdentifier(x)).ToList();
			}
			return result;
		}
		/// <summary>
		/// Returns exactly five event constants in the fixed order of the keys read below.
		/// Dictionary.Add throws if two event constants share a ConType, and each indexer throws
		/// KeyNotFoundException if a ConType is absent from obj.
		/// </summary>
		private List<TSymbol> GetEventConstants(TObject obj)
		{
			List<TSymbol> result = new List<TSymbol>();
			var toEvents = obj.Symbols.Values.Where(x => IsEvtConstant(x)).ToList();
			Dictionary<string,TSymbol> dict = new Dictionary<string,TSymbol>();
			foreach (var item in toEvents)
			{
				dict.Add(((TEvtConstant)item).ConType.ToString(),(TEvtConstant)item);
			}
			result.Add(dict[SecureLoader.AssemblyLoader.ReadBootstrapText(21088)]);
			result.Add(dict[SecureLoader.AssemblyLoader.ReadBootstrapText(21100)]);
			result.Add(dict[SecureLoader.AssemblyLoader.ReadBootstrapText(21112)]);
			result.Add(dict[SecureLoader.AssemblyLoader.ReadBootstrapText(21124)]);
			result.Add(dict[SecureLoader.AssemblyLoader.ReadBootstrapText(21136)]);

			return result;
		}
		/// <summary>
		/// Compares against path.ToString() and checks the system object before the diagram nodes.
		/// The first node whose TObject tag has that name wins. Nodes with other tags are skipped,
		/// and a null path or no match gives null.
		/// </summary>
		private TObject FindObjectByName(object path)
		{
			if (path == null)
			{
				return null;
			}
			if (modelInfo.Sys.Name == path.ToString())
			{
				return modelInfo.Sys;
			}
			foreach (DiagramNode node in diagram.Nodes)
			{
				TObject item = node.Tag as TObject;
				if (item != null && item.Name == path.ToString())
				{
					return item;
				}
			}
			return null;

		}
		/// <summary>
		/// Scans every symbol of every node object first. Of the system object, only its Tsim
		/// symbol is checked, and only after the scan.
		/// </summary>
		private TSymbol FindSymbolByFullName(object path)
		{
			if (path == null)
			{
				return null;
			}
			foreach (DiagramNode node in diagram.Nodes)
			{
				TObject obj = node.Tag as TObject;
				if (obj != null)
				{
					foreach (var item in obj.Symbols.Values)
					{
						if (item.FullName == path.ToString())
						{
							return item;
						}
					}
				}
			}
			if (modelInfo.Sys.Tsim.FullName == path.ToString())
			{
				return modelInfo.Sys.Tsim;
			}
			return null;
		}
		/// <summary>
		/// Returns init itself when the name matches, or a new copy of a sibling unit from init's
		/// quantity. Otherwise it falls back to a copy of DefUnit, or of the quantity's default
		/// unit when DefUnit is null. For example, with units "min" and a quantity holding min, the
		/// result is a copy of the min unit. A null units value goes straight to the fallback.
		/// </summary>
		private TUnit ResolveUnit(TUnit init, object units, TUnit DefUnit = null)
		{
			if (units != null)
			{
				if (init.Name == units.ToString())
				{
					return init;
				}
				if (init.Quantity.Units.ContainsKey(units.ToString()))
				{
					return new TUnit(init.Quantity.Units[units.ToString()]);
				}
			}
			if (DefUnit != null)
			{
				return new TUnit(DefUnit);
			}
			else
			{
				return new TUnit(init.Quantity.DefUnit);
			}
		}
		/// <summary>
		/// The first pass hides the lines of all series and gives them circle markers or none. The
		/// second pass shows a line only for variables with a matching series whose Observed flag
		/// is set, and removes their markers. Series with no variable keep the first-pass look.
		/// </summary>
		private void ApplySeriesStyles(IChart chart, List<TVariable> vars, bool marker_it)
		{
			for (int i = 0; i < chart.SeriesCollection.Count; i++)
			{
				chart.SeriesCollection[i].Format.Line.Visible = false;
				if (marker_it)
				{
					chart.SeriesCollection[i].MarkerStyle = MarkerStyle.Circle;
				}
				else
				{
					chart.SeriesCollection[i].MarkerStyle = MarkerStyle.None;
				}
			}
			foreach (TVariable item in vars)
			{
				ISeries series = FindSeriesFor(chart, item);
				if (series != null)
				{
					series.Format.Line.Visible = item.Observed;
					series.MarkerStyle = MarkerStyle.None;
				}
			}
		}
		/// <summary>
		/// Series names may carry a suffix in parentheses, so only the text before the first '(' is
		/// trimmed and compared. For example, "Tank.Level (m)" matches a variable with FullName
		/// "Tank.Level".
		/// </summary>
		private ISeries FindSeriesFor(IChart iChart, TVariable tv)
		{
			for (int i = 0; i < iChart.SeriesCollection.Count; i++)
			{
				ISeries item = iChart.SeriesCollection[i];
				string name = item.Name.Split('(')[0].Trim();
				if (name == tv.FullName)
				{
					return item;
				}
			}
			return null;
		}
		/// <summary>
		/// Each axis comes back null when the chart does not have it, so callers must check for
		/// null before using one.
		/// </summary>
		private void GetChartAxes(out IChart oChart, out IAxis oHorBot, out IAxis oVerLeft, out IAxis oVerRight)
		{
			oChart = ((IChartSheet)chartView.ActiveWorkbook.Sheets[SecureLoader.AssemblyLoader.ReadBootstrapText(21148)]).Chart;
			oHorBot = null;
			oVerLeft = null;
			oVerRight = null;
			if (oChart.HasAxis[SpreadsheetGear.Charts.AxisType.Category, AxisGroup.Primary])
			{
				oHorBot = oChart.Axes[SpreadsheetGear.Charts.AxisType.Category, AxisGroup.Primary];
			}
			if (oChart.HasAxis[SpreadsheetGear.Charts.AxisType.Value, AxisGroup.Primary])
			{
				oVerLeft = oChart.Axes[SpreadsheetGear.Charts.AxisType.Value, AxisGroup.Primary];
			}
			if (oChart.HasAxis[SpreadsheetGear.Charts.AxisType.Value, AxisGroup.Secondary])
			{
				oVerRight = oChart.Axes[SpreadsheetGear.Charts.AxisType.Value, AxisGroup.Secondary];
			}
		}
		/// <summary>
		/// Saves the border, legend, titles, title texts and gridlines, then strips them and hides
		/// all axes. Series are drawn at weight 5 for the bitmap, and then the settings are
		/// restored. An axis is turned back on only if it existed before. Every series ends at
		/// weight 1.5 whatever its earlier weight was.
		/// </summary>
		private Image RenderChartImage()
		{
			string strHor = "", strVert = "";
			IChart oChart;
			IAxis oHorBot, oVerLeft, oVerRight;
			bool iPlotBorder, iLegend, iHorBotTitle, iVerLeftTitle, iHorBotGrid, iVerLeftGrid;
			strHor = "";
			strVert = "";
			GetChartAxes(out oChart, out oHorBot, out oVerLeft, out oVerRight);
			iPlotBorder = oChart.PlotArea.Format.Line.Visible;
			iLegend = oChart.HasLegend;
			iHorBotTitle = oHorBot != null && oHorBot.HasTitle;
			iVerLeftTitle = oVerLeft != null && oVerLeft.HasTitle;
			iHorBotGrid = oHorBot != null && oHorBot.HasMajorGridlines;
			iVerLeftGrid = oVerLeft != null && oVerLeft.HasMajorGridlines;
			if (iHorBotTitle)
			{
				strHor = oHorBot.AxisTitle.Text;
			}
			if (iVerLeftTitle)
			{
				strVert = oVerLeft.AxisTitle.Text;
			}
			oChart.PlotArea.Format.Line.Visible = false;
			oChart.HasLegend = false;
			if (oHorBot != null)
			{
				oHorBot.HasTitle = false;
			}
			if (oVerLeft != null)
			{
				oVerLeft.HasTitle = false;
			}
			if (oHorBot != null)
			{
				oHorBot.HasMajorGridlines = false;
			}
			if (oVerLeft != null)
			{
				oVerLeft.HasMajorGridlines = false;
			}
			oChart.HasAxis[SpreadsheetGear.Charts.AxisType.Category, AxisGroup.Primary] = false;
			oChart.HasAxis[SpreadsheetGear.Charts.AxisType.Value, AxisGroup.Primary] = false;
			oChart.HasAxis[SpreadsheetGear.Charts.AxisType.Value, AxisGroup.Secondary] = false;
			for (int i = 0; i < oChart.SeriesCollection.Count; i++)
			{
				oChart.SeriesCollection[i].Format.Line.Weight = 5.0;
			}
			// The bitmap is taken here, while the chart is stripped, so the image shows only the
			// series lines.
			SpreadsheetGear.Drawing.Image image = new SpreadsheetGear.Drawing.Image(oChart);
			Image result = image.GetBitmap();
			oChart.HasAxis[SpreadsheetGear.Charts.AxisType.Category, AxisGroup.Primary] = (oHorBot == null) ? false : true;
			oChart.HasAxis[SpreadsheetGear.Charts.AxisType.Value, AxisGroup.Primary] = (oVerLeft == null) ? false : true;
			oChart.HasAxis[SpreadsheetGear.Charts.AxisType.Value, AxisGroup.Secondary] = (oVerRight == null) ? false : true;
			if (oHorBot != null)
			{
				oHorBot.HasMajorGridlines = iHorBotGrid;
			}
			if (oVerLeft != null)
			{
				oVerLeft.HasMajorGridlines = iVerLeftGrid;
			}
			if (oHorBot != null)
			{
				oHorBot.HasTitle = iHorBotTitle;
			}
			if (oVerLeft != null)
			{
				oVerLeft.HasTitle = iVerLeftTitle;
			}
			oChart.PlotArea.Format.Line.Visible = iPlotBorder;
			oChart.HasLegend = iLegend;
			if (iHorBotTitle)
			{
				oHorBot.AxisTitle.Text = strHor;
			}
			if (iVerLeftTitle)
			{
				oVerLeft.AxisTitle.Text = strVert;
			}
			for (int j = 0; j < oChart.SeriesCollection.Count; j++)
			{
				oChart.SeriesCollection[j].Format.Line.Weight = 1.5;
			}
			return result;
		}
		/// <summary>
		/// Calls SaveAppSettings(true) before applying the stored desktop colour.
		/// </summary>
		private void ApplyDesktopColorSetting()
		{
			SaveAppSettings(true);
			SetColors(global::Edsim.Properties.Settings.Default.DesktopColor);
		}
		/// <summary>
		/// After LoadSimSettings(true), copies the grid and log flags of modelInfo.PlotSet onto the
		/// existing primary axes. Setting the scale to Linear first means a cleared log flag also
		/// returns an axis to linear.
		/// </summary>
		private void ApplyAxisScaleSettings()
		{
			LoadSimSettings(true);
			IChart oChart;
			IAxis oHorBot, oVerLeft, oVerRight;
			GetChartAxes(out oChart, out oHorBot, out oVerLeft, out oVerRight);
			if (oHorBot != null)
			{
				oHorBot.HasMajorGridlines = modelInfo.PlotSet.Xgrid;
				oHorBot.ScaleType = ScaleType.Linear;
				if (modelInfo.PlotSet.Xlog)
				{
					oHorBot.ScaleType = ScaleType.Logarithmic;
				}
			}
			if (oVerLeft != null)
			{
				oVerLeft.HasMajorGridlines = modelInfo.PlotSet.Ygrid;
				oVerLeft.ScaleType = ScaleType.Linear;
				if (modelInfo.PlotSet.Ylog)
				{
					oVerLeft.ScaleType = ScaleType.Logarithmic;
				}
			}
		}
		/// <summary>
		/// The cast throws if the active diagram item is not a ShapeNode.
		/// </summary>
		private void ApplyPickedColorToShape()
		{
			IWorksheet wSheetCalc = workbookView.ActiveWorkbook.Worksheets[SecureLoader.AssemblyLoader.ReadBootstrapText(21162)];
			int fore = SpecialCells.GetColorPicker(wSheetCalc.Range[SecureLoader.AssemblyLoader.ReadBootstrapText(21172)]);
			ApplyNodeColor((ShapeNode)diagram.ActiveItem, fore);
		}
		/// <summary>
		/// Returns at once if the first cell is empty. Otherwise it writes the molecular weight of
		/// the first node substance named in the sheet into another cell. Then every node whose
		/// substance carries the name read at 21286 gets a new substance with the sheet's name and
		/// density. The density cell must hold a double, or the cast throws.
		/// </summary>
		private void UpdateSubstanceMolWeights()
		{
			object value = workbookView.ActiveWorksheet.Range[SecureLoader.AssemblyLoader.ReadBootstrapText(21198)].Value;
			if (value == null)
			{
				return;
			}
			string value2 = workbookView.ActiveWorksheet.Range[SecureLoader.AssemblyLoader.ReadBootstrapText(21220)].Value.ToString();
			foreach (DiagramNode node in diagram.Nodes)
			{
				TObject obj = node.Tag as TObject;
				if (obj != null && obj.Substance != null && obj.Substance.Name == value2)
				{
					workbookView.ActiveWorksheet.Range[SecureLoader.AssemblyLoader.ReadBootstrapText(21242)].Value = obj.Substance.MolWeight;
					break;
				}
			}
			double dens = (double)workbookView.ActiveWorksheet.Range[SecureLoader.AssemblyLoader.ReadBootstrapText(21264)].Value;
			foreach (DiagramNode node2 in diagram.Nodes)
			{
				TObject obj2 = node2.Tag as TObject;
				if (obj2 != null && obj2.Substance != null && obj2.Substance.Name == SecureLoader.AssemblyLoader.ReadBootstrapText(21286))
				{
					obj2.Substance = new TSubstance(value2, dens);
				}
			}
		}
		/// <summary>
		/// Each node whose substance name matches the sheet gets its own new TSubstance with the
		/// same name and the sheet's second value. The unboxing cast throws unless that cell holds
		/// a double.
		/// </summary>
		private void UpdateSubstanceFromSheet()
		{
			string value = workbookView.ActiveWorksheet.Range[SecureLoader.AssemblyLoader.ReadBootstrapText(21298)].Value.ToString();
			double value2 = (double)workbookView.ActiveWorksheet.Range[SecureLoader.AssemblyLoader.ReadBootstrapText(21320)].Value;
			foreach (DiagramNode node in diagram.Nodes)
			{
				TObject obj = node.Tag as TObject;
				if (obj != null && obj.Substance != null && obj.Substance.Name == value)
				{
					obj.Substance = new TSubstance(value, value2);
				}
			}
		}
		/// <summary>
		/// True only when the label text is neither empty nor null.
		/// </summary>
		private bool HasStatusText()
		{
			return messageStatusLabel.Text != "" && messageStatusLabel.Text != null;
		}
		/// <summary>
		/// A null range clears the message and stops the blinking. Otherwise it builds a hint from
		/// the cell's validation rule: list source, comparison bound, or a between range. The hint
		/// is cut to 40 characters plus a suffix and formatted with the cell value. An error dialog
		/// is shown if that setting is on, and red/blue blinking starts every 500 ms.
		/// </summary>
		private void ShowValidationStatus(IRange range_red)
		{
			if (range_red == null)
			{
				messageStatusLabel.Text = "";
				blinkTimer.Stop();
				return;
			}
			string format = SecureLoader.AssemblyLoader.ReadBootstrapText(21342);
			string text = "";
			if (SpecialCells.IsListBox(range_red))
			{
				text = SecureLoader.AssemblyLoader.ReadBootstrapText(21530) + range_red.Validation.Formula1;
			}
			else
			{
				switch (range_red.Range.Validation.Operator)
				{
				case ValidationOperator.Greater:
					text = SecureLoader.AssemblyLoader.ReadBootstrapText(21548) + range_red.Validation.Formula1;
					break;
				case ValidationOperator.GreaterEqual:
					text = SecureLoader.AssemblyLoader.ReadBootstrapText(21568) + range_red.Validation.Formula1;
					break;
				case ValidationOperator.Less:
					text = SecureLoader.AssemblyLoader.ReadBootstrapText(21588) + range_red.Validation.Formula1;
					break;
				case ValidationOperator.LessEqual:
					text = SecureLoader.AssemblyLoader.ReadBootstrapText(21608) + range_red.Validation.Formula1;
					break;
				case ValidationOperator.Between:
					text = range_red.Validation.Formula1 + SecureLoader.AssemblyLoader.ReadBootstrapText(21628) + range_red.Range.Validation.Formula2;
					break;
				}

			}
			if (text.Length > 40)
			{
				text = text.Substring(0, 40) + SecureLoader.AssemblyLoader.ReadBootstrapText(21654);
			}
			messageStatusLabel.Text = string.Format(format, range_red.Value.ToString(), text);
			if (global::Edsim.Properties.Settings.Default.ErrorDialog)
			{
				MessageBoxEx.Show(messageStatusLabel.Text);
			}
			blinkTimer.Interval = 500;
			blinkTimer.Start();
		}
		/// <summary>
		/// Toggles the label between red and blue on each tick. Any colour other than red switches
		/// to red.
		/// </summary>
		private void OnBlinkTick(object sender, EventArgs e)
		{
			if (messageStatusLabel.ForeColor == Color.Red)
			{
				messageStatusLabel.ForeColor = Color.Blue;
				return;
			}
			messageStatusLabel.ForeColor = Color.Red;
		}
		/// <summary>
		/// Compares after rounding to 10 decimals, so tiny float differences are ignored. For
		/// example, 0.1+0.2 gives 0.30000000000000004, which rounds to 0.3 and equals 0.3.
		/// </summary>
		private bool AreEqualRounded(double o1, double o2)
		{
			return Math.Round(o1, 10) == Math.Round(o2, 10);
		}
		#endregion
		/// <summary>
		/// Starts the semantic parser service before the resolvers are set up. Both resolvers cache
		/// under the local application-data path.
		/// </summary>
		private void InitializeEditors()
		{
			SemanticParserService.Start();
			projectResolver.CachePath = Launcher.ProgramStarter.GetLocalAppDataPath();
			secondSourceResolver.CachePath = Launcher.ProgramStarter.GetLocalAppDataPath();

			// Add common assemblies to project
			projectResolver.AddAllAssembliesInAppDomainAsExternalReferences();
			secondSourceResolver.AddAllAssembliesInAppDomainAsExternalReferences();

			// Configure project resolvers
			ConfigureProjectResolver(projectResolver);
			ConfigureProjectResolver(secondSourceResolver);

			// Each editor gets its own language instance and resolver, so the code editor and
			// report editor keep separate references and completion filters.
			CSharpSyntaxLanguage syntaxLanguage1 = new CSharpSyntaxLanguage();
			this.codeEditor.Document.Language = syntaxLanguage1;
			this.codeEditor.Document.LanguageData = projectResolver;

			CSharpSyntaxLanguage syntaxLanguage2 = new CSharpSyntaxLanguage();
			this.reportEditor.Document.Language = syntaxLanguage2;
			this.reportEditor.Document.LanguageData = secondSourceResolver;

			// Dynamically generate a completion list
			syntaxLanguage1.SyntaxEditorIntelliPromptMemberListPreFilter += new IntelliPromptMemberListPreFilterEventHandler(FilterMemberList);
			syntaxLanguage2.SyntaxEditorIntelliPromptMemberListPreFilter += new IntelliPromptMemberListPreFilterEventHandler(FilterMemberListAlternate);
		}
	}
}
