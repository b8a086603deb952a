/*
 * Drives the model workflow behind the File, Print and Model menus. ProcessModel is the core step.
 * It rebuilds modelInfo.Model from the diagram through BuildWorkModel, optionally reads the sheet,
 * then validates and builds the model. For a run or fit it also creates a fresh SsgOutput, hooks
 * the progress and abort handlers, checks inputs with ValidateInputs, and restores form and model
 * state before rethrowing any error. ModelBuild, ModelRun and ModelFit wrap ProcessModel: each
 * logs the failure and shows the chart split panel only on success. FileBatch repeats load-and-run
 * over every model file in a folder tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using SpreadsheetGear.Printing;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;

using ActiproSoftware.SyntaxEditor;

using MindFusion.Diagramming;
using MindFusion.Diagramming.WinForms;

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.OutSsg;
using Sysatro.Edsim.NumLib.Fitting;

using Edsim;
using Edsim.Properties;

namespace Sysatro.Edsim
	{
	//*************************************************************************************************
	//*
	//*  main form
	//*
	//*************************************************************************************************

	public partial class MainForm : Form
		{

		//-------------------------------------------------------------------------------------------------
		//-
		//-  menu file
		//-
		//-------------------------------------------------------------------------------------------------

		public void FileBatch()
			{
			StringBuilder alog = new StringBuilder();
			FolderBrowserDialog afolder = new FolderBrowserDialog();
			afolder.SelectedPath = Application.StartupPath + "\\models";
			if (afolder.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

			alog.AppendLine("Starting batch");

			string[] models;
			try
				{
				// Searches every subfolder, and the IdentityText key selector fixes the order in
				// which models are processed.
				models = Directory.GetFiles(afolder.SelectedPath, "*.edsim", SearchOption.AllDirectories).OrderBy(IdentityText).ToArray();
				int ix = 0;
				foreach (string model in models)
					{
					ix++;
					// The counter is incremented before logging, so the first model is logged as
					// #1.
					alog.Append(String.Format("\n#{0} -> {1}",ix, model));

					try
						{
						modelInfo.Model = LoadModelFile(model, true);
						// A null model means loading failed, and the object text box's content is
						// logged as the failure detail.
						if (modelInfo.Model != null)
							{
							ModelRun();
							alog.AppendLine("  Success");
							// Pumping messages lets the UI repaint between models. Escape is only
							// polled after a model has run successfully.
							Application.DoEvents();
							if (Keyboard.IsKeyDown(Keys.Escape))
								{
								alog.AppendLine("Batch aborted");
								break;
								}
							}
						else
							{
							alog.AppendLine("ERROR - cannot load file");
							alog.AppendLine(ObjectTextBox.Text.Trim());
							}
						}
					catch (Exception ex)
						{
						alog.AppendLine("ERROR - processing failed");
						alog.AppendLine(ex.Message);
						}
					}
				}
			catch (Exception ex)
				{
				// Because every model's own errors are caught inside the loop, this mainly reports
				// folder search failures from GetFiles.
				alog.AppendLine("ERROR - could not open folder");
				alog.AppendLine(ex.Message);
				}
			finally
				{
				// Runs even after an abort or a failure: the whole log is written out once, and
				// the form returns to the model tab with the chart split panel hidden.
				ObjectTextBox.Text = "";
				logger.Out(alog.ToString());
				mainTabs.SelectedTab = modelTab;
				ToggleSplitPanel(ChartSplit, BayesToolButton, false);
				}
			}

		//-------------------------------------------------------------------------------------------------
		//-
		//-  menu print
		//-
		//-------------------------------------------------------------------------------------------------

		public void FilePrintModel()
			{
			diagramView.PrintPreviewEx();
			}

		public void FilePrintResults()
			{
			IPageSetup page;
			// A chart sheet gets its chart area border hidden and 15-unit top and bottom margins.
			// A worksheet keeps its own margins. Both are printed landscape on A4.
			if (chartView.ActiveSheet is IChartSheet)
				{
				IChart chart = ((IChartSheet)chartView.ActiveSheet).Chart;
				chart.ChartArea.Format.Line.Visible = false;
				page = chart.PageSetup;
				page.TopMargin = 15;
				page.BottomMargin = 15;
				}
			else
				page = chartView.ActiveWorksheet.PageSetup;
			page.Orientation = SpreadsheetGear.PageOrientation.Landscape;
			page.PaperSize = SpreadsheetGear.PaperSize.A4;
			chartView.PrintPreview(PrintWhat.Sheet);
			}

		//-------------------------------------------------------------------------------------------------
		//-
		//-  menu model
		//-
		//-------------------------------------------------------------------------------------------------

		public void ModelMacro()
			{
			// The macro text is only generated from a model that built without error.
			if (!ModelBuild()) return;
			modelInfo.ApplyReportSettings();
			codeEditor.Document.Text = modelInfo.Model.GetCSH();
			UpdateTabStates();
			mainTabs.SelectedTab = macroTab;
			}

		/// <summary>
		/// Returns false instead of throwing. The exception type and message are logged at level 2,
		/// and the chart split panel is hidden.
		/// </summary>
		public bool ModelBuild(bool read = true)
			{
			try
				{
				ProcessModel(ProcessMode.Build, read: read);
				ToggleSplitPanel(ChartSplit, BayesToolButton, true);
				return true;
				}
			catch (Exception ex)
				{
				string amsg = "Model build error - ";
				amsg += ex.GetType().Name;
				amsg += Environment.NewLine + ex.Message;
				logger.Out(amsg, 2);
				ToggleSplitPanel(ChartSplit, BayesToolButton, false);
				return false;
				}
			}

		//--------------------------------------------------------------------
		//-
		//-  model run
		//-
		//--------------------------------------------------------------------

		public void ModelRun()
			{
			ModelRunNorm();
			}

		public void ModelRunNorm()
			{
			ModelRun(SimMode.Normal);
			}

		public void ModelRunSdev()
			{
			ModelRun(SimMode.WithSdev);
			}

		public void ModelRunSens()
			{
			ModelRun(SimMode.Sensitivity);
			}

		public void ModelRunConf()
			{
			ModelRun(SimMode.ConfInt);
			}

		public void ModelRunPop()
			{
			// SwapPopParm(false) and SwapPopParm(true) bracket a normal run. read: false skips the
			// sheet read in ProcessModel for that run. If the build fails, nothing is swapped or
			// run.
			if (ModelBuild())
				{
				modelInfo.Model.SwapPopParm(false);
				ModelRun(SimMode.Normal, read: false);
				modelInfo.Model.SwapPopParm(true);
				}
			}

		public void ModelRun(SimMode smode, bool read = true)
			{
			try
				{
				// A tab whose tooltip is "FILE" is left for the model tab before the run starts.
				if (mainTabs.SelectedTab.ToolTipText == "FILE")
					mainTabs.SelectedTab = modelTab;
				ProcessModel(ProcessMode.Run, smode, read);
				ToggleSplitPanel(ChartSplit, BayesToolButton, true);
				}
			catch (Exception ex)
				{
				string amsg = "Model run error - ";
				amsg += ex.GetType().Name;
				amsg += Environment.NewLine + ex.Message;
				logger.Out(amsg, 2);
				ToggleSplitPanel(ChartSplit, BayesToolButton, false);
				mainTabs.SelectedTab = modelTab;
				}
			finally
				{
				// Runs on both success and failure: the progress bar is cleared and
				// detailsSplitContainer.Tag is reset.
				progressBar.Update(0);
				detailsSplitContainer.Tag = null;
				}
			}

		//--------------------------------------------------------------------
		//-
		//-  model fit
		//-
		//--------------------------------------------------------------------

		public void ModelFit()
			{
			((ISheet)workbookView.ActiveWorkbook.Worksheets["SIM"]).Select();

			try
				{
				// The results file is deleted first so that curves stored by StoreECX start from
				// an empty file on each fit.
				string fname = Application.StartupPath + MacroResults;
				if (File.Exists(fname)) File.Delete(fname);

				if (Settings.Default.IniCurve)
					{
					// store
					ModelRun();
					output.StoreECX(fname, null, "", "HOLM", LineDashStyle.SysDot);
					}

				if (Settings.Default.PopCurve)
					{
					// store
					ModelRunPop();
					output.StoreECX(fname, null, "", "PDSM", LineDashStyle.SysDashDot);
					}

				ProcessModel(ProcessMode.Fit);

				// The stored reference curves are loaded back after the fit so they appear
				// alongside the fitted results.
				if (Settings.Default.IniCurve || Settings.Default.PopCurve)
					{
					// load
					output.LoadECX(null, false);
					}

				ToggleSplitPanel(ChartSplit, BayesToolButton, true);
				}
			catch (Exception ex)
				{
				string amsg = "Model fit error - ";
				amsg += ex.GetType().Name;
				amsg += Environment.NewLine + ex.Message;
				logger.Out(amsg, 2);
				mainTabs.SelectedTab = modelTab;
				ToggleSplitPanel(ChartSplit, BayesToolButton, false);
				}
			finally
				{
				progressBar.Update(0);
				}
			}

		//-------------------------------------------------------------------------------------------------
		//-
		//-  process
		//-
		//-------------------------------------------------------------------------------------------------

		public void ProcessModel(ProcessMode pmode, SimMode smode = SimMode.Normal, bool read = true)
			{
			//  exception storage
			Exception error = null;
			// stuck records a simulator abort and overw records a fitter-algorithm abort. Either
			// one turns the outcome into a "User Aborted" error.
			bool stuck = false;
			bool overw = false;

			//  build model
			modelInfo.Model = BuildWorkModel();
			if (read) ExecuteSheetAction(modelInfo.Object, true);

			modelInfo.Validate();
			modelInfo.ApplyPlotSettings();

			//  build
			modelInfo.Model.Build(false);
			modelInfo.Model.Name = Path.GetFileNameWithoutExtension(modelPath);
			modelInfo.ApplySimFitSettings();

			//  prepare model
			if (pmode != ProcessMode.Build)
				{
				output = new SsgOutput(modelInfo.Model, chartView);
				// Existing handlers are cleared before subscribing, so handlers from earlier runs
				// do not pile up and fire twice.
				modelInfo.Model.Simulator.ClearEvents(true);
				modelInfo.Model.Fitter.ClearEvents();
				modelInfo.Model.Simulator.OutputEvent += OnSimulatorOutput;
				modelInfo.Model.Simulator.MonitorEvent += OnSimulatorMonitor;
				modelInfo.Model.Fitter.OutputEvent += OnFitterOutput;

				// start
				UpdateMenuStates(true);
				ValidateInputs(pmode);
				try
					{
					if (pmode == ProcessMode.Run)
						{
						statusLabel2.Visible = false;
						output.Run(smode, true);
						// The simulator's Abort flag is set when a handler requests Stop, for
						// example after Escape. It is turned into an exception so the caller
						// treats it as a failure.
						stuck = modelInfo.Model.Simulator.Abort;
						if (stuck) throw new Exception("User Aborted");
						}
					else
						{
						statusLabel2.Visible = true;
						mainTabs.SelectedTab = resultsTab;
						output.Fit(true);
						stuck = modelInfo.Model.Simulator != null && modelInfo.Model.Simulator.Abort;
						overw = modelInfo.Model.Fitter != null && modelInfo.Model.Fitter.Algo != null && modelInfo.Model.Fitter.Algo.Abort;
						// Correlations are cleared and copied from the fitted model pair by pair
						// before the object is bound back to the sheet.
						modelInfo.Corr.Clear();
						foreach (KeyValuePair<Tuple<string ,string>, double> pair in modelInfo.Model.Corr)
							modelInfo.SetCorrelation(pair.Key.Item1, pair.Key.Item2, pair.Value, false);
						BindObjectToSheet(modelInfo.Object);
						if (stuck || overw)
							{
							// The status text switches from "Running" to "Aborted" or to "Normal",
							// depending on whether either abort flag is set.
							statusLabel2.Text = statusLabel2.Text.Replace("Running","Aborted");
							throw new Exception("User Aborted");
							}
						else statusLabel2.Text = statusLabel2.Text.Replace("Running","Normal");
						}
					}
				catch (Exception ex)
					{
					// The error is held rather than thrown so that the finally block can restore
					// the form and model before rethrowing it.
					error = ex;
					}
				finally
					{
					ResetRunButtons();
					// restore observed variables
					modelInfo.RestoreObservedVariables();
					RefreshPlotControls();
					UpdateSliders();
					modelInfo.Model.Reset();
					// Tend is restored from its backup value Vbak after the run or fit.
					modelInfo.Sys.Tend.Value = modelInfo.Sys.Tend.Vbak;
					UpdateMenuStates(false);
					// With boldButton checked the diagram images are refreshed, and the tab is not
					// switched. Otherwise the results tab is shown only when no error occurred.
					if (boldButton.Checked)
						UpdateDiagramImages();
					else
						if (error == null) mainTabs.SelectedTab = resultsTab;
					if (error != null) throw error;
					}
				}
			}

		/// <summary>
		/// Throws on the first failed check; in Bayesian mode it can also switch Bayes off for a
		/// parameter or for the whole fit. The NaN/Inf check applies to both modes, and all other
		/// checks apply only to fitting.
		/// </summary>
		private void ValidateInputs(ProcessMode pmode)
			{
			// check for NaN or Inf
			foreach (TSymbol i in modelInfo.Model.Symbols.Values.Where(IsNotReadOnly))
				{
				if (Double.IsNaN(i.Value) || Double.IsInfinity(i.Value))
					throw new Exception(String.Format("Numerical error in {0} - definition equations",i.FullName));
				}

			// checks for fitting only
			if (pmode == ProcessMode.Run) return;

			// pcnt counts fitted parameters and pfitcnt counts Bayesian ones. ocnt counts
			// non-integer observations, and ocntwpop counts those that also have a standard
			// deviation.
			int pcnt = modelInfo.Model.Parameters.Values.Count(IsFitted);
			int pfitcnt = modelInfo.Model.Parameters.Values.Count(IsBayesianParameter);
			List<TObservation> opop = modelInfo.Model.Observations;
			int ocnt = opop.Count(IsObservedNonIntVariable);
			List<TObservation> otot = modelInfo.Model.Observations;
			int ocntwpop = otot.Count(IsObservedNonIntWithSdev);

			// model validation
			if (pcnt == 0) throw new Exception("NO measurements included in fit");
			if (ocnt == 0) throw new Exception("NO observations included in fit");

			// check for missing population values
			if (modelInfo.FitSet.Bayes)
				{
				foreach (TParameter p in modelInfo.Model.Parameters.Values.Where(IsFittedAndBayesian))
					{
					// A zero population value or zero population standard deviation turns Bayes
					// off for that parameter only and logs it.
					if (p.UnitPopValue == 0)
						{
						logger.Out(@"No value: " + p.FullName + " (= modeled variable for single parameter)");
						ToggleSplitPanel(ChartSplit, BayesToolButton, false);
						p.Bayes = false;
						}
					if (p.UnitPopSdev == 0)
						{
						logger.Out(@"No standard deviation: " + p.FullName + " (= modeled variable for single parameter)");
						ToggleSplitPanel(ChartSplit, BayesToolButton, false);
						p.Bayes = false;
						}
					}

				// If no parameter passes IsDefaultParameter, Bayesian fitting is switched off for
				// the whole fit.
				int blocked = modelInfo.Model.Parameters.Values.Count(IsDefaultParameter);
				// check for all parameters in blocked
				if (blocked == 0)
					{
					logger.Out("Bayesian fitting will not work with parameters all blocked -> Switch OFF");
					ToggleSplitPanel(ChartSplit, BayesToolButton, false);
					modelInfo.FitSet.Bayes = false;
					}

				}

			// check for lack of measurements
			if (modelInfo.FitSet.Bayes)
				{
				// pfitcnt is recounted because the loop above may have turned Bayes off for some
				// parameters. Example: 5 fitted parameters with 2 still Bayesian need at least 3
				// observations, while without Bayes all 5 are needed.
				pfitcnt = modelInfo.Model.Parameters.Values.Count(IsBayesianParameter);
				if (ocnt < pcnt - pfitcnt) throw new Exception(string.Format("Only {0} measurements - at least {1} required for fit - add homegenous curves for combined measurements",ocnt,pcnt - pfitcnt));
				}
			else
				{
				if (ocnt < pcnt) throw new Exception(string.Format("Only {0} measurements - {1} measurements required for fit - add homegenous curves for combined measurements",ocnt,pcnt));
				}

			// checks for fitting only
			foreach (TVariable v in modelInfo.Model.Variables.Values.Where(HasObservations))
				{
				if (v.Weighting == EWeighting.AbsError || v.Weighting == EWeighting.Weighted)
					{
					// The error model counts as zero only when all four standard-deviation terms
					// add to 0. In that case every observation must carry its own standard
					// deviation, so ocnt must equal ocntwpop.
					double se = v.UnitSd0 + v.UnitSd1 + v.UnitSd2 + v.UnitSd3;
					if (se == 0 && (ocnt == 0 || ocnt != ocntwpop)) throw new Exception(String.Format("Zero standard error model for variable {0} and no observations without population",v.FullName));
					}
				else
					{
					// check for homogenous model with bayesion (not at all possible)
					if (modelInfo.FitSet.Bayes) throw new Exception(String.Format("Inhomogenous error model for variable {0} and Bayesian fitting is ON",v.FullName));
					// check for homogenous model with constant relative error (possible but not recommended - check for zero)
					if (v.Weighting == EWeighting.ConstErr)
						{
						// Constant relative error cannot be applied to an observed value of 0, so
						// any such observation rejects the fit.
						foreach (TObservation o in v.Observations)
							if (o.Value == 0)
								throw new Exception(String.Format("Inhomogenous error model for variable {0} and zero observed values not allowed for constant relative error",v.FullName));
						}
					}
				}
			}

		//-------------------------------------------------------------------------------------------------
		//-  output
		//-------------------------------------------------------------------------------------------------

		private void OnSimulatorOutput(long Pos, OutType Mode, ref bool Stop)
			{
			TWorkModel m = modelInfo.Model;
			// Progress is simulated time as a percentage of end time. For example, Tsim 25 with
			// Tend 100 gives 25.
			int pbar = (int)((double)m.Sys.Tsim.Value/(double)m.Sys.Tend.Value*100);
			progressBar.Update(pbar);
			}

		private void OnFitterOutput(FitAlgorithm algo, ref bool Stop)
			{
			// Shows the iteration count and repaints the status bar at once, since the fit runs
			// without returning to the message loop.
			statusLabel2.Text = @"Running " + algo.Iterations + " ... Esc to stop";
			statusBar.Refresh();
			if (Keyboard.IsKeyDown(Keys.Escape)) Stop = true;
			}

		private void OnSimulatorMonitor(Double tt, ref bool Stop)
			{
			// Setting Stop when Escape is held is what later sets the simulator's Abort flag.
			if (Keyboard.IsKeyDown(Keys.Escape)) Stop = true;
			}

		private TWorkModel BuildWorkModel()
			{
			TWorkModel aWork = new TWorkModel();
			// The system object is added first, under the name "Sys". Each diagram node tagged
			// with a TObject is then added under its own Name.
			aWork.AddObject("Sys",modelInfo.Sys);
			foreach (DiagramNode node in diagram.Nodes)
				{
				if (node.Tag is TObject)
					{
					TObject obj = (TObject)node.Tag;
					aWork.AddObject(obj.Name,obj);
					}
				}
			// Errors from the pre-link step, from each link and from the post-link step are
			// swallowed, so a partly linked model is still returned.
			try
				{
				aWork.PreLinkBuild(false);
				}
			catch
				{
				}
			foreach (DiagramLink link in diagram.Links)
				{
				// Links count only when both ends are tagged with a TObject. Other links are
				// ignored.
				if ((link.Origin.Tag is TObject) && (link.Destination.Tag is TObject))
					{
					TObject from = (TObject)link.Origin.Tag;
					TObject to = (TObject)link.Destination.Tag;
					try
						{
						aWork.Link(from,to);
						}
					catch
						{
						}
					}
				}
			try
				{
				aWork.PostLinkBuild();
				}
			catch
				{
				}
			aWork.Notes = NotesBox.Text;
			return aWork;
			}

		private void SaveDocument(string fname)
			{
			XmlDocument doc = BuildReportXml();
			doc.Save(fname);
			// The saved file is added to the recent-files list after the XML has been written.
			recentFiles.Add(fname, true, true);
			}

		}
	}
