/*
 * Menu and toolbar command handlers for the main window, plus the logic that decides which
 * commands are usable. UpdateMenuState reads the selected tab, the two editors' texts and the
 * diagram's nodes. It turns these into flags and pushes each command's enabled state to guiState,
 * then resyncs the log-panel button, the chart trays and the caption. Run and Fit use the same
 * flags to choose between the model and macro paths. HandleError and ShowLogF send output and
 * panel toggling to the logger or splitter of whichever tab is selected. ToggleSplitPanel and
 * UpdateToggleButton keep a splitter's collapsed state in step with its button's icon and check
 * mark, and several methods, including UpdateMenuState, Run, Fit and SerializeObject, do nothing
 * unless Localization.StringLookup.sQfF0mVKXS returns true.
 */
using System.Windows.Forms;

namespace Sysatro.Edsim;

public partial class MainForm
{
    //- Form event methods and auxiliary methods -------------------------+

    //
    // Form state control.
    //

    private void UpdateMenuState(bool disable = false)
    {
        // Enable.

        if (Localization.StringLookup.sQfF0mVKXS(728))
        {
            // Flags are derived once per call: models tracks codeEditor text, code tracks
            // SecondSyntaxEditor text, and hasDiagram is true when the diagram has at least one
            // node; at most one of the tab flags can be true because only one tab is selected.
            bool models = HasText(codeEditor.Document.Text);
            bool code = HasText(SecondSyntaxEditor.Document.Text);
            bool hasDiagram = ((MindFusion.Diagramming.CollectionBase<MindFusion.Diagramming.DiagramNode>)diagram.Nodes).Count > 0;
            bool macro = mainTabs.SelectedTab == macroTab;
            bool obj = mainTabs.SelectedTab == documentTab;
            bool model = mainTabs.SelectedTab == modelTab;
            bool sheet = mainTabs.SelectedTab == chartTab;
            // Because && short-circuits, ActiveSheet is read only when the chart tab is selected;
            // sheetOnly then also needs the active sheet's name to equal the looked-up name.
            bool sheetOnly = sheet && chartWorkbookView.ActiveSheet.Name == Localization.StringLookup.iCLF7NRJcZ(4946);
            bool nodeSel = diagram.ActiveItem is MindFusion.Diagramming.DiagramNode;
            bool source1 = hasDiagram || models;
            // && binds tighter than ||, so this is source1 || (obj && code): with no nodes and an
            // empty codeEditor, the document tab plus text in SecondSyntaxEditor still gives true.
            bool source = source1 || obj && code;

            // Disable all controls.

            mainTabs.Enabled = !disable;

            // Disable menu items.

            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19108), !disable, false);
            // Most items are ANDed with !disable, so calling with disable=true greys them out
            // whatever the content; the debugger item and the plain hasDiagram, models and code
            // items further down ignore disable.
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(9588), model && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19046), macro && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19092), obj && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19120), !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19132), !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19160), !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19190), hasDiagram && !disable, false);
            // This entry is always passed false.
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(16906), false, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19222), hasDiagram && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19252), models && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19284), code && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19318), hasDiagram && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19348), models && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19378), code && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19410), hasDiagram && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19444), models && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19478), code && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19514), !disable, false);
            // Enabled only while a debugger is attached, whatever the other flags are.
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19534), System.Diagnostics.Debugger.IsAttached, true);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19560), hasDiagram, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(18946), hasDiagram, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19584), hasDiagram, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19604), hasDiagram, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19624), models, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19648), models, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19672), models, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19692), models, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19712), code, false);
            // Always passed true.
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19738), true, false);
            // | binds tighter than &&, so this reads (model | sheet) && !disable; the chart tab
            // with disable=false gives true.
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19778), model | sheet && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(300), source && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19798), source1 && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(12556), source1 && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19808), model && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19838), model && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(556), model && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(540), model && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(574), model && !disable, false);
            // Evaluates as (nodeSel & model) && !disable: a diagram node must be the active item
            // and the model tab must be selected.
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(17080), nodeSel & model && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(17148), nodeSel & model && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19856), source && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(17100), nodeSel & model && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(17124), nodeSel & model && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19876), nodeSel & model && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19910), nodeSel & model && !disable, false);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19944), model && !disable, true);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19966), model | macro | obj && !disable, true);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(19984), sheetOnly && !disable, true);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(20006), sheetOnly && !disable, true);
            guiState.MenuState(Localization.StringLookup.iCLF7NRJcZ(4946), sheetOnly && !disable, false);

            // Update panels and caption when enabled.

            if (!disable)
            {
                // Update panel buttons.

                if (mainTabs.SelectedTab == modelTab)
                    UpdateToggleButton(mainSplitter, BayesButton);
                else if (mainTabs.SelectedTab == macroTab)
                    UpdateToggleButton(codeSplitter, BayesButton);
                else if (mainTabs.SelectedTab == documentTab)
                    UpdateToggleButton(editorSplitter, BayesButton);

                // Force correct tray functionality.

                if (!sheetOnly)
                    ToggleSplitPanel(chartSplitter, workbookToggleButton, true);
                // When sheetOnly is false, both chart splitters are forced to collapsed rather
                // than toggled, so every update re-collapses them on any other sheet or tab.
                if (!sheetOnly)
                    ToggleSplitPanel(chartMainSplitter, auxToggleButton, true);

                // Apply changed caption text.

                guiState.SetCaption(captionTitle, hasDiagram, captionMacroText, models, iObjectMacroPath, code, Program.MWPHARM);
            }

            // Refresh.

            Refresh();
        }
    }

    //
    // Shape creation events.
    //

    public void Compartment()
    {
        // Each shape command passes CreateShapeAtMenu a key from
        // Localization.StringLookup.iCLF7NRJcZ; the seven methods differ only in that key.
        CreateShapeAtMenu(Localization.StringLookup.iCLF7NRJcZ(16802));
    }

    public void Input()
    {
        CreateShapeAtMenu(Localization.StringLookup.iCLF7NRJcZ(17042));
    }

    public void Output()
    {
        CreateShapeAtMenu(Localization.StringLookup.iCLF7NRJcZ(16950));
    }

    public void Transfer()
    {
        CreateShapeAtMenu(Localization.StringLookup.iCLF7NRJcZ(16968));
    }

    public void Tool()
    {
        CreateShapeAtMenu(Localization.StringLookup.iCLF7NRJcZ(17028));
    }

    public void Effect()
    {
        CreateShapeAtMenu(Localization.StringLookup.iCLF7NRJcZ(16990));
    }

    public void Patient()
    {
        CreateShapeAtMenu(Localization.StringLookup.iCLF7NRJcZ(17008));
    }

    //
    // HELP events start empty...
    //

    public void HelpTest()
    {
    }

    //
    // FILE events.
    //

    public void FileRestart()
    {
        // The save prompts run before the restart so that unsaved script and object edits can
        // still be kept.
        ConfirmSaveScript();
        ConfirmSaveObject();

        Application.Restart();
    }

    public void FileExit()
    {
        // The save prompts come before the exit confirmation, so choosing Cancel keeps the
        // application running, but any saves made at the prompts stay done.
        ConfirmSaveScript();
        ConfirmSaveObject();

        // Confirm exit.

        if (MessageBox.Show(Localization.StringLookup.iCLF7NRJcZ(20032), Localization.StringLookup.iCLF7NRJcZ(20094), MessageBoxButtons.OKCancel) == DialogResult.OK)
        {
            Application.Exit();
        }
    }

    //
    // EVENT methods - RUN.
    //

    public void Build()
    {
        // These are three separate ifs, but only one tab can be selected, so at most one build
        // runs, and none runs on any other tab.
        if (mainTabs.SelectedTab == modelTab)
            ModelBuild(true);
        if (mainTabs.SelectedTab == macroTab)
            MacroBuild();
        if (mainTabs.SelectedTab == documentTab)
            ObjectBuild();
    }

    public void Run()
    {
        if (Localization.StringLookup.sQfF0mVKXS(732))
        {
            bool hasCode = HasText(codeEditor.Document.Text);
            bool hasNodes = ((MindFusion.Diagramming.CollectionBase<MindFusion.Diagramming.DiagramNode>)diagram.Nodes).Count > 0;

            // Priority goes to the selected tab, then to nodes over code: with both nodes and code
            // present, the macro tab runs MacroRun, while the document tab falls through to
            // ModelRun.
            if (hasNodes && mainTabs.SelectedTab == modelTab)
                ModelRun();
            else if (hasCode && mainTabs.SelectedTab == macroTab)
                MacroRun();
            else if (hasNodes)
                ModelRun();
            else if (hasCode)
                MacroRun();
        }
    }

    public void Fit()
    {
        if (Localization.StringLookup.sQfF0mVKXS(736))
        {
            bool hasCode = HasText(codeEditor.Document.Text);
            bool hasNodes = ((MindFusion.Diagramming.CollectionBase<MindFusion.Diagramming.DiagramNode>)diagram.Nodes).Count > 0;

            // Uses the same selection order as Run, with the fit methods in place of the run
            // methods.
            if (hasNodes && mainTabs.SelectedTab == modelTab)
                ModelFit();
            else if (hasCode && mainTabs.SelectedTab == macroTab)
                MacroFit();
            else if (hasNodes)
                ModelFit();
            else if (hasCode)
                MacroFit();
        }
    }

    //
    // HELP events start here.
    //

    public void HelpAbout()
    {
        using (AboutBox.AboutForm af = new())
        {
            // The using block disposes the about form once the modal dialog closes.
            af.ShowDialog(this);
        }
    }

    public void HelpManual()
    {
        try
        {
            // The path is StartupPath joined by plain concatenation with a looked-up suffix; any
            // exception, such as Process.Start failing to find the file, is swallowed, so the
            // command then does nothing visible.
            System.Diagnostics.Process.Start(Application.StartupPath + Localization.StringLookup.iCLF7NRJcZ(20130));
        }
        catch
        {
        }
    }

    public void HelpLibrary()
    {
        try
        {
            // Same pattern as HelpManual, with a different looked-up suffix.
            System.Diagnostics.Process.Start(Application.StartupPath + Localization.StringLookup.iCLF7NRJcZ(20178));
        }
        catch
        {
        }
    }

    public void HelpSpecs()
    {
        try
        {
            System.Diagnostics.Process.Start(Application.StartupPath + Localization.StringLookup.iCLF7NRJcZ(20228));
        }
        catch
        {
        }
    }

    public void HelpKbase()
    {
        try
        {
            System.Diagnostics.Process.Start(Application.StartupPath + Localization.StringLookup.iCLF7NRJcZ(20274));
        }
        catch
        {
        }
    }

    public void HelpNotes()
    {
        try
        {
            System.Diagnostics.Process.Start(Application.StartupPath + Localization.StringLookup.iCLF7NRJcZ(20320));
        }
        catch
        {
        }
    }

    public void HelpDatabase()
    {
        try
        {
            System.Diagnostics.Process.Start(Application.StartupPath + Localization.StringLookup.iCLF7NRJcZ(20356));
        }
        catch
        {
        }
    }

    private void LogException(Logger target, string message, System.Exception exception)
    {
        // The message is written after a looked-up prefix and before the exception text.
        target.Out(Localization.StringLookup.iCLF7NRJcZ(6206) + message);

        // Only one level is unwrapped, so a failure raised through reflection shows the invoked
        // method's exception message rather than the wrapper's.
        if (exception is System.Reflection.TargetInvocationException)
            exception = exception.InnerException;

        target.Out(exception.Message, 2);
    }

    private void HandleError(string message, System.Exception exception)
    {

        // The log target follows the selected tab; on any other tab the error is not logged at
        // all.
        if (mainTabs.SelectedTab == modelTab)
            LogException(logger, message, exception);
        else if (mainTabs.SelectedTab == macroTab)
            LogException(compileLog, message, exception);
        else if (mainTabs.SelectedTab == documentTab)
            LogException(objectLogger, message, exception);
    }

    //
    // Log.
    //

    public void ShowLog()
    {
        // Passing no value leaves forced as null, which makes ToggleSplitPanel flip the log panel
        // rather than set it.
        ShowLogF();
    }

    public void ShowLogF(object forced = null)
    {
        if (Localization.StringLookup.sQfF0mVKXS(744))
        {
            // The same BayesButton reflects whichever of the three splitters belongs to the
            // selected tab; UpdateMenuState resyncs it when tabs change.
            if (mainTabs.SelectedTab == modelTab)
                ToggleSplitPanel(mainSplitter, BayesButton, forced);
            else if (mainTabs.SelectedTab == macroTab)
                ToggleSplitPanel(codeSplitter, BayesButton, forced);
            else if (mainTabs.SelectedTab == documentTab)
                ToggleSplitPanel(editorSplitter, BayesButton, forced);
        }
    }

    //
    // Auxiliary methods.
    //

    private void ApplyToolbarSize()
    {
        // Change button sizes.

        if (Localization.StringLookup.sQfF0mVKXS(748))
        {
            if (global::Edsim.Properties.Settings.Default.LargeButtons)
            {
                // Comparing the current size first means repeated calls change nothing; each real
                // switch moves Width by one pixel, so large then small returns the form to its
                // starting width.
                if (mainToolStrip.ImageScalingSize.Width != 32)
                {
                    mainToolStrip.ImageScalingSize = new System.Drawing.Size(32, 32);
                    shapeToolBar.ButtonImageSize = new System.Drawing.Size(64, 64);
                    ++Width;
                }
            }
            else
            {
                if (mainToolStrip.ImageScalingSize.Width != 16)
                {
                    mainToolStrip.ImageScalingSize = new System.Drawing.Size(16, 16);
                    shapeToolBar.ButtonImageSize = new System.Drawing.Size(32, 32);
                    --Width;
                }
            }
        }
    }

    //
    // BEHAVIOUR events start here.
    //

    private void ToggleSplitPanel(SplitContainer splitter, ToolStripButton button, object collapsed = null)
    {

        // Switch visibility of log panel.

        if (collapsed == null)
            splitter.Panel2Collapsed = !splitter.Panel2Collapsed;
        else
            splitter.Panel2Collapsed = (bool)collapsed;

        // A non-null collapsed must be a boxed bool, or the cast above throws; the button is
        // refreshed only after the new collapsed state is set, so its icon matches it.
        UpdateToggleButton(splitter, button);

        // Adjust layout to input scaling.

        double scale = global::Edsim.Properties.Settings.Default.ScaleInput ? scaleFactor : 1;

        // Only diagramSplit with an int Tag, and only when collapsing, resets the splitter: with
        // Width 800, Tag 200 and scale 1.5 the distance becomes 800 - 300 = 500.
        if (splitter == diagramSplit && splitter.Tag != null && splitter.Panel2Collapsed)
            splitter.SplitterDistance = splitter.Width - (int)(scale * (int)splitter.Tag);
    }

    private void UpdateToggleButton(SplitContainer splitter, ToolStripButton button)
    {

        // A collapsed panel shows an arrow pointing to where it would reopen (top for horizontal,
        // back for vertical) and an unchecked button; an open panel shows the opposite arrows and
        // a checked button.
        if (splitter.Panel2Collapsed)
        {
            if (splitter.Orientation == Orientation.Horizontal)
                button.Image = global::Edsim.Properties.Resources.arrow_top;
            else
                button.Image = global::Edsim.Properties.Resources.arrow_back;

            button.Checked = false;
        }
        else
        {
            if (splitter.Orientation == Orientation.Horizontal)
                button.Image = global::Edsim.Properties.Resources.arrow_down;
            else
                button.Image = global::Edsim.Properties.Resources.arrow_next;

            button.Checked = true;
        }
    }

    //
    // Check events.
    //

    private void ViewToggleChanged(object sender, System.EventArgs e)
    {
        // Copies the toolbar button's checked state onto the menu item so the two show the same
        // state.
        viewMenuItem.Checked = backButton.Checked;
    }

    //
    // Auxiliary methods.
    //

    private bool HasText(string text)
    {
        // Both null and the empty string count as no text; whitespace-only text counts as text.
        return text != null && text != "";
    }

    private void EmptyHandler(object sender, System.EventArgs e)
    {
    }

    //
    // Serialize event object to file.
    //

    public void SerializeObject<T>(T serializableObject, string fileName)
    {
        if (Localization.StringLookup.sQfF0mVKXS(760))
        {
            // A null object returns early, so no file is created or overwritten.
            if (serializableObject == null)
            {
                return;
            }

            // Try to do it.

            try
            {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                // The serializer is built from the runtime type rather than T, so a derived object
                // is written with its own members.
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(serializableObject.GetType());

                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    xmlSerializer.Serialize(memoryStream, serializableObject);

                    // The stream must be rewound after serializing; otherwise Load would start
                    // reading at the end of the written data.
                    memoryStream.Position = 0L;

                    xmlDocument.Load(memoryStream);
                    // Save writes the file at fileName, replacing any existing file there.
                    xmlDocument.Save(fileName);
                }
            }

            // Show if failed.

            catch (System.Exception e)
            {
                // Failures are only written to the console and not rethrown, so callers cannot
                // tell whether the file was written.
                System.Console.WriteLine(e.ToString());
            }
        }
    }

    //
    // HTML clicks.
    //

    private void OnHelpTabEnter(object sender, System.EventArgs e)
    {
        // The browser is pointed at the looked-up address every time the help tab is entered,
        // which reloads the page on each visit.
        System.Uri u = new(Localization.StringLookup.iCLF7NRJcZ(20434));

        helpBrowser.Url = u;
    }

    //
    // Form dispose.
    //

    protected override void Dispose(bool disposing)
    {
        // Check.

        if (disposing && components != null)
        {
            // SemanticParserService is stopped through a static call before the project resolver
            // is disposed.
            ActiproSoftware.SyntaxEditor.SemanticParserService.Stop();

            ((ActiproSoftware.ComponentModel.DisposableObject)projectResolver).Dispose();
            projectResolver.PruneCache();

            components.Dispose();
            // The null-conditional call allows recentFilesMenu to be null at disposal.
            recentFilesMenu?.Dispose();
        }

        base.Dispose(disposing);
    }
}
