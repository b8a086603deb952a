/*
 * Implements the form's menu and toolbar commands: restart and exit after save prompts,
 * tab-dependent build, run and fit, opening the help files, toggling the log panel, toolbar
 * scaling and disposal. Run and Fit pick a target from the selected tab and from whether the
 * diagram or the code editor has content. ToggleSplitPanel collapses or shows a split container's
 * second panel, and UpdateToggleIcon then sets the matching button's arrow and checked state.
 */
#region using
using System;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using MindFusion.Diagramming;
using ActiproSoftware.SyntaxEditor.Addons.DotNet.Dom;
#endregion
namespace Sysatro.Edsim {
	/// <summary>
	/// Main form.
	/// </summary>
	public partial class MainForm : Form {

        #region commands

        public void FileRestart() {
            // Both save prompts run before the exit question in FileExit, so they still appear
            // even if the user then cancels the exit.
            ConfirmSaveChanges();
            ConfirmSaveChanges2();

            Application.Restart();
        }

        public void FileExit() {
            ConfirmSaveChanges();
            ConfirmSaveChanges2();

            if (MessageBox.Show("Are you sure that you want to exit the program?", "Exit",
                MessageBoxButtons.OKCancel) == DialogResult.OK) {
                Application.Exit();
            }
        }

        public void Build() {
            // The checks are independent, but only one tab is selected, so at most one build runs;
            // any other tab does nothing.
            if (mainTabs.SelectedTab == modelTab)
                ModelBuild(true);

            if (mainTabs.SelectedTab == macroTab)
                MacroBuild();

            if (mainTabs.SelectedTab == editorTab)
                ObjectBuild();
        }

        public void Run() {
            // Whitespace-only code still counts as content here, because HasText only rejects null
            // and "".
            bool ef = HasText(codeEditor.Document.Text);
            bool mc = diagram.Nodes.Count > 0;

            // The selected tab wins when it has content; otherwise the model is preferred over the
            // macro. For example, with diagram nodes present and the macro tab selected but its
            // editor empty, the third branch runs the model. With no nodes and no code, nothing
            // runs.
            if (mc && mainTabs.SelectedTab == modelTab) {   // Model
                ModelRun();
            }
            else if (ef && mainTabs.SelectedTab == macroTab) {  // Macro
                MacroRun();
            }
            else if (mc) {
                ModelRun();
            }
            else if (ef) {
                MacroRun();
            }
        }

        /// <summary>
        /// Uses the same target choice as Run, calling the fit methods instead.
        /// </summary>
        public void Fit() {
            bool ef = HasText(codeEditor.Document.Text);
            bool mc = diagram.Nodes.Count > 0;

            if (mc && mainTabs.SelectedTab == modelTab) {   // Model
                ModelFit();
            }
            else if (ef && mainTabs.SelectedTab == macroTab) {  // Macro
                MacroFit();
            }
            else if (mc) {
                ModelFit();
            }
            else if (ef) {
                MacroFit();
            }
        }
        #endregion
        #region help

        public void HelpAbout() {
            Form f = new global::AboutBox.AboutForm();
            f.ShowDialog(this);
        }

        public void HelpManual() {
            // Any failure to start the help file, such as a missing file, is caught and ignored,
            // so the command silently does nothing.
            try {
                System.Diagnostics.Process.Start(Application.StartupPath + "\\Edsim++ Reference.chm");
            }
            catch { }            
        }

        public void HelpLibrary() {
            try {
                System.Diagnostics.Process.Start(Application.StartupPath + "\\Edsim++ Model Library.chm");
            }
            catch { }
        }

        public void HelpKbase() {
            try {
                System.Diagnostics.Process.Start(Application.StartupPath + "\\Edsim++ Knowledge Base.chm");
            }
            catch { }
        }

        public void HelpNotes() {
            try {
                System.Diagnostics.Process.Start(Application.StartupPath + "\\Edsim++ Release Notes.chm");
            }
            catch { }
        }
        #endregion
        #region log

        public void ShowLog() {
            if (mainTabs.SelectedTab == modelTab) {
                // Passing null as the state flips the panel's current collapsed state instead of
                // forcing one.
                ToggleSplitPanel(ChartSplit, BayesToolButton, null);
                return;
            }

            if (mainTabs.SelectedTab == macroTab) {
                ToggleSplitPanel(codeSplitContainer, BayesToolButton, null);
                return;
            }

            if (mainTabs.SelectedTab == editorTab) {
                ToggleSplitPanel(objectSplit, BayesToolButton, null);
                return;
            }
        }
        #endregion
        #region private

        private void ApplyToolbarScale() {
            if (global::Edsim.Properties.Settings.Default.LargeButtons) {
                // The width check skips the change when the requested size is already applied, so
                // repeated calls with the same setting leave the form alone.
                if (mainToolStrip.ImageScalingSize.Width != 32) {
                    mainToolStrip.ImageScalingSize = new Size(32, 32);
                    shapeToolBar.ButtonImageSize = new Size(64, 64);
                    // Each switch changes the form width by one pixel, +1 to large and -1 back to
                    // small, so switching back and forth returns to the original width.
                    ++Width;
                }
            }
            else {
                if (mainToolStrip.ImageScalingSize.Width != 16) {
                    mainToolStrip.ImageScalingSize = new Size(16, 16);
                    shapeToolBar.ButtonImageSize = new Size(32, 32);
                    --Width;
                }
            }
        }
        private void ToggleSplitPanel(SplitContainer split, ToolStripButton button, object collapsed = null) {
            if (collapsed == null) {
                split.Panel2Collapsed = !split.Panel2Collapsed;
            }
            else {
                // A non-null value must be a boxed bool, or the cast throws.
                split.Panel2Collapsed = (bool)collapsed;
            }
            UpdateToggleIcon(split, button);

            // Stored splitter sizes are multiplied by scaleFactor only when the ScaleInput setting
            // is on.
            double r = global::Edsim.Properties.Settings.Default.ScaleInput ? scaleFactor : 1;

            if (split == ModelSplit && split.Tag != null && split.Panel2Collapsed) {
                // Places the splitter at the stored size measured from the right edge. Tag must
                // hold a boxed int. Example: Width 800, Tag 200, factor 1.5 gives 800 - 300 = 500.
                split.SplitterDistance = split.Width - (int)(r * (int)split.Tag);
            }
        }

        private void UpdateToggleIcon(SplitContainer split, ToolStripButton button) {
            // Horizontal splits get up/down arrows and vertical splits get back/next arrows;
            // Checked is true only while the second panel is shown.
            if (split.Panel2Collapsed) {
                if (split.Orientation == Orientation.Horizontal)
                    button.Image = global::Edsim.Properties.Resources.arrow_top;
                else
                    button.Image = global::Edsim.Properties.Resources.arrow_back;

                button.Checked = false;
            }
            else {
                if (split.Orientation == Orientation.Horizontal)
                    button.Image = global::Edsim.Properties.Resources.arrow_down;
                else
                    button.Image = global::Edsim.Properties.Resources.arrow_next;

                button.Checked = true;
            }
        }
        private void SyncLogMenuItem(object sender, EventArgs e) {
            // Copies the button's checked state onto the context menu item.
            contextDeleteMenuItem.Checked = ModelSaveButton.Checked;
        }

        private bool HasText(string text) {
            return text != null && text != ""; 
        }
        #endregion
        #region dispose

        /// <summary>
        /// Releases the resources used by the MainForm and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    // The parser service is stopped before the project resolver is disposed, and
                    // these calls run only when components exists.
                    SemanticParserService.Stop();
                    projectResolver.Dispose();
                    projectResolver.PruneCache();
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
