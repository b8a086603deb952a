/*
 * Drives the main window's model lifecycle: creating, opening, merging, saving, exporting and
 * batch-rewriting models, plus filling the symbol and output controls. Every path reads and
 * replaces the shared modelInfo and modelPath, so a new model is always installed in modelInfo
 * before its plot, sim/fit and report settings are extracted and the controls refreshed. Opening
 * without a merge procedure first calls ResetModel; merging passes the loaded model through
 * MergeModel or MergeMetaModel, which fold it into the current model and return that instead.
 * Saving checks modelPath, falling back to the Save As dialog when it is empty.
 */
using Edsim;
using MindFusion.Diagramming;
using Sysatro.Dialogs;
using Sysatro.Edsim.FileLib;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModWrk;
using SpreadsheetGear;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Sysatro.Edsim
{
	public partial class MainForm : Form
	{
		private void UpdateOutputs()
		{
			// Old rows are cleared first; then the n-th output fills the n-th combo, value box and
			// unit label, so OutputCombos, OutputValueBoxes and OutputUnitLabels must each hold at
			// least as many entries as there are outputs.
			ClearOutputRows();
			int n = 0;
			foreach (TOutval o in modelInfo.ReportSet.Outputs)
			{
				// Set without firing OnModelChanged, so filling the combo does not re-enter
				// model-change handling.
				SetValueSilently(OutputCombos[n], nameof(ComboBox.SelectedIndexChanged), new EventHandler(OnModelChanged), nameof(ComboBox.Text), o.Symbol.FullName);
				OutputValueBoxes[n].Text = MathExt.Round(o.Symbol.UnitValue, 10).ToString(Culture);
				OutputUnitLabels[n].Text = o.Symbol.Unit.Name;
				// The tooltip repeats the unit name, which may be wider than its label.
				this.sliderTip.SetToolTip(OutputUnitLabels[n], OutputUnitLabels[n].Text);
				n += 1;
			}
		}

		private void SetValueSilently(object c, string name, EventHandler handler, string propName, object value)
		{
			//turn off eventhandler so can set other boxes with something new
			EventInfo eventInfo = c.GetType().GetEvent(name);
			// The handler is located by event name through reflection, so any control exposing the
			// named event and property can be updated this way.
			eventInfo.RemoveEventHandler(c, handler);

			//set selected symbol
			PropertyInfo propInfo = c.GetType().GetProperty(propName);
			// The form's Culture is passed so culture-sensitive conversion follows the UI
			// settings.
			propInfo.SetValue(c, value, BindingFlags.Default, null, null, Culture);

			//turn on eventhandler again
			eventInfo.AddEventHandler(c, handler);
		}

		/// <summary>
		/// The universe of possible symbols
		/// </summary>
		private void PopulateCombos()
		{
			// Only known symbols qualify: key variables feed the variable combos and state symbols
			// the output combos, each sorted by FullName.
			IEnumerable<TSymbol> symbols = modelInfo.Model.Symbols.Values.Where(s => s.Known && s.MathState == TSymbol.MathStateChoice.KeyVariable).OrderBy(s => s.FullName);
			FillComboBoxes(VariableCombos, symbols.ToList());
			symbols = modelInfo.Model.Symbols.Values.Where(s => s.Known && s.MathState == TSymbol.MathStateChoice.State).OrderBy(s => s.FullName);
			FillComboBoxes(OutputCombos, symbols.ToList());
		}

		private void FillComboBoxes(ComboBox[] symbolBoxes, List<TSymbol> symbols)
		{
			foreach (ComboBox box in symbolBoxes)
			{
				// BeginUpdate/EndUpdate suppress repainting while each box is refilled.
				box.BeginUpdate();
				box.Items.Clear();
				// A blank first entry lets a slot be left without a symbol.
				box.Items.Add("");
				box.Items.AddRange(symbols.Select(s => s.FullName).ToArray());
				box.EndUpdate();
			}
		}

		private void ResetModel(bool dialog = true)
		{
			// Every part of modelInfo is replaced with a fresh instance, so nothing from the
			// previous model survives.
			modelInfo.Object = null;
			modelInfo.Model = new TWorkModel();
			modelInfo.Sys = new TSystem();
			modelInfo.PlotSet = new TPlotSet();
			modelInfo.ReportSet = new TReportSet();
			modelInfo.FitSet = new FitSet();
			modelInfo.SimSet = new SimSet();

			modelInfo.Corr = new Dictionary<Tuple<string, string>, double>();
			modelInfo.Porr = new Dictionary<Tuple<string, string>, double>();
			// Clearing modelPath makes a later FileSaveModel go through Save As.
			modelPath = null;

			diagram.ClearAll();
			diagramView.Visible = true;
			SetBackgroundColor(global::Edsim.Properties.Settings.Default.DesktopColor);

			NotesBox.Text = "";
			ObjectTextBox.Text = "";
			SimTextBox.Text = "";
			FitTextBox.Text = "";

			ResetCheckBoxes();
			ToggleSplitPanel(ModelSplit, ModelSaveButton, true);
			ToggleSplitPanel(ChartSplit, BayesToolButton, true);

			// The dialog flag controls only whether the model tab is brought forward.
			if (dialog)
			{
				mainTabs.SelectedTab = modelTab;
			}
			((ISheet)workbookView.ActiveWorkbook.Worksheets["Tables"]).Select();
		}

		private void LoadUnitsFromXml()
		{
			// The data file sits beside the executable and takes its base name plus "Data.xml";
			// for Edsim.exe this is EdsimData.xml.
			string filesPath = Application.StartupPath + @"\" + Path.GetFileNameWithoutExtension(Application.ExecutablePath) + @"Data.xml";
			XDocument xDoc = XDocument.Load(filesPath);
			foreach (XElement xQuantity in xDoc.Descendants("Quantity"))
			{
				string quantityName = xQuantity.Attribute("QuantityName").Value;
				// Units are attached only to quantities already registered in
				// TQuantity.Quantities; other Quantity elements are skipped.
				if (TQuantity.Quantities.ContainsKey(quantityName))
				{
					TQuantity quantity = TQuantity.Quantities[quantityName];
					foreach (XElement xUnit in xQuantity.Descendants("Unit"))
					{
						string unitName = xUnit.Attribute("UnitName").Value;

						// A unit name already present is kept, so the first definition wins and
						// repeated loads add no duplicates.
						if (!quantity.Units.ContainsKey(unitName))
						{
							// Without attributes a unit gets coefficient 1 and is not scaled.
							double coef = 1;

							bool scaled = false;

							if (xUnit.Attribute("Coefficient") != null)
							{
								// Parsed with the invariant culture, so the file uses a dot as the
								// decimal separator.
								coef = double.Parse(xUnit.Attribute("Coefficient").Value, System.Globalization.CultureInfo.InvariantCulture);
							}
							if (xUnit.Attribute("Scaled") != null)
							{
								// bool.Parse accepts "true"/"false" in any case and throws on
								// other text.
								scaled = bool.Parse(xUnit.Attribute("Scaled").Value);
							}
							TUnit unit = new TUnit(quantity, unitName, coef, scaled);
							quantity.Add(unit);
						}
					}
				}
			}
		}

		public void CopyClip()
		{
			// Tabs other than the model and results tabs copy nothing.
			if (mainTabs.SelectedTab == modelTab)
			{
				ModelCopyBitmap();
			}
			else if (mainTabs.SelectedTab == resultsTab)
			{
				ChartCopyBitmap();
			}
		}

		public void ModelCopyBitmap()
		{
			Bitmap bmp = ExportBitmap("Bitmap", false, 2, true);
			bmp = AddBitmapMargins(bmp, 0, 0, -4, -4);
			Clipboard.SetImage(bmp);
		}

		public void ModelCopyPicture()
		{
			// The metafile round-trips through a temporary file before being placed on the
			// clipboard for this window's handle.
			string fileName = System.IO.Path.GetTempFileName();
			ExportMetafile(fileName, true);

			Metafile mf = new Metafile(fileName);
			ClipboardMetafileHelper.PutEnhMetafileOnClipboard(Handle, mf);
		}

		public void FileCloseModel()
		{
			// Closing is the same as starting a new model, including the confirmation prompt.
			FileNewModel();
		}

		public void FileNewModel()
		{
			if (MsgBox.Show(this, "Do you want to close current model ?", "New Model", MessageBoxButtons.OKCancel) == DialogResult.OK)
			{
				ResetModel(true);
			}
		}

		public void FileOpenModel()
		{
			OpenModelFile("");
		}

		public void FileMergeModel()
		{
			// The current model must build before anything is merged into it.
			if (!ModelBuild(true))
			{
				return;
			}
			// Passing a merge procedure makes OpenModelFile keep the current model instead of
			// resetting it.
			OpenModelFile("", MergeModel);
		}

		public void FileMergeMeta()
		{
			if (!ModelBuild(true))
			{
				return;
			}
			string subname = "META";
			if (modelInfo.Object.Substance != null)
			{
				subname = modelInfo.Object.Substance.Name;
			}
			// The file prefix is the substance name plus a dot, or "META." when there is none; a
			// substance named NUL in any case gives no prefix, e.g. "Glucose" yields "Glucose.".
			if (subname.ToUpper() == "NUL")
			{
				subname = "";
			}
			else
			{
				subname += ".";
			}

			OpenModelFile(subname, MergeMetaModel);
		}

		private TWorkModel MergeModel(TWorkModel model, bool dialog = false)
		{
			// LoadModel runs only when Merge reports success and dialog is set; the current model
			// is returned either way, so the caller installs it, not the incoming one.
			if (modelInfo.Model.Merge(model))
			{
				if (dialog)
				{
					LoadModel(modelInfo.Model);
				}
			}
			return modelInfo.Model;
		}

		private TWorkModel MergeMetaModel(TWorkModel model, bool dialog = false)
		{
			// Captured before merging so its name can later be swapped for the removed substance's
			// name.
			TObject oldObject = modelInfo.Object;
			TObject removeSubstance = model.Objects.Values.FirstOrDefault(o => o.Substance != null && o.Substance.Produced);
			if (removeSubstance != null)
			{
				// Flow objects linked to the incoming produced substance are removed before
				// merging.
				model.RemoveObjectLinkedTo(removeSubstance, true, true, typeof(ModLib.TFlowObject));
			}

			TObject newObject = modelInfo.Model.Objects.Values.FirstOrDefault(o => o.Substance != null && o.Substance.Produced);
			if (newObject != null)
			{
				// When the current model already has a produced substance, incoming parameters are
				// rebound to the current model's scaler symbols of the same FullName, and the
				// incoming substances and compartments are dropped so the current ones are used.
				foreach (var s2 in model.Symbols.Values.Where(s => s is TParameter))
				{
					TParameter p = s2 as TParameter;
					if (p.ScalerSymbol != null)
					{
						p.ScalerSymbol = modelInfo.Model.Symbols[p.ScalerSymbol.FullName] as TVariable;
					}
				}

				model.RemoveObject(true, typeof(TSubstance));
				model.RemoveObject(true, typeof(TCompartment));
			}

			if (modelInfo.Model.Merge(model))
			{
				if (removeSubstance != null)
				{
					modelInfo.Model.ReplaceObject(oldObject.Name, removeSubstance.Name);
				}
				if (dialog)
				{
					LoadModel(modelInfo.Model);
				}
			}
			return modelInfo.Model;
		}

		public void OpenModelFile(string file = "", MergeProc mergeproc = null, bool nodialog = false)
		{
			TWorkModel model = null;
			string startPath = Path.GetDirectoryName(modelPath);
			// Path.GetDirectoryName returns null for a null modelPath, which falls back to the
			// USEfiles folder.
			if (!HasText(startPath))
			{
				startPath = Application.StartupPath + @"\USEfiles";
			}

			string filter = "Open Files";
			filter += "|*.xml;*.cshtml";

			// With nodialog the given file is opened directly without showing the dialog.
			if (nodialog || FileBox.OpenFile(ref file, startPath, "Open model", filter))
			{
				if (mergeproc == null)
				{
					ResetModel(true);
				}

				// Only .use files set modelPath and the recent-files list; the other formats leave
				// modelPath null, so saving them goes through Save As.
				switch (Path.GetExtension(file).ToLower())
				{
					case ".use":
						modelPath = file;
						model = LoadModelFile(file, false);
						if (mergeproc != null)
						{
							// The dialog argument is true here and for .txt, letting the merge
							// procedure call LoadModel itself; the other cases call LoadModel
							// afterwards.
							model = mergeproc(model, true);
						}
						recentFiles.Add(file, true, true);
						break;
					case ".dll":
						model = TWorkModel.CreateFromDLL(file);
						if (mergeproc != null)
						{
							model = mergeproc(model, false);
						}
						LoadModel(model);
						break;
					case ".xml":
						model = TWorkModel.CreateFromXML(file);
						if (mergeproc != null)
						{
							model = mergeproc(model, false);
						}
						LoadModel(model);
						break;
					case ".cshtml":
						//compile cstx
						string dllFilePath;
						if (!TWorkModel.CompileCSH(file, out dllFilePath))
						{
							// On failure the out value is logged and the log panel is shown.
							logger.Out(dllFilePath);
							ToggleSplitPanel(ChartSplit, BayesToolButton, false);
							return;
						}
						// The compiled assembly is loaded from the same base name with a .dll
						// extension.
						file = Path.ChangeExtension(file, ".dll");
						model = TWorkModel.CreateFromDLL(file);
						if (mergeproc != null)
						{
							model = mergeproc(model, false);
						}
						LoadModel(model);
						break;
					case ".txt":
						model = BuildModelFromObservations(file);
						if (mergeproc != null)
						{
							model = mergeproc(model, true);
						}
						LoadModel(model);
						break;
				}
				// An unhandled extension leaves model null, so nothing is installed.
				if (model == null) return;
				// The settings extraction runs after the new model is assigned, so it works on the
				// loaded model.
				modelInfo.Model = model;
				modelInfo.Object = null;
				modelInfo.ExtractPlotSettings();
				modelInfo.ExtractSimFitSettings();
				modelInfo.ExtractReportSettings();

				ResetCheckBoxes();
				NotesBox.Text = model.Notes;
				UpdateMenuStates(false);
				mainTabs.SelectedTab = modelTab;
				diagram.Selection.Clear();
			}
		}

		public void FileSaveAsModel()
		{
			if (!ModelBuild(true)) return;

			string fileName = Path.GetFileNameWithoutExtension(modelPath);
			var startPath = Path.GetDirectoryName(modelPath);
			if (!HasText(startPath))
			{
				startPath = Application.StartupPath + @"\USEfiles";
			}

			string filter = "Save Files";
			filter += "|*.xml";
			filter += ";*.cshtml";
			if (FileBox.SaveFile(ref fileName, startPath, "Save model", filter, true))
			{
				string name = Path.GetFileNameWithoutExtension(fileName);
				// The base name becomes the model name in the generated XML or code, so it must be
				// a valid identifier; "my model.xml" is rejected.
				if (!ReflectionHelper.IsValidIdentifier(name))
				{
					string s = string.Format("Model Name must be valid identifier, not {0}", name);
					MessageBoxEx.Show(s, "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}

				ToggleSplitPanel(ModelSplit, ModelSaveButton, true);
				diagram.Selection.Clear();
				// Only .use updates modelPath; every other extension exports a copy and keeps the
				// current path, and an unlisted extension writes nothing.
				switch (Path.GetExtension(fileName).ToLower())
				{
					case ".use":
						modelPath = fileName;
						SaveDocument(fileName);
						break;
					case ".xml":
						FileExt.WriteFile(fileName, modelInfo.Model.GetXML(name));
						break;
					case ".cstx":
						FileExt.WriteFile(fileName, modelInfo.Model.GetCSH(name));
						break;
					case ".cshtml":
						// The cshtml source is written and then compiled; a compile failure is
						// logged and shows the log panel.
						fileName = Path.ChangeExtension(fileName, ".cshtml");
						FileExt.WriteFile(fileName, modelInfo.Model.GetCSH(name));
						string dllFilePath;
						if (!TWorkModel.CompileCSH (fileName, out dllFilePath))
						{
								logger.Out (dllFilePath);
								ToggleSplitPanel (ChartSplit, BayesToolButton, false);
								return;
						}
						break;
					case ".wmf":
						ExportMetafile(fileName, true);
						break;
					case ".jpg":
						ExportBitmap(fileName, true, 2, false);
						break;
					case ".pdf":
						ExportPdf(fileName);
						break;
					case ".viso":
						ExportVisio(fileName);
						break;
					case ".xls":
					case ".xlsx":
						ExportToWorkbook(fileName);
						break;
				}
			}
		}

		public void FileSaveModel()
		{
			if (!ModelBuild(true)) return;
			// A model opened from a non-.use format has no modelPath and goes to Save As.
			if (HasText(modelPath))
			{
				SaveDocument(modelPath);
			}
			else
			{
				FileSaveAsModel();
			}
		}


		public void FileRewrite()
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			fbd.SelectedPath = Application.StartupPath + @"\USEfiles\";
			if (fbd.ShowDialog() == DialogResult.OK)
			{
				// Every .use file under the chosen folder, including subfolders, is loaded and
				// saved back to its own path.
				string[] files = Directory.GetFiles(fbd.SelectedPath, "*.use", SearchOption.AllDirectories);
				ToggleSplitPanel(ChartSplit, BayesToolButton, false);
				logger.Out("---------------------------------------------------------");
				try
				{
					foreach (string file in files)
					{
						logger.Out(file);
						modelInfo.Model = LoadModelFile(file, true);
						modelInfo.ExtractPlotSettings();
						modelInfo.ExtractSimFitSettings();
						modelInfo.ExtractReportSettings();
						SaveDocument(file);
					}
				}
				finally
				{
					// The finally block resets the model even if a file fails, which also clears
					// modelPath.
					ResetModel(true);
				}
			}
		}
	}
}
