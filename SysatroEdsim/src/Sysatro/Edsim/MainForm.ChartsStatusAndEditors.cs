/*
 * Handles the simulation chart, the substance cells of the active worksheet, the validation status
 * line and the two C# code editors of the main form. GetPlotAxes is the shared way into the chart
 * sheet: RenderChartImage strips the chart down to its series for a bitmap and then restores its
 * look, and ApplyPlotSettings pushes grid and log-scale flags onto the axes. Cells Q2 and Q4 hold
 * a substance name and molecular weight that UpdateMolWeight and RenameSubstance copy onto the
 * substances of diagram nodes. ShowValidationStatus writes a cell's value and validation rule to
 * the status label, and the editor setup gives each editor its own resolver, references from an
 * XML file and a member-list filter.
 */
using System;
using System.Linq;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Xml.Linq;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using MindFusion.Diagramming;
using MindFusion.Diagramming.Layout;
using MindFusion.Diagramming.WinForms;
using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.SyntaxEditor.Addons.CSharp;
using ActiproSoftware.SyntaxEditor.Addons.DotNet.Dom;
using Sysatro.Dialogs;
using Sysatro.Edsim.FileLib;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.OutSsg;
using Sysatro.Edsim.PluLib;
using Edsim.Properties;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;

namespace Sysatro.Edsim
{
public partial class MainForm : Form
{
   /// <summary>
   /// Finds a series by the text before the first '(' of its name, trimmed. For example, "Glucose
   /// (mM)" matches a variable whose FullName is "Glucose", and a name with no '(' is compared
   /// whole. Returns the first match, or null when no series matches.
   /// </summary>
   ISeries FindSeries(IChart chart, TVariable varFind)
   {
      for (int i = 0; i < chart.SeriesCollection.Count; i++)
      {
         ISeries sr = chart.SeriesCollection[i];
         string[] name = sr.Name.Split('(');
         if (name[0].Trim() == varFind.FullName)
            return sr;
      }
      return null;
   }

   /// <summary>
   /// Reads the chart on the sheet named "Chart". An axis the chart does not have comes back
   /// as null, and every caller must check for that.
   /// </summary>
   private void GetPlotAxes(out IChart chart, out IAxis axisX, out IAxis axisY1, out IAxis axisY2)
   {
      chart = null;
      axisX = null;
      axisY1 = null;
      axisY2 = null;
      // The cast throws if the sheet named "Chart" is not a chart sheet.
      chart = ((IChartSheet)chartWorkbookView.ActiveWorkbook.Sheets["Chart"]).Chart;
      if (chart.HasAxis [AxisType.Category, AxisGroup.Primary])  axisX  = chart.Axes[AxisType.Category, AxisGroup.Primary];
      if (chart.HasAxis [AxisType.Value, AxisGroup.Primary])     axisY1 = chart.Axes[AxisType.Value,    AxisGroup.Primary];
      if (chart.HasAxis [AxisType.Value, AxisGroup.Secondary])   axisY2 = chart.Axes[AxisType.Value,    AxisGroup.Secondary];
   }

   private Image RenderChartImage()
   {
      // x and y keep the axis title texts so they can be written back once the titles are shown
      // again.
      string x, y;
      IChart xlChart;
      IAxis axisX, axisY1, axisY2;
      x = "";
      y = "";
      // Each display flag below is false when its axis is missing, so the restore step never
      // touches an axis that was never there.
      GetPlotAxes(out xlChart, out axisX, out axisY1, out axisY2);
      bool displayFrame    =      xlChart.PlotArea.Format.Line.Visible;
      bool displayLegend   =      xlChart.HasLegend;
      bool displayXTitle   = axisX != null && axisX.HasTitle;
      bool displayYTitle   = axisY1!= null && axisY1.HasTitle;
      bool displayXGrid    = axisX != null && axisX.HasMajorGridlines;
      bool displayYGrid    = axisY1!= null && axisY1.HasMajorGridlines;

      if (displayXTitle) x = axisX.  AxisTitle.Text;
      if (displayYTitle) y = axisY1.AxisTitle.Text;
      // The frame, legend, titles, gridlines and all three axes are hidden so that the bitmap
      // shows only the plotted lines.
      xlChart.PlotArea.Format.Line.Visible = false;
      xlChart.HasLegend           =       false;
      if (axisX != null) axisX .HasTitle = false;
      if (axisY1!= null) axisY1.HasTitle = false;
      if (axisX != null) axisX .HasMajorGridlines = false;
      if (axisY1!= null) axisY1.HasMajorGridlines = false;
      xlChart.HasAxis[AxisType.Category, AxisGroup.Primary  ] = false;
      xlChart.HasAxis[AxisType.Value   , AxisGroup.Primary  ] = false;
      xlChart.HasAxis[AxisType.Value   , AxisGroup.Secondary] = false;

      // Thicker lines keep the curves visible in the bitmap.
      for (int i = 0; i < xlChart.SeriesCollection.Count; i++)
         xlChart.SeriesCollection[i].Format.Line.Weight = 5;

      SpreadsheetGear.Drawing.Image spread = new SpreadsheetGear.Drawing.Image(xlChart);
      Image result = spread.GetBitmap();
      // Axes are switched back on first, using whether GetPlotAxes found them, so that their
      // gridlines and titles can then be restored. The secondary axis only has its presence
      // restored, because nothing else on it was changed.
      xlChart.HasAxis[AxisType.Category, AxisGroup.Primary  ] = axisX  != null;
      xlChart.HasAxis[AxisType.Value   , AxisGroup.Primary  ] = axisY1 != null;
      xlChart.HasAxis[AxisType.Value   , AxisGroup.Secondary] = axisY2 != null;
      if (axisX  != null) axisX    .HasMajorGridlines = displayXGrid;
      if (axisY1 != null) axisY1   .HasMajorGridlines = displayYGrid;
      if (axisX  != null) axisX    .HasTitle = displayXTitle;
      if (axisY1 != null) axisY1   .HasTitle = displayYTitle;
      xlChart.PlotArea.Format.Line.Visible = displayFrame;
      xlChart.HasLegend           =  displayLegend;
      if (displayXTitle) axisX.  AxisTitle.Text = x;
      if (displayYTitle) axisY1.AxisTitle.Text = y;

      // Every series leaves with weight 1.5, whatever weight it had before the render.
      for (int i = 0; i < xlChart.SeriesCollection.Count; i++)
         xlChart.SeriesCollection[i].Format.Line.Weight = 1.5;

      return result;
   }

   private void ApplyDesktopColor()
   {
      // The settings sheet is saved before the desktop color is read from Settings.Default.
      SaveSettingsSheet(true);
      SetBackgroundColor(Settings.Default.DesktopColor);
   }

   private void ApplyPlotSettings()
   {
      // The simulation sheet is loaded first so that modelInfo.PlotSet holds the current flags
      // before they reach the axes.
      LoadSimulationSheet(true);

      // update plot ...
      IChart chart;
      IAxis axisX, axisY1, axisY2;
      GetPlotAxes(out chart, out axisX, out axisY1, out axisY2);
      if (axisX != null)
      {
         axisX.HasMajorGridlines = modelInfo.PlotSet.Xgrid;
         // The scale is reset to linear before the log flag is checked, so clearing the flag turns
         // a logarithmic axis back to linear.
         axisX.ScaleType = ScaleType.Linear;
         if (modelInfo.PlotSet.Xlog) axisX.ScaleType = ScaleType.Logarithmic;
      }
      if (axisY1 != null)
      {
         axisY1.HasMajorGridlines = modelInfo.PlotSet.Ygrid;
         axisY1.ScaleType = ScaleType.Linear;
         if (modelInfo.PlotSet.Ylog) axisY1.ScaleType = ScaleType.Logarithmic;
      }
   }

   private void ChooseColorMenu()
   {
      IWorksheet settings = workbookView.ActiveWorkbook.Worksheets["Settings"];
      // The color comes from the COLOR cell on the Settings sheet. The explicit cast of ActiveItem
      // throws if the active item is not a ShapeNode.
      int value = SpecialCells.GetColorPicker(settings.Range["COLOR"]);
      SetNodeColor((ShapeNode)diagram.ActiveItem, value);
   }

   private void UpdateMolWeight()
   {
      // Q2 holds the substance name. An empty Q2 ends the method before anything is changed.
      object cell = workbookView.ActiveWorksheet.Range["Q2"].Value;
      if (cell == null) return;
      string cell2 = workbookView.ActiveWorksheet.Range["Q2"].Value.ToString();
      // Only the first node whose substance has the Q2 name supplies the weight for Q4. With no
      // match, Q4 keeps whatever it already held.
      foreach (DiagramNode node in diagram.Nodes)
      {
         TObject obj = (node.Tag as TObject);
         if (obj != null && obj.Substance != null)
         {
            if (obj.Substance.Name == cell2)
            {
               workbookView.ActiveWorksheet.Range["Q4"].Value = obj.Substance.MolWeight;
               break;
            }
         }
      }
      // The unboxing cast needs Q4 to hold a double and throws on an empty cell or on any other
      // type.
      double cell3 = (double)workbookView.ActiveWorksheet.Range["Q4"].Value;
      foreach (DiagramNode node in diagram.Nodes)
      {
         TObject obj = (node.Tag as TObject);
         if (obj != null && obj.Substance != null)
         {
            // Nodes still carrying the placeholder substance "Molecule Name" get the Q2 name and
            // the Q4 weight. For example, Q2 = "Glucose" and a Glucose node with weight 180 give
            // Q4 = 180 and turn each placeholder into Glucose 180.
            if (obj.Substance.Name == "Molecule Name")
            {
               obj.Substance = new TSubstance(cell2, cell3);
            }
         }
      }
   }

   private void RenameSubstance()
   {
      // Unlike UpdateMolWeight, there is no null check here, so an empty Q2 makes ToString throw
      // and an empty Q4 makes the cast throw.
      string cell = workbookView.ActiveWorksheet.Range["Q2"].Value.ToString();
      double cell2 = (double)workbookView.ActiveWorksheet.Range["Q4"].Value;
      foreach (DiagramNode node in diagram.Nodes)
      {
         TObject obj = (node.Tag as TObject);
         if (obj != null && obj.Substance != null)
         {
            // Nodes are matched by the Q2 name, so each matching node keeps its name and gets a
            // new substance object with the weight from Q4.
            if (obj.Substance.Name == cell)
            {
               obj.Substance = new TSubstance(cell, cell2);
            }
         }
      }
   }

   private bool HasStatusText()
   {
      return StatusLabel.Text != "" && StatusLabel.Text != null;
   }

   private void ShowValidationStatus(IRange range)
   {
      // A null range clears the label and stops the color timer.
      if (range == null)
      {
         StatusLabel.Text = "";
         StatusTimer.Stop();
      }
      else
      {
         // The label reads "  #:   value - rule", and a null cell value is shown as "NULL".
         string s = @"  #:   {0} - {1}";
         string r;
         if (SpecialCells.IsListBox(range))
         {
            r = @"LIST - " + range.Validation.Formula1;
         }
         else
         {
            // Operators that are not listed, for example equality, leave the rule text empty.
            // Between shows both bounds as "Formula1 - Formula2".
            switch (range.Range.Validation.Operator)
            {
               case ValidationOperator.Greater:      r = @"GREAT - " + range.Validation.Formula1; break;
               case ValidationOperator.GreaterEqual: r = @"GREATEQUAL - " + range.Validation.Formula1; break;
               case ValidationOperator.Less:         r = @"LESS - " + range.Validation.Formula1; break;
               case ValidationOperator.LessEqual:    r = @"LESSEQUAL - " + range.Validation.Formula1; break;
               case ValidationOperator.Between:      r = range.Validation.Formula1 + @" - " + range.Range.Validation.Formula2; break;
               default: r = ""; break;
            }
         }
         // A long rule is cut to 40 characters plus "...", so a 50-character rule becomes 43
         // characters.
         if (r.Length > 40) r = r.Substring(0, 40) + @"...";
         StatusLabel.Text = string.Format(s, (range.Value != null ? range.Value.ToString() : @"NULL"), r);
         if (Settings.Default.ErrorDialog) MessageBoxEx.Show(StatusLabel.Text);
         // The timer is restarted at 500 ms each time a status is shown.
         StatusTimer.Interval = 500;
         StatusTimer.Start();
      }
   }

   private void ToggleStatusColor(object sender, EventArgs e)
   {
      // Any color other than red becomes red, so the label alternates between red and blue on each
      // call.
      if (StatusLabel.ForeColor == Color.Red)
      {
         StatusLabel.ForeColor = Color.Blue;
      }
      else
      {
         StatusLabel.ForeColor = Color.Red;
      }
   }

   private bool FormulaEquals(double a, double b)
   {
      // Both values are rounded to 10 decimals, with the default to-even midpoint rule, before
      // they are compared. 0.1 + 0.2 and 0.3 are equal here. Two values very close together can
      // still differ if they round to opposite sides of a 10th-decimal step.
      return (double) Math.Round(a, 10) == (double) Math.Round(b, 10);
   }

   private void InitializeSyntaxEditors()
   {
      // Start the semantic parser service
      SemanticParserService.Start();

      // set cache path
      projectResolver      .CachePath = Program.SyntaxEditorCachePath;
      // Both editors share one cache path but keep separate resolvers, so each editor resolves its
      // references independently.
      SecondProjectResolver.CachePath = Program.SyntaxEditorCachePath;

      projectResolver      .AddAllAssembliesInAppDomainAsExternalReferences();
      SecondProjectResolver.AddAllAssembliesInAppDomainAsExternalReferences();

      // References listed in Services.cs are added to both resolvers after the app-domain
      // assemblies.
      AddReferencesFromConfig(projectResolver);
      AddReferencesFromConfig(SecondProjectResolver);

      // Configure the C# syntax language
      CSharpSyntaxLanguage csharp = new CSharpSyntaxLanguage();
      codeEditor.Document.Language = csharp;
      codeEditor.Document.LanguageData = projectResolver;
      // A second language instance is needed because each editor attaches its own member-list
      // filter to its language.
      CSharpSyntaxLanguage csharp2 = new CSharpSyntaxLanguage();
      SecondSyntaxEditor.Document.Language   = csharp2;
      SecondSyntaxEditor.Document.LanguageData = SecondProjectResolver;

      csharp .SyntaxEditorIntelliPromptMemberListPreFilter += FilterFirstMemberList;    // filter certain entries
      csharp2.SyntaxEditorIntelliPromptMemberListPreFilter += FilterSecondMemberList;   // filter certain entries
   }

   private void FilterFirstMemberList(object sender, IntelliPromptMemberListPreFilterEventArgs e)
   {
      // Each array lists member-list keys to drop from the first editor's completion list. Keys
      // that are not in the list are ignored. The arrays are built again on every event.
      string[] delete1 =
      {
         @"ActiproSoftware.SyntaxEditor",
         @"ActiproSoftware.Text",
         @"ActiproSoftware.Text.Indicators",
         @"ActiproSoftware.Text.Instr",
         @"ActiproSoftware.Text.Lexing",
         @"ActiproSoftware.Text.Parsing",
         @"ActiproSoftware.Text.Projections",
         @"ActiproSoftware.Text.RegularExpressions",
         @"ActiproSoftware.Text.Rendering",
         @"ActiproSoftware.Text.Rendering.Binding",
         @"ActiproSoftware.Text.Rendering.Printing",
      };

      string[] delete2 =
      {
         @"abstract",
         @"as",
         @"base",
         @"interface",
         @"internal",
         @"inner",
         @"unit"
      };

      string[] delete3 =
      {
         @"is",
         @"new",
         @"null",
         @"private",
         @"protected",
         @"return",
      };

      string[] delete4 =
      {
         @"getype",
         @"typeid",
         @"sizeof"
      };

      string[] delete5 =
      {
         @"IsLogging"
      };

      string[] delete6 =
      {
         @"Edsim.ModLib.CtrName.Options",
         @"Edsim.ModLib.CtrName.Measure",
         @"Edsim.ModLib.CtrName.Curve",
         @"Edsim.ModLib.CtrName.Geometry"
      };

      string[] delete7 =
      {
         @"Max",
         @"MaxVol",
         @"Min"
      };

      string[] delete8 =
      {
         @"Tube220Box"
      };

      IntelliPromptMemberListPreFilterEventArgs args = e;
      Remove(args.Items, delete1, delete2, delete3, delete4, delete5, delete6, delete7, delete8);
   }
   
   private void FilterSecondMemberList(object sender, IntelliPromptMemberListPreFilterEventArgs e)
   {
      string[] delete1 =
      {
         @"ActiproSoftware.SyntaxEditor",
         @"ActiproSoftware.Text",
         @"ActiproSoftware.Text.Indicators",
         @"ActiproSoftware.Text.Instr",
         @"ActiproSoftware.Text.Lexing",
         @"ActiproSoftware.Text.Parsing",
         @"ActiproSoftware.Text.Projections",
         @"ActiproSoftware.Text.RegularExpressions",
         @"ActiproSoftware.Text.Rendering",
         @"ActiproSoftware.Text.Rendering.Binding",
         @"ActiproSoftware.Text.Rendering.Printing",
      };

      // Besides the keywords, this editor also hides console, debug, environment and app-domain
      // types and the application's own namespaces.
      string[] delete2 =
      {
         @"abstract",
         @"as",
         @"base",
         @"interface",
         @"internal",
         @"inner",
         @"Console",
         @"Debug",
         @"String",
         @"unit",
         @"AppDomain",
         @"AppDomainManager",
         @"AppDomainInitializer",
         @"AppDomainUnloadedException",
         @"Environment",
         @"ActiproSoftware.SyntaxEditor",
         @"ActiproSoftware.SyntaxEditor.Addons.CSharp",
         @"ActiproSoftware.SyntaxEditor.Addons.DotNet.Dom",
         @"Sysatro.Edsim.FileLib",
         @"Sysatro.Edsim.ModLib",
         @"Sysatro.Edsim.ModFit",
         @"Sysatro.Edsim.ModSim",
         @"Sysatro.Edsim.OutCod",
         @"Sysatro.Edsim.OutSsg",
         @"Sysatro.Edsim.WrkDlg",
      };

      string[] delete3 =
      {
         @"is",
         @"new",
         @"null",
         @"private",
         @"protected",
         @"return",
      };

      string[] delete4 =
      {
         @"getype",
         @"typeid",
         @"sizeof"
      };

      string[] delete5 =
      {
         @"Edsim.ModLib.CtrName.Options.EnzymeMolWeight",
         @"Edsim.ModLib.CtrName.Options.Mutot",
         @"Edsim.ModLib.CtrName.Measure",
         @"Edsim.ModLib.CtrName.Curve",
         @"Edsim.ModLib.CtrName.Geometry"
      };
      
      // Object members that are hidden only in the second editor.
      string[] delete6 =
      {
         @"GetType",
         @"MemberwiseClone",
         @"ReferenceEquals"
      };

      string[] delete7 =
      {
         @"Gc",
         @"Log",
         @"Max",
         @"MaxVol",
         @"Min"
      };

      string[] delete8 =
      {
         @"Tube220Box"
      };

      // Names hidden from the second editor's completion list.
      string[] delete9 =
      {
         @"GetModule",
         @"GetRandom",
         @"IsMaster",
         @"InRunIndex",
         @"OutError",
         @"Time",
         @"Tracer"
      };

      IntelliPromptMemberListPreFilterEventArgs args = e;
      Remove(args.Items, delete1, delete2, delete3, delete4, delete5, delete6, delete7, delete8, delete9);
   }

   /// <summary>
   /// Keys are compared exactly and case-sensitively. A name that appears in more than one array is
   /// simply removed once.
   /// </summary>
   private void Remove(Hashtable items, params string[][] args)
   {
     foreach (string[] f in args)
        foreach (string x in f)
           if (items.ContainsKey(x))
              items.Remove(x);
   }

   private void OnContextMenuRequest(object sender, ContextMenuRequestEventArgs e)
   {
   }

   private void AddReferencesFromConfig(DotNetProjectResolver resolver)
   {
      // Services.cs is parsed as XML, not as C# source.
      string file = AppDomain.CurrentDomain.BaseDirectory + @"Services.cs";
      XDocument doc = XDocument.Parse(FileExt.ReadFile(file));
      // The folder comes from the Include attribute of the first Reference element only, and it is
      // joined to the base directory with no separator added. First throws if the file has no
      // Reference element.
      string path2 = AppDomain.CurrentDomain.BaseDirectory + doc.Descendants("Reference").First().Attribute("Include").Value;
      // Every element nested under any Reference element names one DLL. For example, Include
      // "Lib/" and a child value "Foo" give BaseDirectory + "Lib/dll/Foo.dll".
      foreach (XElement reference in doc.Descendants("Reference").Descendants())
      {
        resolver.AddExternalReference(path2 + @"dll/" + reference.Value + @".dll");
      }
   }
}
}
