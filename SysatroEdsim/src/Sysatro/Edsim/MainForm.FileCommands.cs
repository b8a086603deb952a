/*
 * Handles the main form's file and model commands. It loads unit definitions from an XML file
 * beside the executable, copies the diagram to the clipboard, opens, merges, imports, saves and
 * batch-rewrites model files, prints, and starts builds and simulation runs. Most commands first
 * call ModelBuild, which logs any exception and returns false, so they stop when the model does
 * not build. OpenModelFile picks a loader by file extension and can pass the loaded model through
 * a merge procedure. The merge commands copy plugManager.AppXML into savedAppXml before loading
 * and write it back afterwards. A model that opens becomes modelInfo.Model, and its plot, fit and
 * report settings are then extracted.
 */
#pragma warning disable 0219, 1587

using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using System.Xml;  
using System.Xml.Linq;
using MindFusion.Licensing;
using MindFusion.Common;
using MindFusion.Diagramming;
using MindFusion.Diagramming.Layout;  
using System.Drawing;
using System.Drawing.Drawing2D;

using System.Drawing.Imaging;
using System.Windows.Forms;
using Sysatro.Dialogs;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Printing;
using SpreadsheetGear.Windows.Forms;
using SyntaxEditor = ActiproSoftware.SyntaxEditor.SyntaxEditor;
using ActiproSoftware.SyntaxEditor.Addons.DotNet;

using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.FileLib;
using Sysatro.Edsim.MatLib;

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.ImpXls;
using Sysatro.Edsim.NumLib;
using FR = Sysatro.Edsim.FileLib.FileExt;

namespace Sysatro.Edsim
{
/// <summary>Main application form</summary>
public partial class MainForm : Form
{
/// <summary>Load unit definition file</summary>
    void LoadUnitDefinitions()
    {
        // The unit file is named after the executable and sits in the startup directory, so
        // App.exe reads StartupPath\App.unt.xml; a missing or malformed file makes XDocument.Load
        // throw to the caller.
        string initPath = Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath);
        string inFile = System.Windows.Forms.Application.StartupPath+@"\"+initPath+".unt.xml";

        XDocument doc = XDocument.Load(inFile);
        foreach (XElement item in doc.Descendants("Quantity"))
        {
            string qname = item.Attribute("Name").Value;
            // Units are added only to quantities already registered in TQuantity.Quantities; a
            // Quantity element with an unknown name is skipped without notice.
            if (TQuantity.Quantities.ContainsKey(qname))
            {
                TQuantity quantity = TQuantity.Quantities[qname];
                foreach (XElement unit in item.Descendants("Unit"))
                {
                    string uname = unit.Attribute("Name").Value;
                    // A unit name that already exists keeps its current definition, so when the
                    // file repeats a name only its first entry is used.
                    if (!quantity.Units.ContainsKey(uname))
                    {
                        // Without a Conv attribute the conversion factor is 1.0, and without Out0
                        // the flag is false.
                        double fac = 1.0; 
                        bool out0 = false;
                        if (unit.Attribute("Conv")!=null) fac = Double.Parse(unit.Attribute("Conv").Value);
                        if (unit.Attribute("Out0")!=null) out0 = Boolean.Parse(unit.Attribute("Out0").Value);
                        TUnit u = new TUnit(quantity, uname, fac, out0); 
                        quantity.Add(u);
                    }                      
                }
            }
        }
    }

/// Copy clipboard
    public void CopyClip()
    {
        // Only the model and chart tabs copy anything; on any other tab the command does nothing.
        if (mainTabs.SelectedTab==modelTab) ModelCopyBitmap();
        else if (mainTabs.SelectedTab==chartTab) ChartCopyBitmap();
    }

/// \brief Copy bitmap to clipboard
/** The metafile copy on the clipboard doesn't look like the control because "the receiving application 
 *  does not support the Windows enhanced meta-file format." This routine seems to work.
 */
    public void ModelCopyBitmap()
    {
        // The diagram goes onto the clipboard as a plain bitmap made by ConvertWmfToBitmap and
        // passed through PadBitmap, not as a metafile.
        Bitmap bm = ConvertWmfToBitmap("Save Model", false, 2.0, true);
        bm = PadBitmap(bm, 0, 0, -4, -4);
        System.Windows.Forms.Clipboard.SetImage(bm);
    }

/// \brief Copy enhanced metafile to clipboard
public void ModelCopyPicture()
	{
        // The metafile makes a round trip through a temporary file: ExportWmf writes it,
        // Image.FromFile reads it back, and the helper puts it on the clipboard using the form's
        // window handle.
        string outt = Path.GetTempFileName();
        ExportWmf(outt, true);
        System.Drawing.Image m = System.Drawing.Image.FromFile(outt);
        ClipboardMetafileHelper.PutEnhMetafileOnClipboard(Handle, m);
    }

/// Close model
public void FileCloseModel()
{
    // Closing goes through FileNewModel, so the user gets the same confirmation, and Cancel leaves
    // the model as it is.
    FileNewModel();
}

/// Clear model objects
public void FileNewModel()
{
    string msg = "This will delete all objects from \nthe current model. Are you sure?";
    string caption = "Delete all objects?";
    if (MsgBox.Show(this,msg,caption,MessageBoxButtons.OKCancel)==DialogResult.OK)
    {
        ResetModel(true);
    }
}

/// Open model file
public void FileOpenModel()
{
    OpenModelFile();
}

/// Import models from an Excel workbook
public void FileMergePats()
{
    // Import needs a built model because the current model's XML is passed to the importer along
    // with the workbook.
    if (ModelBuild())
    {
        string inFile = "";
        string dir = System.Windows.Forms.Application.StartupPath+"\\Output";
        string filter = "Excel 95/97/2K/XP Work Files (*.xls)|*.xls";
        if (FileBox.OpenFile(ref inFile,dir,"Open Excel File",filter))
        {
            TWorkModel mt = modelInfo.Model;
            // AppXML is set just before GetXML so the serialized model carries the plugin
            // manager's current AppXML.
            mt.AppXML = plugManager.AppXML;
            string mxml = modelInfo.Model.GetXML();
            try
            {
                Dictionary<string,TWorkModel> mm =
                    ImportXls.Import(inFile,null,mxml,culture,ReportProgress);
                int k = 0;
                foreach (TWorkModel m in mm.Values)
                {
                    ReportProgress(++ k,mm.Count,"Building Model");
                    XmlDocument doc = CreateModelXml(m);
                    // Each imported model is saved in a folder named after the workbook, with the
                    // file named from its Notes; C:\Data\pats.xls with Notes P01 gives
                    // C:\Data\pats\P01.xml, and models with equal Notes overwrite each other.
                    string outFile = Path.ChangeExtension(inFile,null)+@"\"+m.Notes+".xml";
                    Directory.CreateDirectory(Path.GetDirectoryName(outFile));
                    doc.Save(outFile);
                }
                // The success text is set only after every model has been saved; any exception is
                // logged at level 2 instead, and the finally block resets the progress bar either
                // way.
                StatusLabel.Text = "Import Successfull";
            }
            catch (Exception ex)
            {
                string err = "Exception loading workbook\n"+ex.GetType().Name;
                err += Environment.NewLine+ex.Message;
                logger.Out(err,2);
                ToggleSplitPanel(mainSplitter,BayesButton,false);
            }
            finally
            {
                progressBar.Update(0);
            }
        }
    }
}

/// \internal Progress function for merge
private void ReportProgress(int k, int e, string m)
{
    // The percentage uses integer division, so k=3 and e=8 give 300/8 = 37; e must not be zero.
    progressBar.Update((100*k)/e);
    StatusLabel.Text = String.Format("{0} {1} out of {2}",m,k,e);
    // The status strip is refreshed straight away so the new text shows while the import loop is
    // still running.
    StatusLabel.GetCurrentParent().Refresh();

    // need this call inside the loop for progress bar to update
    // not sure why; see http://support.microsoft.com/kb/329045
    Application.DoEvents();
}

/// Merge model file
public void FileMergeModel()
{
    if (ModelBuild())
    {
        // Whatever loading the merged file leaves in plugManager.AppXML is overwritten afterwards
        // with this copy, so the current model's application settings survive the merge.
        savedAppXml = new Dictionary<string,string>(plugManager.AppXML);    
        // An empty file name makes the dialog ask for the file, and MergeModel is given as the
        // procedure that folds the loaded model into the current one.
        OpenModelFile("", new MergeProc(MergeModel),false);
        plugManager.AppXML = modelInfo.Model.AppXML = savedAppXml;
    }
}

/// Load model file and copy an object
public void FileMergeMeta()
{
    if (ModelBuild())
    {
        // tag the substance you want to merge with, try the default
        // of the base name of the object, otherwise leave blank
        string tag = "*";
        // If the selected object has a substance named Glucose, the tag becomes "Glucose."; with
        // no substance, or a substance named "*", the tag is empty. OpenModelFile uses the tag as
        // the initial file name for the dialog.
        if (modelInfo.Object.Substance!=null) tag = modelInfo.Object.Substance.Name;
        if (tag.ToUpper()=="*") tag = "";
        else tag = tag+".";

        // The target object is kept in a field because the merge delegate only receives the loaded
        // model; MergeMetaModel reads it back to know which object to replace.
        mergeTargetObject = modelInfo.Object;
        savedAppXml = new Dictionary<string,string>(plugManager.AppXML);
        OpenModelFile(tag, new MergeProc(MergeMetaModel),false); // src=meta, dest=model
        plugManager.AppXML = modelInfo.Model.AppXML = savedAppXml;
    }
}

/// Merge a loaded model into the current model
TWorkModel MergeModel(TWorkModel pmdl2, bool nodialog=false)
{
    // The model is laid out only when nodialog is true. The current model is returned whether or
    // not Merge succeeds, so OpenModelFile installs the same model again.
    if (modelInfo.Model.Merge(pmdl2))
    {
        if (nodialog) LayoutModel(modelInfo.Model);
    }
    return modelInfo.Model;
}

/// Merge a loaded meta-model into the current model
TWorkModel MergeMetaModel(TWorkModel pmdl2, bool nodialog=false)
{
    TObject obj1 = mergeTargetObject;
    // The first CompoFunc object in the loaded model is taken, and objects of type TMetaCurrent
    // linked to it are removed before the merge.
    TObject obj2 = pmdl2.Objects.Values.FirstOrDefault(pobj=>
        TObject.TypeOf(pobj,typeof(CompoFunc)));
    if (obj2!=null) pmdl2.RemoveObjectLinkedTo(obj2,true,true,typeof(TMetaCurrent));
    TObject obj3 = modelInfo.Model.Objects.Values.FirstOrDefault(pobj=>
        TObject.TypeOf(pobj,typeof(CompoMetab)));
    // Only when the current model has a CompoMetab are the loaded parameters' scaler symbols
    // rebound by FullName to the current model's symbols, and the loaded TMetaCurve and TRefCurve
    // objects dropped. A symbol that is not a TVariable becomes null through the as cast.
    if (obj3!=null)
    {
        foreach (TSymbol param in pmdl2.Symbols.Values.Where(p=>p is TParameter))
        {
            // point the scaler symbol to the current model's symbol
            TParameter tparam = (TParameter)param;
            if (tparam.ScalerSymbol!=null)
            {
                tparam.ScalerSymbol = modelInfo.Model.Symbols[tparam.ScalerSymbol.FullName] as TVariable;
            }
        }
        pmdl2.RemoveObject(true,typeof(TMetaCurve));
        pmdl2.RemoveObject(true,typeof(TRefCurve));
    }

    if (modelInfo.Model.Merge(pmdl2))
    {
        // After a successful merge, the object picked in FileMergeMeta is replaced using the name
        // of the CompoFunc brought in from the file.
        if (obj2!=null) modelInfo.Model.ReplaceObject(obj1.Name,obj2.Name);

        if (nodialog) LayoutModel(modelInfo.Model);
    }
    return modelInfo.Model;
}

/// Load model file
/// \param mergeProc model merge procedure
/// \param nodialog open without user interaction
public void OpenModelFile(string file="", MergeProc mergeproc=null, bool nodialog=false)
{
    // mt stays null for an unrecognised extension, so the method returns without installing a
    // model, after ResetModel has already cleared the current one when not merging.
    TWorkModel mt = null;
    mainTabs.SelectedTab = modelTab;

    // The dialog starts in the folder of the current caption file, or in StartupPath\Output when
    // there is none.
    string fileDir = Path.GetDirectoryName(captionTitle);
    if (!HasText(fileDir)) fileDir = System.Windows.Forms.Application.StartupPath+@"\Output";

    string filter = "Edsim Work Files (*.wrkx)|*.wrkx|Matlab Work Files (*.xml)|*.xml|C# Work Files (*.csh)|*.csh|Edsim Binary Work Files (*.wrk)|*.wrk";
    if (nodialog || FileBox.OpenFile(ref file,fileDir,"Open Edsim File",filter))
    {
        // A plain open clears the current model first; a merge keeps it, because the merge
        // procedure adds the loaded model into it.
        if (mergeproc==null) ResetModel(true);
        switch (Path.GetExtension(file).ToLower())
        {
            case ".wrkx":
            case ".edx":
                // A merged model stays the model of the file opened before.
                if (mergeproc==null) captionTitle = file;
                mt = OpenModelFile(file,false);
                // For .wrkx and .dll the merge procedure is passed true and lays the model out
                // itself; the .wrk and .xml branches pass false and call LayoutModel right after.
                if (mergeproc!=null) mt = mergeproc(mt,true);
                recentFiles.Add(file,true,true);
                break;
            case ".wrk":
                mt = TWorkModel.CreateFromDLL(file);
                if (mergeproc!=null) mt = mergeproc(mt,false);
                LayoutModel(mt);
                break;
            case ".xml":
                mt = TWorkModel.CreateFromXML(file);
                if (mergeproc!=null) mt = mergeproc(mt,false);
                LayoutModel(mt);
                break;
            case ".csh":
                string msg;
                if (!TWorkModel.CompileCSH(file, out msg))
                {
                    logger.Out(msg);
                    ToggleSplitPanel(mainSplitter,BayesButton,false);
                    return;
                }
                file = Path.ChangeExtension(file,".dll");
                // A compiled C# build file continues through the binary load path with the DLL the
                // compile wrote beside it.
                goto case ".wrk";
            case ".dll":
                if (mergeproc==null) captionTitle = file;
                mt = LoadPolyDataFile(file);
                if (mergeproc!=null) mt = mergeproc(mt,true);
                LayoutModel(mt);
                break;
        }
        // When loading produced no model, the method stops here, and modelInfo and the menus stay
        // as they were.
        if (mt==null) return;
        modelInfo.Model = mt;
        // Clearing the selected object and the diagram selection keeps the UI from pointing at an
        // object of the previous model.
        modelInfo.Object = null;
        modelInfo.ExtractPlotSettings();
        modelInfo.ExtractSimFitSettings();
        modelInfo.ExtractReportSettings();
        ConfigureCheckBoxes();
        UpdateMenuState(false);
        diagram.Selection.Clear();
    }
}

/// Save model file as
public void FileSaveAsModel()
{
    if (!ModelBuild()) return;

    // The suggested name is the current caption file's name without its extension.
    string inFile = Path.GetFileNameWithoutExtension(captionTitle) ;
    string fileDir = Path.GetDirectoryName(captionTitle);
    if (!HasText(fileDir)) fileDir = System.Windows.Forms.Application.StartupPath+"\\Output";
    string filter = "Edsim Work Files (*.wrkx)|*.wrkx";
    string extn = "";
    string fileParms = "";

    // add model template filters
    fileParms += "Edsim Model Files (*.mdlx)|*.mdlx";
    fileParms += "|Matlab Model Files (*.m)|*.m";
    fileParms += "|C# Build Files (*.csh)|*.csh";
    XmlDocument xmldoc = new XmlDocument();
    // Each .mdlx in StartupPath\Templates whose Documentation root element has a Description
    // attribute adds a filter entry of the form "name (*.mdlx)| description"; other templates are
    // left out.
    string[] templates = Directory.GetFiles(System.Windows.Forms.Application.StartupPath+@"\Templates","*.mdlx");
    foreach (string file in templates)
    {
        string name = Path.GetFileNameWithoutExtension(file);
        xmldoc.Load(file);
        XmlNode xmlNode = xmldoc.SelectSingleNode("Documentation");
        if (xmlNode!=null&&xmlNode.Attributes["Description"]!=null)
        {
            string desc = xmlNode.Attributes["Description"].Value;
            fileParms += String.Format("|{0} (*.mdlx)| {1}",name,desc);
        }
    }

    // After the dialog, inFile holds the chosen path and filter holds the chosen extension string,
    // which the switch below dispatches on; extn is passed on to GenerateCode.
    if (FileBox.SaveFile(ref inFile,fileDir,ref extn,ref filter,fileParms,true))
    {
        mainTabs.SelectedTab = modelTab;

        // Check that the file name is also a valid class name.
        string modelName = Path.GetFileNameWithoutExtension(inFile);
        // The check that the name is a valid identifier runs only when the chosen filter is ".cs".
        if (filter == ".cs" && !ModLib.ReflectionHelper.IsValidIdentifier(modelName))
        {
            // If the model name contains spaces we shouldn't proceed further.
            string message = String.Format("Model name ({0}) can not be valid DLL Name, It should only contain alphanumeric characters" +
                " without space and can't start with a numeric character", modelName);
            MessageBoxEx.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        ToggleSplitPanel(diagramSplit,backButton,true);
        diagram.Selection.Clear();
        switch (filter)
        {
             case ".wrkx":
                // Only a .wrkx save changes captionTitle, so a later FileSaveModel writes to this
                // file.
                captionTitle = inFile;
                SaveDiagramFile(captionTitle);
                break;
            case ".xml":
                modelInfo.Model.AppXML = plugManager.AppXML;
                FileExt.WriteFile(inFile, modelInfo.Model.GetXML(modelName));
                break;
            case ".cs":
                FileExt.WriteFile(inFile, modelInfo.Model.GetCSH(modelName));
                break;
            case ".csh":
                // The C# source is written to a .cs file next to the chosen name and compiled; a
                // compile failure is logged and the split panel is toggled, and the method then
                // ends normally.
                inFile = System.IO.Path.ChangeExtension(inFile,".cs");
                FileExt.WriteFile(inFile, modelInfo.Model.GetCSH(modelName));
                string msg;
                if (!TWorkModel.CompileCSH(inFile, out msg))
                {
                    logger.Out(msg);
                    ToggleSplitPanel(mainSplitter,BayesButton,false);
                }
                break;
            case ".bmp":
                ConvertWmfToBitmap(inFile,true,2.0,false);
                break;
            case ".emf":
                ExportWmf(inFile,true);
                break;
            case ".pdf":
                ExportPdf(inFile);
                break;
            case ".svg":
                ExportVisio(inFile);
                break;
            case ".xlsx":
            case ".xls":
                InsertDiagramIntoWorkbook(inFile);
                break;
            default:
                // Any other extension, such as the template, .mdlx and .m entries, goes to
                // GenerateCode together with extn.
                GenerateCode(inFile,extn);
                break;
        }
    }
}

/// Save file
public void FileSaveModel()
{
    if (!ModelBuild()) return;
    // With a current file name the model is saved straight back as a diagram file; without one,
    // the save-as dialog runs.
    if (HasText(captionTitle))
    {
        mainTabs.SelectedTab = modelTab;
        SaveDiagramFile(captionTitle);
    }
    else FileSaveAsModel();
}

/// Rewrite all models
public void FileRewrite()
{
    FolderBrowserDialog fd = new FolderBrowserDialog();
    fd.SelectedPath = System.Windows.Forms.Application.StartupPath+@"\Output";

    if (fd.ShowDialog()==DialogResult.OK)
    {
        // .wrkx files are found in all subfolders, and each is opened without a dialog, has its
        // settings extracted and is saved back to the same path.
        string[] inFiles = Directory.GetFiles(fd.SelectedPath,"*.wrkx",SearchOption.AllDirectories);
        ToggleSplitPanel(mainSplitter,BayesButton,false);
        logger.Out("Rewrite all values");
        try
        {
            foreach (string inFile in inFiles)
            {
                logger.Out(inFile);
                modelInfo.Model = OpenModelFile(inFile,true);
                modelInfo.ExtractPlotSettings();
                modelInfo.ExtractSimFitSettings();
                modelInfo.ExtractReportSettings();
                SaveDiagramFile(inFile);
            }
        }
        finally
        {
            // ResetModel runs in finally, so the last model loaded by the batch is cleared even
            // when a file fails partway through.
            ResetModel(true);
        }
    }
}

/// Batch simulation
public void FileBatchSim()
{
    // Holding the left Shift key when the command runs sets the third argument of BatchConvert.
    BatchConvert(true,false,Keyboard.IsKeyDown(Keys.LShiftKey));
}

/// Batch fit
public void FileBatchFit()
{
    BatchConvert(false,true,Keyboard.IsKeyDown(Keys.LShiftKey));
}

/// Batch simulation and fit
public void FileBatchSimFit()
{
    BatchConvert(true,true,Keyboard.IsKeyDown(Keys.LShiftKey));
}

/// \brief Display model print preview
/** Main menu clicks */
public void FilePrintModel()
{
    diagramView.PrintPreviewEx();
}

/// Print grid
public void FilePrintResults()
{
    IPageSetup pg;
    if (chartWorkbookView.ActiveSheet is IChartSheet)
    {
        IChart ch = ((IChartSheet)chartWorkbookView.ActiveSheet).Chart;
        // For a chart sheet, the chart area's border line is hidden and the top and bottom margins
        // are set to 15 points on the chart's own page setup.
        ch.ChartArea.Format.Line.Visible = false;
        pg = ch.PageSetup;
        pg.TopMargin = 15;
        pg.BottomMargin = 15;
    }
    else
    {
        pg = chartWorkbookView.ActiveWorksheet.PageSetup;
    }
    // Either way, the page is set to portrait A4 and only the active sheet is previewed.
    pg.Orientation = PageOrientation.Portrait;
    pg.PaperSize = PaperSize.A4;
    chartWorkbookView.PrintPreview(PrintWhat.ActiveSheet);
}

/// Display csharp macro for model
public void ModelMacro()
{
    if (!ModelBuild()) return;
    // Report settings are applied to the model before its C# is generated for the editor.
    modelInfo.ApplyReportSettings();
    // The class is named %Name%; saving the macro puts the file's name in its place.
    codeEditor.Document.Text = modelInfo.Model.GetCSH("%Name%");
    UpdateTabStates();
    mainTabs.SelectedTab = macroTab;
}

/// Build model
/// \return Model is valid for simulation
public bool ModelBuild(bool read=true)
{
    try
    {
        // A Build-mode pass of ProcessModel in standard simulation mode, with the read flag passed
        // through; any exception is logged at level 2 with its type and message, and the method
        // returns false.
        ProcessModel(ProcessMode.Build,SimMode.Standard,read,false);
        ToggleSplitPanel(mainSplitter,BayesButton,true);
        return true;
    }
    catch (Exception ex)
    {
        string err = "Exception loading workbook\n"+ex.GetType().Name;
        err += Environment.NewLine+ex.Message;
        logger.Out(err,2);
        ToggleSplitPanel(mainSplitter,BayesButton,false);
        return false;
    }
}

/// Run simulation
public void ModelRun()
{
    // The command without arguments runs the standard simulation.
    ModelRunNorm();
}

/// Normal simulation mode
public void ModelRunNorm()
{
    ModelRun(SimMode.Standard,true,false);
}

/// Standard deviation mode
public void ModelRunSdev()
{
    ModelRun(SimMode.Deviation,true,false);
}

/// Sensitivity study
public void ModelRunSens()
{
    ModelRun(SimMode.Derivative,true,false);
}

/// Confidence calculation
public void ModelRunConf()
{
    ModelRun(SimMode.Confidence,true,false);
}

/// Population parameter mode
public void ModelRunPop()
{
    if (ModelBuild())
    {
        // The standard run is bracketed by SwapPopParm(false) before and SwapPopParm(true) after.
        // Its second argument is false here, where the other run modes pass true.
        modelInfo.Model.SwapPopParm(false);
        ModelRun(SimMode.Standard,false,false);
        modelInfo.Model.SwapPopParm(true);
    }
}

}
}
