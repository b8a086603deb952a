/*
 * Runs and fits the model drawn in the diagram, and saves and loads that model together with its
 * diagram as XML. ModelRun and ModelFit both go through ProcessModel, which rebuilds a TWorkModel
 * from the diagram's nodes and links, validates it, attaches progress and abort handlers, and then
 * simulates or fits through a new SsgOutput. A background thread polls the Escape key and sets the
 * shared cancelRequested flag, which the output handlers hand back as the abort flag;
 * ProcessModel's finally block sets the flag itself to end that thread. CreateModelXml writes the
 * model XML and the diagram under one root, and LoadModelFromXml reads them back, re-attaching
 * model objects to diagram nodes by Id. LoadPolyDataFile builds a single-object model whose
 * observations come from a plain text file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml.Linq;

using MindFusion.Diagramming;

using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Windows.Forms;

using Sysatro.Edsim.NumLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.OutSsg;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.NumLib.Fitting;
using Sysatro.Edsim.PluLib;

namespace Sysatro.Edsim
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Errors from ProcessModel are handled here rather than passed on: the exception type and
        /// message are logged at level 2, the Bayes split panel is switched off and the model tab
        /// is shown. The finally block clears the progress bar and chartMainSplitter.Tag on success
        /// and on failure alike.
        /// </summary>
        public void ModelRun(SimMode smode, bool read = true, bool noReset = false)
        {
            try
            {
                // A tab whose tooltip is "Dia" is left for the model tab before the run starts.
                if (mainTabs.SelectedTab.ToolTipText == "Dia")
                    mainTabs.SelectedTab = modelTab;

                ProcessModel(ProcessMode.Run, smode, read, noReset);

                ToggleSplitPanel(mainSplitter, BayesButton, true);
            }
            catch (Exception ex)
            {
                var msg = "Error: " + ex.GetType().Name;
                msg += Environment.NewLine + ex.Message;
                logger.Out(msg, 2, null);
                ToggleSplitPanel(mainSplitter, BayesButton, false);

                mainTabs.SelectedTab = modelTab;
            }
            finally
            {
                progressBar.Update(0);
                chartMainSplitter.Tag = null;
            }
        }

        /// <summary>
        /// The worksheet is selected before the try block, so a failure there reaches the caller
        /// instead of being logged. The stored initial and population curves let the chart show
        /// those predictions alongside the fitted result.
        /// </summary>
        public void ModelFit()
        {
            workbookView.ActiveWorkbook.Worksheets[Localization.StringLookup.GetString(5770)].Select();
            try
            {
                // Any earlier TEMP.XLS is deleted so that only curves stored during this fit are
                // reloaded afterwards.
                var iniFile = System.Windows.Forms.Application.StartupPath + "\\TEMP.XLS";
                if (File.Exists(iniFile))
                    File.Delete(iniFile);

                if (global::Edsim.Properties.Settings.Default.IniCurve)
                {
                    // ModelRun with its defaults runs in standard mode and rereads the sheet;
                    // because it catches its own errors, a failed initial run does not stop the
                    // fit.
                    ModelRun();
                    ssgOutput.StoreECX(iniFile, null, "", "Initial predictions", LineDashStyle.SystemDot, null);
                }

                if (global::Edsim.Properties.Settings.Default.PopCurve)
                {
                    this.ModelRunPop();
                    ssgOutput.StoreECX(iniFile, null, "", "Population predictions", LineDashStyle.SystemDash, null);
                }

                mainTabs.SelectedTab = chartTab;
                // In Fit mode ProcessModel rethrows validation and fitting errors after its
                // cleanup, so they end up in the catch below.
                ProcessModel(ProcessMode.Fit);

                // Stored curves are reloaded only if at least one of the two settings caused a
                // curve to be written.
                if (global::Edsim.Properties.Settings.Default.IniCurve || global::Edsim.Properties.Settings.Default.PopCurve)
                    ssgOutput.LoadECX(null, false);

                ToggleSplitPanel(mainSplitter, BayesButton, true);
            }
            catch (Exception ex)
            {
                var msg = "Error: " + ex.GetType().Name;
                msg += Environment.NewLine + ex.Message;
                logger.Out(msg, 2, null);

                mainTabs.SelectedTab = modelTab;
                ToggleSplitPanel(mainSplitter, BayesButton, false);
            }
            finally
            {
                progressBar.Update(0); // stop progress bar blinking
            }
        }

        public void ProcessModel(ProcessMode pmode, SimMode smode = SimMode.Standard, bool read = true, bool noReset = false)
        {
            // isDirty is true only while fitting, which makes OnSimOutput ignore Escape, so each
            // simulation inside a fit runs to its end and cancellation goes through
            // Fit_OutputEvent instead.
            isDirty = pmode == ProcessMode.Fit;
            Exception e = null;

            var aborted = false;
            var fitAborted = false;

            // The model is rebuilt from the diagram on every call, so diagram edits made since the
            // last run are picked up.
            modelInfo.Model = BuildModelFromDiagram();

            if (read)
                RefreshSheet(modelInfo.Object, true);

            modelInfo.Validate();
            modelInfo.ApplyPlotSettings();
            modelInfo.Model.Build(false);
            // The model takes its name from the caption title's file name without extension.
            modelInfo.Model.Name = Path.GetFileNameWithoutExtension(captionTitle);
            modelInfo.ApplySimFitSettings();
            // With the default ProcessMode, the model is built, validated and configured but not
            // run. Only a non-default mode attaches output handlers and starts the escape
            // watcher, which its finally block stops.
            if (pmode != default(ProcessMode))
            {
                // A background thread cannot keep the process alive; it loops until
                // cancelRequested becomes true, which the finally block below makes sure happens.
                var keyThread = new Thread(WatchForEscape);
                keyThread.IsBackground = true;
                keyThread.Start();
                ssgOutput = new SsgOutput(modelInfo.Model, chartWorkbookView);

                // Earlier subscriptions are cleared before this form's progress and abort handlers
                // are attached.
                modelInfo.Model.Simulator.ClearEvents(true);
                modelInfo.Model.Fitter.ClearEvents();
                modelInfo.Model.Simulator.OutputEvent += OnSimOutput;
                modelInfo.Model.Fitter.OutputEvent += Fit_OutputEvent;

                UpdateMenuState(true);
                try
                {
                    // ValidateModel may throw, or may switch off Bayes settings before the fit;
                    // any exception is held in e and rethrown only after cleanup.
                    ValidateModel(pmode);
                    if (pmode == ProcessMode.Run)
                    {
                        messageStatusLabel.Visible = false;
                        ssgOutput.Run(smode, true);
                        // A user abort is turned into an exception so that the caller's catch logs
                        // it and returns to the model tab.
                        aborted = modelInfo.Model.Simulator.Abort;
                        if (aborted) throw new Exception("Process aborted by user");
                    }
                    else
                    {
                        messageStatusLabel.Visible = true;
                        ssgOutput.Fit(true);
                        // Both abort flags are read with null checks, because the simulator, the
                        // fitter or its algorithm may be missing after a fit.
                        aborted = (modelInfo.Model.Simulator != null && modelInfo.Model.Simulator.Abort);
                        fitAborted = (modelInfo.Model.Fitter != null && modelInfo.Model.Fitter.Algo != null && modelInfo.Model.Fitter.Algo.Abort);

                        // Correlations are copied from the model into modelInfo before the abort
                        // check, so they are taken over even when the fit was aborted.
                        modelInfo.Corr.Clear();
                        foreach (var kvp in modelInfo.Model.Corr)
                            modelInfo.SetCorrelation(kvp.Key.Item1, kvp.Key.Item2, kvp.Value, false, false);

                        if (aborted || fitAborted)
                        {
                            // On abort one localized phrase in the status text is replaced with
                            // another; the success path below replaces the same phrase with a
                            // different one.
                            messageStatusLabel.Text = messageStatusLabel.Text.Replace(Localization.StringLookup.GetString(7806), Localization.StringLookup.GetString(7846));
                            throw new Exception("Fitting process aborted by user");
                        }

                        messageStatusLabel.Text = messageStatusLabel.Text.Replace(Localization.StringLookup.GetString(7806), Localization.StringLookup.GetString(7916));
                    }
                }
                catch (Exception ex)
                {
                    // The exception is stored rather than thrown here, so that every cleanup step
                    // in finally runs first.
                    e = ex;
                }
                finally
                {
                    // Setting the flag ends the WatchForEscape loop and with it the watcher
                    // thread.
                    cancelRequested = true;

                    ResetChartNodes();
                    modelInfo.RestoreObservedVariables();
                    RefreshPlotXAxis();
                    UpdateSliders();

                    // With noReset the model keeps its post-run state, and the chart tab is also
                    // not selected below.
                    if (!noReset)
                        modelInfo.Model.Reset();

                    // Tend is put back to its backed-up value on every exit, successful or not.
                    modelInfo.SystemInfo.Tend.Value = modelInfo.SystemInfo.Tend.Vbak;

                    UpdateMenuState(false);

                    // With mini charts on, only the images are refreshed and the tab is left as it
                    // is; otherwise the chart tab is shown only after an error-free run without
                    // noReset.
                    if (miniChartsButton.Checked)
                    {
                        RefreshChartImages();
                    }
                    else
                    {
                        // set initial sheet
                        if (e == null && !noReset)
                            mainTabs.SelectedTab = chartTab;
                    }

                    if (e != null)
                        throw e;
                }
            }
        }

        /// <summary>
        /// Every writable symbol must have a finite value; Run mode checks nothing more. Fit mode
        /// also requires fitted parameters and enough observations, cleans up random-effect
        /// settings, and checks each observed variable's weighting against the fit method.
        /// </summary>
        private void ValidateModel(ProcessMode a)
        {
            foreach (var item in modelInfo.Model.Symbols.Values.Where(ss => !ss.ReadOnly))
            {
                if (double.IsNaN(item.Value) || double.IsInfinity(item.Value))
                {
                    throw new Exception(string.Format("'{0}' has an invalid value", item.FullName));
                }
            }

            if (a == ProcessMode.Run) return;

            // Observations of TIntVariable variables are not counted; obVar counts those with a
            // positive standard deviation. These counts cover the whole model, not a single
            // variable.
            int paNum = modelInfo.Model.Parameters.Values.Count(parm => parm.Fitted);
            int paRand = modelInfo.Model.Parameters.Values.Count(parm => parm.Fitted && parm.Bayes);
            int obNum = modelInfo.Model.Observations.Count(obs => obs.Variable.Observed && !(obs.Variable is TIntVariable));
            int obVar = modelInfo.Model.Observations.Count(obs => obs.Variable.Observed && !(obs.Variable is TIntVariable) && obs.Sdev > 0.0);

            if (paNum == 0)
                throw new Exception("There aren't any defined parameters to fit.");

            if (obNum == 0)
                throw new Exception("There aren't any observations in the fitting data set.");

            // random effect parameter must have valid nonzero population value and std dev
            if (modelInfo.FitSet.Bayes)
            {
                // A random-effect parameter with a zero population value or a zero population
                // standard deviation is logged and loses its Bayes flag; if both are zero, it is
                // logged twice.
                foreach (var parm in modelInfo.Model.Parameters.Values.Where(parm => parm.Fitted && parm.Bayes))
                {
                    if (parm.UnitPopValue == 0.0)
                    {
                        logger.Out(Localization.StringLookup.GetString(8224) + parm.FullName + Localization.StringLookup.GetString(8324), null);
                        ToggleSplitPanel(mainSplitter, BayesButton, false);
                        parm.Bayes = false;
                    }
                    if (parm.UnitPopSdev == 0.0)
                    {
                        logger.Out(Localization.StringLookup.GetString(8368) + parm.FullName + Localization.StringLookup.GetString(8324), null);
                        ToggleSplitPanel(mainSplitter, BayesButton, false);
                        parm.Bayes = false;
                    }
                }

                // The recount after those demotions sets paRand, and when no random-effect
                // parameters remain the fit falls back to frequentist, which then needs more
                // observations.
                var ppp = modelInfo.Model.Parameters.Values.Count(p => p.Bayes && p.Fitted);
                paRand = ppp;
                if (ppp == 0)
                {
                    logger.Out("Reset Bayes fit setting to frequentist (no random effects parameters)", null);
                    ToggleSplitPanel(mainSplitter, BayesButton, false);
                    modelInfo.FitSet.Bayes = false;
                }
            }


            if (modelInfo.FitSet.Bayes)
            {
                // Only non-random parameters need observations here: with 3 fitted parameters of
                // which 1 is random, a Bayes fit needs at least 2 observations, while a
                // frequentist fit needs 3.
                if (obNum < paNum - paRand)
                {
                    throw new Exception(string.Format("There aren't enough data observations ({0}) to use this fit method (at least {1} are needed).", obNum, (paNum - paRand)));
                }
            }
            else
            {
                if (obNum < paNum)
                {
                    throw new Exception(string.Format("There aren't enough data observations ({0}) to use this fit method (at least {1} are needed).", obNum, paNum));
                }
            }

            // Only observed variables that have observations are checked, each according to its
            // weighting.
            foreach (var cci in modelInfo.Model.Variables.Values.Where(@var => @var.Observed && @var.Observations.Count > 0))
            {
                if (cci.Weighting == EWeighting.WLSD || cci.Weighting == EWeighting.WLSS)
                {
                    // The four unit standard deviations are summed, plus 1 if there is a valid
                    // error model. If the sum is 0, the fit passes only when every counted
                    // observation has its own deviation: with obNum 10 and obVar 8 it throws, with
                    // obVar 10 it passes.
                    double ssd = cci.UnitSd0 + cci.UnitSd1 + cci.UnitSd2 + cci.UnitSd3;
                    if (cci.ErrorModel != null)
                        ssd += (cci.ErrorModel.IsValid ? 1 : 0);

                    if (ssd == 0.0 && (obNum == 0 || obNum != obVar))
                    {
                        throw new Exception(string.Format("No observations in '{0}' have stand deviation.", cci.FullName));
                    }
                    
                }
                else
                {
                    // Any other weighting is rejected outright under a Bayes fit. Under OLSR a
                    // zero value is rejected unless that observation is excluded.
                    if (modelInfo.FitSet.Bayes)
                    {
                        throw new Exception(string.Format("Observed variable '{0}' has no proportional error.", cci.FullName));
                    }
                    else if (cci.Weighting == EWeighting.OLSR)
                    {
                        foreach (var obs in cci.Observations)
                        {
                            if ((obs.Value == 0.0) && !obs.Exclude)
                            {
                                throw new Exception(string.Format("Observed variable '{0}' has observations with zero value.", cci.FullName));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The flag is cleared when polling starts, and the key is then checked every 50 ms until
        /// the flag becomes true, whether set here or by ProcessModel.
        /// </summary>
        private void WatchForEscape()
        {
            cancelRequested = false;
            while (!cancelRequested)
            {
                if (Keyboard.IsKeyDown(Keys.Escape))
                    cancelRequested = true;

                Thread.Sleep(50);
            }
        }

        void OnSimOutput(long tnow, OutType otype, ref bool abt)
        {
            var model = modelInfo.Model;
            // The percentage is truncated simulated time over end time, e.g. Tsim 30 and Tend 120
            // give 25.
            int percent = (int)((model.Sys.Tsim.Value / model.Sys.Tend.Value) * 100);

            progressBar.Update(percent);
            // Outside fitting, Escape aborts the simulation; during a fit abt is left as it was.
            if (!(isDirty)) abt = cancelRequested;
        }

        void Fit_OutputEvent(FitAlgorithm algo, ref bool abt)
        {
            // The status strip is refreshed at once so the iteration count appears while the fit
            // is still running.
            messageStatusLabel.Text = "iter #" + algo.Iterations.ToString() + " - Use Esc to abort";
            statusStrip.Refresh();
            abt = cancelRequested;
        }

        /// <summary>
        /// Create a new simulator model that only contains model elements. No observations or graphics are present.
        /// </summary>
        /// <returns>Simulator mode</returns>
        private TWorkModel BuildModelFromDiagram()
        {
            // Sys is added first, then each diagram node whose Tag is a TObject, under that
            // object's name. The steps then run in order: pre-link build, linking, validation,
            // post-link build. Each step swallows its exceptions, so a partially built model is
            // still returned, and one failed link does not stop the others.
            var modelo = new TWorkModel();
            modelo.CreateSimfit();       // create specific settings object first
            modelo.AddObject("Sys", modelInfo.SystemInfo);

            // rebuild model
            foreach (DiagramNode nettBilde in diagram.Nodes)
            {
                if (nettBilde.Tag is TObject)
                {
                    var obj = (TObject)nettBilde.Tag;
                    modelo.AddObject(obj.Name, obj);
                }
            }
            try
            {
                modelo.PreLinkBuild(false);
            }
            catch
            {
            }

            // A link is made only when both its ends carry model objects, so links to plain shapes
            // or labels are skipped.
            foreach (DiagramLink l in diagram.Links)
            {
                if (l.Origin.Tag is TObject && l.Destination.Tag is TObject)
                {
                    var origObject = (TObject)l.Origin.Tag;
                    var destObject = (TObject)l.Destination.Tag;
                    try
                    {
                        modelo.Link(origObject, destObject);
                    }
                    catch
                    {
                    }
                }
            }
            try
            {
                modelo.Validate();
            }
            catch
            {
            }
            try
            {
                modelo.PostLinkBuild();
            }
            catch
            {
            }
            return modelo;
        }

        /// <summary>
        /// MODEL DIAGRAM
        /// </summary>
        private void SaveDiagramFile(string filename)
        {
            // Only files with an .xml extension, in any letter case, are added to the recent files
            // list.
            XmlDocument doc = CreateModelXml();
            doc.Save(filename);

            if (Path.GetExtension(filename).ToLower() == ".xml")
                recentFiles.Add(filename, true, true);
        }

        /// <summary>
        /// Node tags are cleared before SaveToXml and restored afterwards from the model's objects
        /// by node Id. Only nodes with a non-empty Id get a tag back.
        /// </summary>
        private XmlDocument CreateModelXml(TWorkModel addXML = null)
        {
            foreach (var node in diagram.Nodes)
                node.Tag = null;    // clear tag from template

            XmlDocument dia;
            dia = new XmlDocument();
            diagramView.SaveToXml(dia);

            // replace nodes tag pointer after diagram save (that releases tag), and restore it before diagram load
            foreach (var node in diagram.Nodes.Where(node => node.Id != null && node.Id.ToString() != ""))
                node.Tag = modelInfo.Model.Objects[node.Id.ToString()];

            // The diagram root is kept before dia is replaced, and ImportNode then copies it into
            // the new document.
            XmlNode dx = dia.DocumentElement;

            dia = new XmlDocument();
            var root = dia.CreateElement("Edsim");
            dia.AppendChild(root);

            dx = dia.ImportNode(dx, true);

            var newp = dia.CreateDocumentFragment();

            // The model, and the extra model if one is given, are reset before they are written
            // out.
            modelInfo.Model.Reset();
            if (addXML != null)
                addXML.Reset();

            modelInfo.ApplyReportSettings();

            modelInfo.Model.AppXML = plugManager.AppXML;

            if (addXML == null)
            {
                // The model XML is appended before the diagram, which is the order
                // LoadModelFromXml expects when it takes the root's first child as the model.
                newp.InnerXml = modelInfo.Model.GetXML();
            }
            else
            {
                newp.InnerXml = addXML.GetXML();   // save two models into single file
            }

            root.AppendChild(newp);
            root.AppendChild(dx);

            XmlDeclaration xmldecl;
            // The declaration names ISO-8859-1 and is placed ahead of the Edsim root.
            xmldecl = dia.CreateXmlDeclaration("1.0", "ISO-8859-1", null);
            dia.InsertBefore(xmldecl, root);
            return dia;
        }

        /// <summary>
        /// Open model
        /// </summary>
        /// <param name="filename"></param>
        /// <returns>Model</returns>
        private TWorkModel OpenModelFile(string filename, bool noGraph = false)
        {
            var doc = new XmlDocument();
            doc.Load(filename);

            return LoadModelFromXml(doc, noGraph);
        }

        /// <summary>
        /// The diagram is loaded first, into a view that is hidden during the load. If parsing the
        /// model fails, the model is reset, the error is logged and null is returned. Otherwise
        /// nodes are matched to model objects by Id. Nodes with a non-empty Id that is not found in
        /// the model are removed, nodes with an empty Id are kept, and any XCovariate marks the
        /// covariate button as checked.
        /// </summary>
        private TWorkModel LoadModelFromXml(XmlDocument doc, bool noGraph = false)
        {
            // The model comes first under the root and the diagram is the element Diagram, as
            // CreateModelXml writes them (model files with the root Edsim hold them alike).
            var xmlSim = doc.DocumentElement.FirstChild;
            var xmld = doc.DocumentElement.SelectSingleNode("Diagram");

            doc = new XmlDocument();
            xmld = doc.ImportNode(xmld, true);
            doc.AppendChild(xmld); // desliga do original e anexa ao novo

            diagramView.Visible = false; // senão fica piscando na hora de fazer o load e aparece as variaveis em cima uma das outras
            diagramView.LoadFromXml(doc);
            TWorkModel mod = null;
            try
            {
                mod = TWorkModel.CreateFromXMLString(xmlSim.OuterXml);
            }
            catch (Exception ex)
            {
                ResetModel(true);
                logger.Out(ex.Message, 2, null);
                ToggleSplitPanel(mainSplitter, BayesButton, false);
                return null;
            }

            // Nodes to remove and nodes that need labels are collected first and handled after the
            // loop, so the node collection is not changed while it is being enumerated.
            var bdelete = new List<DiagramNode>();
            var bmyg = new List<DiagramNode>();

            foreach (var nettBilde in diagram.Nodes)
            {
                if (nettBilde.Id != null)
                {
                    var kname = nettBilde.Id.ToString();
                    if (mod.Objects.ContainsKey(kname))
                    {
                        nettBilde.Tag = mod.Objects[kname];
                        UpdateConnectionLimits(nettBilde);

                        if (mod.Objects[kname] is XCovariate)
                        {
                            covariateButton.Tag = true;
                            covariateButton.Image = global::Edsim.Properties.Resources._checked; 
                        }
                    }
                    else // nodeleted models have no tag, fro instance AUC
                    {
                        if (kname != "")
                            bdelete.Add(nettBilde);
                    }
                }
                // A shape node whose subordinate group has exactly one attached node gets a top
                // label.
                if (nettBilde is ShapeNode && nettBilde.SubordinateGroup != null && nettBilde.SubordinateGroup.AttachedNodes.Count == 1)
                    bmyg.Add(nettBilde);
            }

            foreach (var nettBilde in bmyg)
                CreateTopLabel((ShapeNode)nettBilde);

            foreach (var nettBilde in bdelete)
                diagram.Nodes.Remove(nettBilde);

            // With noGraph the diagram view stays hidden after the load.
            if (!noGraph)
                diagramView.Visible = true;

            // update plugs
            plugManager.AppXML = mod.AppXML;

            // Clearing the selection and modelInfo.Object leaves no object from before the load
            // selected.
            diagram.Selection.Clear();
            modelInfo.Object = null;

            return mod;
        }

        /// <summary>
        /// The model holds one TPolyExp named "Default" with fixed settings, where k10 and V1 are
        /// fitted. In the file, the first line gives a line count and each following line gives a
        /// time and a value separated by spaces. An empty file throws IndexOutOfRangeException at
        /// lines[0]; if the first line is not an integer, no observations are added but the model
        /// is still built.
        /// </summary>
        private TWorkModel LoadPolyDataFile(string fileName)
        {

            TWorkModel m = null;
            TPolyExp ex; 

            m = new TWorkModel();     // only carries structure

            ex = new TPolyExp();
            m.AddObject("Default", ex);
            ex.AutoInit.Value = 0.0;
            ex.Nc.Value = 1.0;                
            ex.Roa.Option = "Fixed";
            ex.k10.Fitted = true;
            ex.V1.Fitted = true;
            ex.AddEvent(100.0, 0.0, 0.0, 1.0, 1, 0.0);

            var lines = File.ReadAllLines(fileName);
            int j = 0;
            if(int.TryParse(lines[0], out j))
            {
                // The count is limited to the lines actually present: a first line of "5" followed
                // by 3 data lines gives j = min(5, 3) = 3.
                j = Math.Min(j, lines.Length - 1);
                for (var i = 0; i < j; i++)
                {
                    var ccis = lines[i + 1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (ccis.Length < 2)
                        continue;

                    var u = 0.0; var v = 0.0;
                    // The numbers are parsed with the current culture. A line with fewer than two
                    // fields or a field that does not parse is skipped, and so is a zero value.
                    if (double.TryParse(ccis[0], out u) && double.TryParse(ccis[1], out v))
                    {
                        if (v != 0.0)
                            ex.C.AddObservation(u, v, true);
                    }
                }
            }

            m.Build(true);

            return m;
        }

    }
}
