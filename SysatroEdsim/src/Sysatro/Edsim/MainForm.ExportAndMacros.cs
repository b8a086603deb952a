/*
 * Exports the diagram as WMF, PNG, PDF or Visio files or as a picture in a workbook, drives the
 * code generator, runs batch regression checks over a folder of models, and handles the macro
 * editor's file commands. Each diagram export saves the diagram bounds and scroll position,
 * shrinks the diagram to fit its items, exports, then restores both. The bitmap and workbook paths
 * reuse ExportWmf to write a temporary WMF beside the target and delete it afterward. BatchConvert
 * asks for a folder and calls RunModelsInFolder and FitModelsInFolder, which append to one shared
 * report that is logged at the end. The macro commands share captionMacroText as the current macro
 * path together with the codeEditor document.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using MindFusion.Diagramming;
using MindFusion.Diagramming.Export;

using ActiproSoftware.SyntaxEditor;
using System.Diagnostics;

namespace Sysatro.Edsim
{
  /// <summary>
  /// MainForm - Macro's 
  /// </summary>
  public partial class MainForm : Form
  {
    #region Private methods **************************************************

    //  ¦¦ export ¦¦ //

    private void ExportWmf(string path, bool transparentBackground = true)
    {
      #region

      // save diagram state //

      RectangleF bounds = new RectangleF(this.diagram.Bounds.Location, this.diagram.Bounds.Size);
      // The scroll position is kept because ResizeToFitItems changes the diagram bounds, which can
      // move the view; both are put back once the export is done.
      float x = this.diagramView.ScrollX;
      float y = this.diagramView.ScrollY;

      // resize =//

      this.diagram.ResizeToFitItems(0f);

      // prepare exporter //

      WmfExporter exporter = new WmfExporter();

      // A transparent export turns the background off. Shadows, effects and the background image
      // are always left out, whatever the caller asks for.
      exporter.RenderOptions.EnableBackground       = !transparentBackground;
      exporter.RenderOptions.EnableBackgroundImage  = false;
      exporter.RenderOptions.EnableShadows          = false;
      exporter.RenderOptions.EnableEffects          = false;

      // export //

      exporter.Export(this.diagram, path);

      // restore diagram state //

      this.diagram.Bounds = new RectangleF(bounds.Location, bounds.Size);
      // Restoring after the export means the user's view is unchanged, even though the file was
      // produced from the resized diagram.
      this.diagramView.ScrollTo(x, y);

      #endregion
    }

    /// <summary>
    /// Renders the diagram to a temporary WMF, loads it and draws it scaled into a new bitmap.
    /// Unless returnOnly is set, the bitmap is also saved as a PNG at path, and it is returned
    /// either way. For example, a 400x300 metafile at imageScale 1.5 gives a 600x450 bitmap.
    /// </summary>
    private Bitmap ConvertWmfToBitmap(string path, bool transparentBackground = true, double imageScale = 1, bool returnOnly = false)
    {
      Bitmap resultBitMap = null;

      // The temporary metafile has the same folder and base name as the target, with the extension
      // from ConstLib.FileExt.Wmf, so it can overwrite an existing file of that name.
      string path2 = Path.ChangeExtension(path, ConstLib.FileExt.Wmf);

      this.ExportWmf(path2, transparentBackground);

      // The image is loaded from a stream rather than by file name. Image.FromStream needs the
      // stream to stay open while the image is used, so the stream is only closed in finally,
      // after drawing.
      FileStream fMiFStream = new FileStream(path2, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);

      try
      {
        Image image = Image.FromStream(fMiFStream);

        // Scaled sizes are cut to integers, not rounded: a width of 301 at scale 0.5 becomes 150.
        Bitmap bmp = new Bitmap((int)(image.Width * imageScale), (int)(image.Height * imageScale));

        Graphics gBMP = Graphics.FromImage(bmp);

        gBMP.DrawImage(image, 0, 0, (int)(image.Width * imageScale), (int)(image.Height * imageScale));

        // result bitmap //

        resultBitMap = bmp;

        // save png ? //

        if (!returnOnly) bmp.Save(path, ImageFormat.Png);
      }
      finally
      {
        // The stream is closed before the delete so the temporary metafile is no longer held open.
        fMiFStream.Close();

        File.Delete(path2);
      }

      // return //

      return resultBitMap;
    }

    /// <summary>
    /// Writes the diagram to a PDF, with the same save, resize and restore steps as ExportWmf.
    /// </summary>
    private void ExportPdf(string path)
    {
      #region

      // save diagram state //

      RectangleF bounds = new RectangleF(this.diagram.Bounds.Location, this.diagram.Bounds.Size);
      float x = this.diagramView.ScrollX;
      float y = this.diagramView.ScrollY;

      // resize =//

      this.diagram.ResizeToFitItems(0f);

      // prepare exporter //

      PdfExporter exporter = new PdfExporter();

      // FitToPage scales the fitted diagram so it lands on the page instead of being cut off.
      exporter.AutoScale = MindFusion.Diagramming.Export.AutoScale.FitToPage;

      // export //

      exporter.Export(this.diagram, path);

      // restore diagram state //

      this.diagram.Bounds = new RectangleF(bounds.Location, bounds.Size);
      this.diagramView.ScrollTo(x, y);

      #endregion
    }

    /// <summary>
    /// Writes a Visio file based on the template in the Export folder under the startup path, then
    /// optionally opens the result.
    /// </summary>
    private void ExportVisio(string path)
    {
      #region

      // save diagram state //

      RectangleF bounds = new RectangleF(this.diagram.Bounds.Location, this.diagram.Bounds.Size);
      float x = this.diagramView.ScrollX;
      float y = this.diagramView.ScrollY;

      // resize =//

      this.diagram.ResizeToFitItems(0f);

      // prepare exporter //

      VisioExporter exporter = new VisioExporter();

      exporter.TemplatePath = Application.StartupPath + @"\Export\EdsimVsdTemplate.vsd";

      // export //

      exporter.Export(this.diagram, path);

      // restore diagram state //

      this.diagram.Bounds = new RectangleF(bounds.Location, bounds.Size);
      this.diagramView.ScrollTo(x, y);

      // Process.Start with a document path opens it in whatever program the shell associates with
      // it. Any failure is swallowed, so the export still counts as done.
      if (global::Edsim.Properties.Settings.Default.StartVisio)
      {
        try
        {
          System.Diagnostics.Process.Start(path);
        }
        catch { }
      }

      #endregion
    }

    /// <summary>
    /// Places a picture of the diagram on the workbook's "Model" sheet, fitted into the cell box.
    /// The sheet is shown while saving to path and hidden again afterward, and the picture is then
    /// removed from the live workbook.
    /// </summary>
    private void InsertDiagramIntoWorkbook(string path)
    {
      #region

      // The worksheet is looked up by name, so the active workbook must contain a sheet called
      // "Model".
      SpreadsheetGear.IWorksheet ws = this.chartWorkbookView.ActiveWorkbook.Worksheets["Model"];
      
      // calc image //

      string path2 = Path.ChangeExtension(path, ConstLib.FileExt.Wmf);

      this.ExportWmf(path2, true);

      FileStream fMiFStream = new FileStream(path2, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);

      try
      {
        Image image = Image.FromStream(fMiFStream);

        double imgHeight = image.Height;
        double imgWidth = image.Width;

        // fit image into "B4":"M32" //

        double xA1 = ws.WindowInfo.ColumnToPoints(1);
        // SpreadsheetGear indices are zero-based. Column 1 and row 3 give the top-left corner of
        // B4, and column 13 and row 32 give the left edge of column N and the top of row 33, which
        // is the bottom-right corner of M32.
        double yA1 = ws.WindowInfo.RowToPoints(3);
        double xB4 = ws.WindowInfo.ColumnToPoints(13);
        double yB4 = ws.WindowInfo.RowToPoints(32);

        // Scale factors that would stretch the picture to the full width or the full height of the
        // box.
        double xScl = (xB4 - xA1) / imgWidth;
        double yScl = (yB4 - yA1) / imgHeight;

        // The aspect ratio is kept by using the width factor only when the height it gives still
        // fits. Example: with a 600x400 box and a 300x300 image, xScl is 2 and yScl about 1.33;
        // 2*300 = 600 is not below 400, so yScl applies and the picture is 400x400.
        if (xScl * imgHeight < (yB4 - yA1))
        {
          imgHeight = imgHeight * xScl;
          imgWidth = imgWidth * xScl;
        }
        else
        {
          imgHeight = imgHeight * yScl;
          imgWidth = imgWidth * yScl;
        }

        // add image //

        ws.Shapes.AddPicture(path2, xA1, yA1, imgWidth, imgHeight);

        // show sheet //

        ws.Visible = SpreadsheetGear.SheetVisibility.Visible;

        // save as ? //

        switch (Path.GetExtension(path).ToLower())
        {
          // Only these two extensions trigger a SaveAs. For any other extension the picture is
          // added and removed again without writing a file.
          case ConstLib.FileExt.Zip: this.chartWorkbookView.ActiveWorkbook.SaveAs(path, SpreadsheetGear.FileFormat.OpenXMLWorkbookMacroEnabled); break;
          case ConstLib.FileExt.Xlsx: this.chartWorkbookView.ActiveWorkbook.SaveAs(path, SpreadsheetGear.FileFormat.Excel8); break;
        }

        // hide sheet //

        this.chartWorkbookView.ActiveWorkbook.Worksheets["Model"].Visible = SpreadsheetGear.SheetVisibility.Hidden;
      }
      finally
      {
        // Closed before the delete because AddPicture read the metafile from disk through path2.
        fMiFStream.Close();

        File.Delete(path2);
      }

      // remove image ! otherwise "cleaning" of Workbook fails //

      this.chartWorkbookView.ActiveWorkbook.Worksheets["Model"].Shapes[0].Delete();
      
      // start excel ? //

      if (global::Edsim.Properties.Settings.Default.StartExcel)
      {
        // Opens the saved file in its associated program when the StartExcel setting is on;
        // failures are ignored.
        try
        {
          System.Diagnostics.Process.Start(path);
        }
        catch { }
      }

      #endregion
    }
    
    /// <summary>
    /// Saves the current diagram to a temporary file and runs GenCod.CodeGenerator on it. The
    /// generator uses a settings file in the startup folder, named after permission with the XML
    /// extension. Errors and warnings go to the logger.
    /// </summary>
    private void GenerateCode(string code, string permission)
    {
      #region

      // GetTempFileName creates an empty file, which SaveDiagramFile then fills; it is deleted
      // once generation returns.
      string srcPath = Path.GetTempFileName();

      this.SaveDiagramFile(srcPath);

      string binPath = Application.StartupPath + @"\" + permission + ConstLib.FileExt.Xml;

      // compile //

      GenCod.CodeGenerator cGen = new GenCod.CodeGenerator(binPath, srcPath, code);
      
      string binFile = cGen.Generate();

      // messages/warnings //

      foreach (var msg in cGen.Errors) this.logger.Out(msg);
      foreach (var msg in cGen.Warnings) this.logger.Out(msg);
      // ToggleSplitPanel is called with false only when at least one error or warning was
      // reported.
      if (cGen.Errors.Count > 0 || cGen.Warnings.Count > 0) this.ToggleSplitPanel(this.mainSplitter, this.BayesButton, false);

      // delete temporary file //

      File.Delete(srcPath);

      #endregion
    }

    //  ¦¦ helpers ¦¦ //
    
    private Bitmap PadBitmap(Bitmap bitmap, int left, int top, int right, int bottom)
    {
      #region
      
      // The new bitmap is larger by the margins, and the source is drawn offset by left and top.
      // For example, 100x50 padded by 10,5,10,5 becomes 120x60 with the image at (10,5). A new
      // Bitmap starts fully transparent, so the margins stay transparent.
      Bitmap largerBitmap = new Bitmap(bitmap.Width + left + right, bitmap.Height + top + bottom);

      Graphics largeGraphX = Graphics.FromImage(largerBitmap);

      largeGraphX.DrawImage(bitmap, left, top);

      return largerBitmap;

      #endregion
    }

    //  ¦¦ batch ¦¦ //

    private void BatchConvert(bool sync2xml, bool fit, bool auto = false)
    {
      #region

      // stop-watch //

      Stopwatch sw = new Stopwatch();

      // The watch starts before the folder dialog, so the reported duration includes the time the
      // dialog stays open.
      sw.Start();

      // folder //

      StringBuilder sb = new StringBuilder();

      // Report text shared with RunModelsInFolder and FitModelsInFolder; it is only shown in
      // finally, once all passes have finished.
      sb.AppendLine().AppendLine("Result");

      FolderBrowserDialog fdb = new FolderBrowserDialog();

      // The browser starts in the Models folder under the startup path.
      fdb.SelectedPath = Application.StartupPath + @"\Models\";

      if (fdb.ShowDialog() == DialogResult.OK)
      {
        try
        {
          // In auto mode, full passes repeat until Escape is held when a pass ends. The folder
          // methods also check Escape after each model and stop their own pass early.
          do
          {
            // sync 2xml ? //

            if (sync2xml) this.RunModelsInFolder(sb, fdb.SelectedPath);

            // fit ? //

            if (fit) this.FitModelsInFolder(sb, fdb.SelectedPath);

            // cancel with escape-key ? //

            if (Keyboard.IsKeyDown(Keys.Escape))
            {
              // Clearing auto ends the loop once the current pass has finished.
              auto = false;
            }
          }
          while (auto);
        }
        catch (Exception x)
        {
          sb.AppendLine("Error");
          sb.AppendLine(x.Message);
        }
        finally
        {
          sb.AppendLine();
          
          // An abort is detected only by finding the "Abort !!!" marker that the folder methods
          // write into the report.
          if (sb.ToString().Contains("Abort !!!"))
          {
            sb.AppendLine("Duration (Abort) " + sw.Elapsed.ToString(@"d\.hh\:mm\:ss\.fff")); 
          }
          else
          {
            sb.AppendLine("Duration " + sw.Elapsed.ToString(@"d\.hh\:mm\:ss\.fff")); 
          }

          // The error box is cleared before the report is logged. The model tab is then selected
          // and the split panel toggled, whether the run finished, aborted or failed.
          this.errorTextBox.Text = "";
          this.logger.Out(sb.ToString());

          this.mainTabs.SelectedTab = this.modelTab;

          this.ToggleSplitPanel(this.mainSplitter, this.BayesButton, false);          
        }
      }

      #endregion
    }

    /// <summary>
    /// For each script file under the folder, builds the model, runs a standard simulation and
    /// writes the values of all variables except the simulation time to a TXT file beside the
    /// script. That text is compared with the file of the same name and XML extension. Each model
    /// adds one report line: ok, out of sync, or Error with a message.
    /// </summary>
    private void RunModelsInFolder(StringBuilder fEditor, string folderPath)
    {
      #region

      fEditor.AppendLine().AppendLine("Sync - Script <=> XML").AppendLine();

      string[] models = Directory.GetFiles(folderPath, "*" + ConstLib.FileExt.Csh, SearchOption.AllDirectories);

      // Sorting by path keeps the numbering in the report the same from run to run.
      models = models.OrderBy(name => name).ToArray();

      int i = 0;

      foreach (string modelFile in models)
      {
        i++;

        // The counter is padded to at least two digits: 7 prints as "07", while 123 stays "123".
        fEditor.Append(string.Format(CultureInfo.CurrentCulture, @"{0,2:d2} ""{1}"" ", i, modelFile));

        try
        {
          // read, calc and plot each model //

          this.modelInfo.Model = this.CreateModelFromScript(modelFile, true);

          this.modelInfo.ExtractPlotSettings();
          this.modelInfo.ExtractSimFitSettings();
          this.modelInfo.ExtractReportSettings();

          // A null model means script creation failed; the error box text is then copied into the
          // report.
          if (this.modelInfo.Model != null)
          {
            this.ModelRun(ModSim.SimMode.Standard, true, true);

            // save reference values //

            bool reportError = false;

            // Each variable adds a line "(FullName)_UnitValue_[UnitName]", for example
            // "(a.x)_2.5_[m]", between a header comment line and a closing line naming the
            // simulation time variable.
            string ptxt = @"// _CONTROL_Y_" + "\r\n";
            string filter = @"({0})_{1}_[{2}]" + "\r\n";

            foreach (ModLib.TVariable v in (from i1 in this.modelInfo.Model.Variables.Values where i1.Name != ModSim.ModelSimulator.SimTimeVariable select i1)) ptxt += string.Format(filter, v.FullName, v.UnitValue, v.Unit.Name);

            ptxt += "// _" + ModSim.ModelSimulator.SimTimeVariable + "_\r\n";

            // The TXT file is written every time, whether or not a reference exists or matches.
            FileLib.FileExt.WriteFile(Path.ChangeExtension(modelFile, ConstLib.FileExt.Txt), ptxt);

            // switch to chart ...

            this.mainTabs.SelectedTab = this.chartTab;

            // reference values ...

            string refFile = Path.ChangeExtension(modelFile, ConstLib.FileExt.Xml);

            // A model with no reference file is reported as ok.
            if (File.Exists(refFile))
            {
              // The whole file must match the generated text exactly, line endings included.
              if (FileLib.FileExt.ReadFile(refFile) != ptxt)
              {
                fEditor.AppendLine(" " + "out of sync");

                reportError = true;
              }
            }

            if (!reportError) fEditor.AppendLine(" " + "ok");

            // cancel with escape-key ? //

            System.Windows.Forms.Application.DoEvents();

            // DoEvents lets the window repaint and update key state before Escape is checked. The
            // check only runs after a model has simulated.
            if (Keyboard.IsKeyDown(Keys.Escape))
            {
              fEditor.AppendLine("Abort !!!");

              break;
            }
          }
          else
          {
            fEditor.AppendLine("Error");
            fEditor.AppendLine(this.errorTextBox.Text.Trim());
          }
        }
        catch (Exception x)
        {
          fEditor.AppendLine("Error");
          fEditor.AppendLine(x.Message);
        }
      }

      #endregion
    }

    /// <summary>
    /// For each XML file under the folder that has a LOG file beside it, fits the model built from
    /// the LOG file and compares every fitted parameter with the model built from the XML file. The
    /// report shows the largest relative difference in percent and the parameter it belongs to.
    /// Files are taken in the order Directory.GetFiles returns them.
    /// </summary>
    private void FitModelsInFolder(StringBuilder fEditor, string folderPath)
    {
      #region

      // Iteration counts and OSS values are summed over all fitted models and written after the
      // loop.
      int sumIterations = 0;
      double sumOSS = 0;

      fEditor.AppendLine().AppendLine("Fit").AppendLine();

      string[] models = Directory.GetFiles(folderPath, "*" + ConstLib.FileExt.Xml, SearchOption.AllDirectories);

      // i dont need to sort ...

      int i = 0;

      foreach (string modelFile in models)
      {
        i++;

        fEditor.Append(string.Format(CultureInfo.CurrentCulture, @"{0,2:d2} ""{1}"" ", i, modelFile));

        try
        {
          string lFile = Path.ChangeExtension(modelFile, ConstLib.FileExt.Log);

          // only if we have reference files ! //

          this.Text = Path.GetFileName(lFile);

          // Models with no LOG file are skipped with "no reference file".
          if (File.Exists(lFile))
          {
            ModWrk.TWorkModel lModel = this.CreateModelFromScript(modelFile, true);

            this.modelInfo.Model = this.CreateModelFromScript(lFile, true);

            this.modelInfo.ExtractPlotSettings();
            this.modelInfo.ExtractSimFitSettings();
            this.modelInfo.ExtractReportSettings();

            if (this.modelInfo.Model != null)
            {
              this.ModelFit();

              sumIterations += this.modelInfo.Model.Fitter.Algo.Iterations;
              sumOSS += this.modelInfo.Model.Fitter.Algo.Fmod.OSS;

              bool differ = false;
              string result = "";
              double hit = 0;

              // list the relative error ! //

              foreach (ModLib.TParameter v in (from i1 in this.modelInfo.Model.Parameters.Values where i1.Fitted select i1))
              {
                // The reference model must contain a parameter with the same FullName as each
                // fitted one.
                ModLib.TParameter u = lModel.Parameters[v.FullName];

                double d1 = MatLib.MathExt.Round(v.UnitValue, 10);
                double d2 = MatLib.MathExt.Round(u.UnitValue, 10);

                if (d1 != d2)
                {
                  // Values are rounded to 10 decimals first, so tiny float noise does not count.
                  // Example: a fitted 1.05 against a reference 1.00 gives 0.05, reported as "
                  // 5.00". A reference of 0 makes the ratio infinite, so that parameter is the one
                  // reported.
                  double dd = Math.Abs((d1 - d2) / d2);

                  if (dd > hit)
                  {
                    hit = dd;
                    result = v.FullName;
                  }

                  differ = true;
                }
              }

              if (differ)
              {
                // hit is turned into a percent and padded to eight characters, followed by the
                // name of the worst parameter.
                fEditor.AppendLine(string.Format(CultureInfo.CurrentCulture, " {0,8:#,##0.00} {1}", hit * 100, result));
              }
              else
              {
                fEditor.AppendLine(" " + "ok");
              }

              // cancel with escape-key ? //

              System.Windows.Forms.Application.DoEvents();

              if (Keyboard.IsKeyDown(Keys.Escape))
              {
                fEditor.AppendLine("Abort !!!");

                break;
              }
            }
            else
            {
              fEditor.AppendLine("Error");
              fEditor.AppendLine(this.errorTextBox.Text.Trim());
            }
          }
          else
          {
            fEditor.AppendLine(" " + "no reference file");
          }
        }
        catch (Exception x)
        {
          fEditor.AppendLine("Error");
          fEditor.AppendLine(x.Message);
        }
      }

      #endregion

      // The summary is written even after an abort, covering the models processed so far.
      fEditor.AppendLine();
      fEditor.AppendLine("Sum of Iterations " + sumIterations);
      fEditor.AppendLine("Sum of OSS % " + sumOSS);
    }

    #endregion

    #region Public methods ****************************************************

    //  ¦¦ macro's ¦¦ //

    public void FileCloseMacro()
    {
      // Asks about unsaved changes first. It then clears the editor text and the current macro
      // path, so the next save asks for a file name.
      this.ConfirmSaveScript();

      this.codeEditor.Document.Text = "";
      this.captionMacroText = null;

      this.UpdateTabStates();
    }

    public void FileNewMacro()
    {
      this.ConfirmSaveScript();

      // A new macro starts from the Macro.csh template in the Templates folder and has no path
      // yet.
      this.codeEditor.Document.LoadFile(Application.StartupPath + @"\Templates\Macro.csh");
      this.captionMacroText = null;

      this.UpdateTabStates();

      this.mainTabs.SelectedTab = this.macroTab;
    }

    public void FileOpenMacro()
    {
      #region

      this.ConfirmSaveScript();

      string fileName = "";
      // With no current macro, GetDirectoryName returns null and the Macros folder under the
      // startup path is used.
      string folder = Path.GetDirectoryName(this.captionMacroText);

      if (!this.HasText(folder)) folder = Application.StartupPath + @"\Macros\";

      // CSH files load as text. DLL and XML models are turned into script text through TWorkModel.
      // Other extensions leave the editor text unchanged.
      if (Sysatro.Dialogs.FileBox.OpenFile(ref fileName, folder, ConstLib.FileExt.Macro, "Macro Files"))
      {
        switch (Path.GetExtension(fileName).ToLower())
        {
          case ConstLib.FileExt.Csh: this.codeEditor.Document.LoadFile(fileName); break;
          case ConstLib.FileExt.Dll: this.codeEditor.Document.Text = ModWrk.TWorkModel.CreateFromDLL(fileName).GetCSH(); break;
          case ConstLib.FileExt.Xml: this.codeEditor.Document.Text = ModWrk.TWorkModel.CreateFromXML(fileName).GetCSH(); break;
        }

        // The opened file's base name is passed to ReplaceAllText.
        this.ReplaceAllText(Path.GetFileNameWithoutExtension(fileName));

        this.codeEditor.Document.Modified = false;
        // The current path always gets the macro extension, so a later save writes a macro file
        // rather than over the opened DLL or XML.
        this.captionMacroText = Path.ChangeExtension(fileName, ConstLib.FileExt.Macro);

        this.UpdateTabStates();

        this.mainTabs.SelectedTab = this.macroTab;
      }

      #endregion
    }

    /// <summary>
    /// Saves the editor text to a macro file after checking that the base name is a valid
    /// identifier. If the chosen extension is XML or DLL, the macro is also compiled. On success
    /// the DLL is loaded and its XML is written beside it; for example, choosing Pump.xml also
    /// writes Pump.dll and Pump.xml.
    /// </summary>
    public void FileSaveAsMacro()
    {
      #region

      string fileName = Path.GetFileNameWithoutExtension(this.captionMacroText);
      string folder = Path.GetDirectoryName(this.captionMacroText);

      if (!this.HasText(folder)) folder = Application.StartupPath + @"\Macros\";

      if (Sysatro.Dialogs.FileBox.SaveFile(ref fileName, folder, ConstLib.FileExt.Macro, "Macro Files", true))
      {
        string name = Path.GetFileNameWithoutExtension(fileName);
        string compileMessage;

        // An invalid name only shows a message; nothing is saved and the current path stays the
        // same.
        if (!ModLib.ReflectionHelper.IsValidIdentifier(name))
        {
          string message = string.Format(@"""{0}"" is not a valid name.", name);

          Sysatro.Dialogs.MessageBoxEx.Show(message, "Save Macro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
        else
        {
          this.ReplaceAllText(name);

          this.captionMacroText = Path.ChangeExtension(fileName, ConstLib.FileExt.Macro);

          this.codeEditor.Document.SaveFile(this.captionMacroText, LineTerminator.CarriageReturnNewline);
          this.codeEditor.Document.Modified = false;

          // compile ? //

          switch (Path.GetExtension(fileName).ToLower())
          {
            // A CSH target is only saved, not compiled.
            case ConstLib.FileExt.Csh:
              break;

            case ConstLib.FileExt.Xml:
            case ConstLib.FileExt.Dll:
              // Compile errors go to the compile log, and no DLL is loaded.
              if (!ModWrk.TWorkModel.CompileCSH(this.captionMacroText, out compileMessage))
              {
                this.compileLog.Out(compileMessage);
              }
              else
              {
                ModWrk.TWorkModel model = ModWrk.TWorkModel.CreateFromDLL(Path.ChangeExtension(fileName, "dll"));

                FileLib.FileExt.WriteFile(Path.ChangeExtension(fileName, "xml"), model.GetXML());
              }
              break;
          }
        }
      }

      #endregion
    }

    /// <summary>
    /// Asks for the object's name, with objName as the default, and puts a declaration line in
    /// place of the editor's current selection. Example: typeName "TPump", name "p1" and
    /// description "pump" give "TPump p1 = new TPump(); // pump".
    /// </summary>
    public void InsertMacroObject(string typeName, string objName, string description)
    {
      #region

      Sysatro.Dialogs.InputBox.Show("Insert Object", "Name of the new " + typeName + " object:", ref objName);

      string code = "\r\n    " + typeName + " " + objName + " = new " + typeName + "(); // " + description + "\r\n";

      this.codeEditor.SelectedView.SelectedText = code;

      #endregion
    }

    /// <summary>
    /// Saves to the current macro path if there is one; otherwise Save As asks for a name.
    /// </summary>
    public void FileSaveMacro()
    {
      if (this.HasText(this.captionMacroText))
      {
        this.codeEditor.Document.SaveFile(this.captionMacroText, LineTerminator.CarriageReturnNewline);
        this.codeEditor.Document.Modified = false;
      }
      else
      {
        this.FileSaveAsMacro();
      }
    }

    /// <summary>
    /// MacroBuild, MacroRun and MacroFit differ only in the ProcessMode they pass to CodeBuild.
    /// </summary>
    public void MacroBuild()
    {
      this.CodeBuild(ProcessMode.Build);
    }

    public void MacroRun()
    {
      this.CodeBuild(ProcessMode.Run);
    }

    public void MacroFit()
    {
      this.CodeBuild(ProcessMode.Fit);
    }

    /// <summary>
    /// Saves the macro, compiles it to a DLL, loads that DLL as a model and lays it out on the
    /// model tab.
    /// </summary>
    public void MacroModel()
    {
      #region

      this.FileSaveMacro();

      // Checked again after saving, because the Save As dialog may have been cancelled or the name
      // rejected, leaving no path.
      if (!this.HasText(this.captionMacroText))
      {
        this.compileLog.Out("No macro file to compile.");
      }
      else
      {
        string compileMessage;

        if (!ModWrk.TWorkModel.CompileCSH(this.captionMacroText, out compileMessage))
        {
          this.compileLog.Out(compileMessage);
        }
        else
        {
          ModWrk.TWorkModel model = ModWrk.TWorkModel.CreateFromDLL(Path.ChangeExtension(this.captionMacroText, "dll"));

          this.LayoutModel(model);
          this.UpdateMenuState(false);

          this.mainTabs.SelectedTab = this.modelTab;
        }
      }

      #endregion
    }

    #endregion Public method
  }
}
