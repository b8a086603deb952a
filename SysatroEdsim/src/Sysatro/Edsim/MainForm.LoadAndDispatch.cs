using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Sysatro.Dialogs;

using SpreadsheetGear;
using MindFusion.Diagramming;

namespace Sysatro.Edsim
{

    /// <summary>
    /// Main form (container) of the EdSim/EdSim++ programs.
    /// </summary>
    public partial class MainForm : Form
    {
        // =================================================================

        /// <summary>
        /// Creates standard shapes for diagramming
        /// </summary>
        private void AddStandardShapes()
        {
            // Outline segments must join end to start to form a closed path for the winding fill.
            new MindFusion.Diagramming.Shape(new ElementTemplate[] {
                new LineTemplate(0, 0, 100, 0),
                new LineTemplate(100, 0, 100, 100),
                new LineTemplate(100, 100, 0, 100),
                new LineTemplate(0, 100, 0, 0)
            }, System.Drawing.Drawing2D.FillMode.Winding, "0.2");
            // The constructor registers the shape under its id, so FromId returns the instance
            // just created. Coordinates are percentages of the node bounds, 0 to 100 on each axis.
            Shape.FromId("0.2").DisplayName = "Square";

            // A 0 to 360 degree arc over the full 100 by 100 box draws an ellipse that fills the
            // node bounds.
            new MindFusion.Diagramming.Shape(new ElementTemplate[] {
                new ArcTemplate(0, 0, 100, 100, 0.0f, 360.0f) }, 
                System.Drawing.Drawing2D.FillMode.Winding, "0.3");
            Shape.FromId("0.3").DisplayName = "Circle";

            new MindFusion.Diagramming.Shape(new ElementTemplate[] {
                new LineTemplate(33, 100, 0, 67), 
                new LineTemplate(0, 67, 0, 33), 
                new LineTemplate(0, 33, 33, 0), 
                new LineTemplate(33, 0, 67, 0), 
                new LineTemplate(67, 0, 100, 33), 
                new LineTemplate(100, 33, 100, 67), 
                new LineTemplate(100, 67, 67, 100), 
                new LineTemplate(67, 100, 33, 100) }, 
                System.Drawing.Drawing2D.FillMode.Winding, "0.4");
            Shape.FromId("0.4").DisplayName = "Octagon";

            new MindFusion.Diagramming.Shape(new ElementTemplate[] {
                new LineTemplate(50, 0, 100, 50), 
                new LineTemplate(100, 50, 50, 100), 
                new LineTemplate(50, 100, 0, 50), 
                new LineTemplate(0, 50, 50, 0) }, 
                System.Drawing.Drawing2D.FillMode.Winding, "0.5");
            Shape.FromId("0.5").DisplayName = "Diamond";

            new MindFusion.Diagramming.Shape(new ElementTemplate[] {
                new LineTemplate(0, 100, 25, 0), 
                new LineTemplate(25, 0, 100, 0), 
                new LineTemplate(100, 0, 75, 100), 
                new LineTemplate(75, 100, 0, 100) }, 
                System.Drawing.Drawing2D.FillMode.Winding, "0.6");
            Shape.FromId("0.6").DisplayName = "Hexagon";

            new MindFusion.Diagramming.Shape(new ElementTemplate[] {
                new LineTemplate(30, 0, 30, 0), 
                new LineTemplate(30, 0, 15, 40), 
                new LineTemplate(15, 40, 45, 40), 
                new LineTemplate(45, 40, 30, 100), 
                new LineTemplate(30, 100, 65, 30), 
                new LineTemplate(65, 30, 33, 27), 
                new LineTemplate(33, 27, 56, 0), 
                new LineTemplate(56, 0, 30, 0) }, 
                System.Drawing.Drawing2D.FillMode.Winding, "0.7");
            Shape.FromId("0.7").DisplayName = "Lightning";

            new MindFusion.Diagramming.Shape(new ElementTemplate[] {
                new ArcTemplate(40, 0, 20, 20, 90.0f, 360.0f),new LineTemplate(50, 20, 70, 20), 
                new ArcTemplate(65, 20, 10, 10, 270.0f, 90.0f), 
                new LineTemplate(75, 25, 75, 60), 
                new LineTemplate(75, 60, 68, 60), 
                new LineTemplate(68, 60, 68, 30), 
                new LineTemplate(68, 30, 64, 30), 
                new LineTemplate(64, 30, 64, 100), 
                new LineTemplate(64, 100, 52, 100), 
                new LineTemplate(52, 100, 52, 65), 
                new LineTemplate(52, 65, 48, 65), 
                new LineTemplate(48, 65, 48, 100), 
                new LineTemplate(48, 100, 36, 100), 
                new LineTemplate(36, 100, 36, 30), 
                new LineTemplate(36, 30, 32, 30), 
                new LineTemplate(32, 30, 32, 60), 
                new LineTemplate(32, 60, 25, 60), 
                new LineTemplate(25, 60, 25, 25), 
                new ArcTemplate(25, 20, 10, 10, 180.0f, 90.0f), 
                new LineTemplate(30, 20, 50, 20) }, 
                System.Drawing.Drawing2D.FillMode.Winding, "0.8");
            Shape.FromId("0.8").DisplayName = "U";

            // The second template array holds decoration lines drawn inside the node but not part
            // of the outline; null leaves the text area at the default. No display name is set, so
            // it is looked up by id alone.
            new MindFusion.Diagramming.Shape(new ElementTemplate[] {
                new LineTemplate(0, 0, 100, 0),
                new LineTemplate(100, 0, 100, 100),
                new LineTemplate(100, 100, 0, 100),
                new LineTemplate(0, 100, 0, 0)
            }, new ElementTemplate[] {
                new LineTemplate(10, 85, 30, 85),
                new LineTemplate(30, 85, 25, 80),
                new LineTemplate(30, 85, 25, 90)
            }, null, System.Drawing.Drawing2D.FillMode.Winding, "0.9");

            new MindFusion.Diagramming.Shape(new ElementTemplate[] {
                new LineTemplate(0, 0, 100, 0),
                new LineTemplate(100, 0, 100, 100),
                new LineTemplate(100, 100, 0, 100),
                new LineTemplate(0, 100, 0, 0)
            }, new ElementTemplate[] {
                new LineTemplate(10, 85, 30, 85),
                new LineTemplate(30, 85, 25, 80),
                new LineTemplate(30, 85, 25, 90),
                new LineTemplate(10, 85, 15, 80),
                new LineTemplate(10, 85, 15, 90)
            }, null, System.Drawing.Drawing2D.FillMode.Winding, "0.91");

            new MindFusion.Diagramming.Shape(new ElementTemplate[] {
                new LineTemplate(0, 0, 100, 0),
                new LineTemplate(100, 0, 100, 100),
                new LineTemplate(100, 100, 0, 100),
                new LineTemplate(0, 100, 0, 0)
            }, new ElementTemplate[] {
                new LineTemplate(10, 85, 30, 85),
                new LineTemplate(30, 85, 25, 80),
                new LineTemplate(30, 85, 25, 90),
                new LineTemplate(10, 85, 15, 80),
                new LineTemplate(10, 85, 15, 90)
            }, null, System.Drawing.Drawing2D.FillMode.Winding, "0.92");
        }

        // =================================================================

        /// <summary>
        /// Initializes the MainForm object
        /// </summary>
        /// 
        private void OnMainFormLoad(object a, EventArgs e)
        {
            // Set before LoadUnitDefinitions so unit values are parsed with '.' as the decimal
            // separator whatever the machine's regional settings.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            LoadUnitDefinitions();

            // -------------
            // Determines the culture and settings used for number string parsing
            culture = workbookView.ActiveWorkbookSet.Culture;
            // Float accepts leading and trailing white space, a leading sign, a decimal point and
            // an exponent, but no thousands separators.
            numberStyles = System.Globalization.NumberStyles.Float; // NumberStyles.Float 

            if (!Program.NOLOGO)
            {
                // -------------
                splashScreen = Sysatro.Dialogs.SplashScreen.Current;                
                // The main form is activated before the splash closes so focus moves to it rather
                // than to whatever window was behind the splash.
                Activate();                
                splashScreen.CloseSplashScreen();
            }

            // ---
            if (Program.FileEDX != null)
            {
                OpenModelFile(Program.FileEDX, null, true);
            }

            // ---
            if (Program.MWPHARM)
            {
                EnableTabs("{Help}");
                debugMenuItem.Text = Release.PROGRAMNAME + @" "; 
                mainTabs.SelectedTab = helpTab;
                this.Text = @"Windows: Input, output and exports";
            }  

            // ---
            if (Protection.MustBlock)
            { 
                HelpAbout();
                // HelpAbout may clear the block, so the flag is read again before exiting.
                if (Protection.MustBlock) 
                {
                    // Application.Exit does not return early from this method; GuiScale below
                    // still runs. It raises FormClosing, where no question is asked while the
                    // block is set.
                    Application.Exit(); 
                }
            }

            // -------------
            // Scale GUI            
            GuiScale(false);
        }

        // ================================================================

        /// <summary>
        /// Actions preceding closing of the main form.
        /// </summary>

        private void OnMainFormClosing(object a, FormClosingEventArgs e)
        {
            if (!Protection.MustBlock)
            {
                string question = "Feel free to try EdSim" + Release.PROGRAMEXT + ", but it is much more fun to use it on a license made for you.\r\n\r\n" +
                "Do you want to see the web page with license request and purchase information now?";
                // The close is cancelled unless the user answers OK; Cancel or closing the box
                // keeps the form open.
                e.Cancel = MsgBox.Show(this, question, Application.ProductName, MessageBoxButtons.OKCancel) != DialogResult.OK;
            }
        }

        // =================================================================

        /// <summary>
        /// Commits the edited cell with [Alt]+[Return] when [Return] is pressed
        /// on the "Linked data" worksheet.
        /// </summary>
        private void OnSheetKeyDown(object a, KeyEventArgs e)
        {
            if
            (
                e.KeyCode == Keys.Return && workbookView.ContainsFocus &&
                workbookView.ActiveWorksheet.Name == "Linked data"
            ) 
            { 
                // Alt+Enter is queued as keystrokes to the active window so the worksheet commits
                // the cell the Alt+Enter way.
                SendKeys.Send("%{ENTER}"); 
                // Without suppressing it, the original Return would also reach the worksheet and
                // be handled on top of the sent Alt+Enter.
                e.SuppressKeyPress = true; 
            }

        }


        // ================================================================

        /// <summary>
        /// Refreshes the menu states before the main menu opens.
        /// </summary>
        private void OnActiveControlChanged(object a, EventArgs e)
        {
            UpdateMenuState(false);
        }

        /// <summary>
        /// The symbol and ruler buttons toggle on each click.
        /// </summary>
        private void OnToggleButtonClick(object a, EventArgs e)
        {
            var button = (ToolStripButton)a;
            button.Checked = !button.Checked;
        }

        // ================================================================

        private void OnMacroMenuClick(object a, EventArgs e)
        {
            // -------------                                   
            // Get the name of the menu item that triggered the event
            string name = "";
            string tag = "";
            string toolTipText = "";

            // An exact type match; anything that is not a MenuItem is cast to ToolStripItem and
            // throws InvalidCastException otherwise.
            if (a.GetType() == typeof(MenuItem))
            { 
                MenuItem menu = (MenuItem)a;
                name = menu.Name;
                if (menu.Tag != null) 
                { 
                    // The Tag must hold the command tag and the tooltip text separated by a '\0'
                    // character; a Tag without that separator makes array[1] throw
                    // IndexOutOfRangeException.
                    string[] array = menu.Tag.ToString().Split('\0'); 
                    tag = array[0]; 
                    toolTipText = array[1]; 
                }
            }
            else
            { 
                // ToolStripItem tags are used whole, and the tooltip comes from the item itself
                // rather than from the tag.
                ToolStripItem toolStripMenu = (ToolStripItem)a; 
                name = toolStripMenu.Name; 
                toolTipText = toolStripMenu.ToolTipText; 
                if (toolStripMenu.Tag != null) 
                { 
                    tag = toolStripMenu.Tag.ToString(); 
                }
            }

            // -------------                                   
            // Have the case execute the method e.g. Graphics_Straight()
            if (name.StartsWith("tsObject_"))
            {
                // The object menu's items insert an object named by the rest of the name instead
                // of running a form method.
                InsertMacroObject(name.Remove(0, 9), tag, toolTipText);
            }
            else
            {
                // Any other item still loses its first three characters, so names
                // need a three-character prefix; "MI_Graphics_Straight" calls Graphics_Straight().
                // Names shorter than three characters throw ArgumentOutOfRangeException here,
                // outside Process's catch.
                Process(name.Remove(0, 3), toolTipText); 
            }
        }

        // ================================================================

        /// <summary>
        /// Provides access to the titlbar menu recent files controls.
        /// </summary>
        private void OnRecentFileClick(object a, EventArgs e)
        {
            var item = (ToolStripMenuItem)a;
            string fileName = item.Text;

            // Adding first moves the entry to the top of the list; a missing file is then removed
            // again, so it drops out of the list.
            recentFiles.Add(fileName, true, true);

            if (!File.Exists(fileName))
            {
                recentFiles.MruItems.Remove(fileName);
                recentFiles.Update(); recentFiles.Save(); return;
            }

            // -------------
            // Open selected model
            OpenModelFile(fileName, null, true);
        }

        // ================================================================

        /// <summary>
        /// Calls the appropriate methods when a menu item is clicked
        /// </summary>
        /// <param name="sender">the menu item required to perform an operation</param>
        private void Process(string sender, string info)
        {
            try
            {
                // -------------                                   
                // Look up the public method of the main form with the given name
                Type tt = this.GetType(); 
                // Only public methods without parameters are commands, so an overloaded name
                // (ModelRun) finds its parameterless form.
                MethodInfo dynamicMethodCall = tt.GetMethod(sender, Type.EmptyTypes);

                // -------------                                   
                // Check if such a method can be found
                if (dynamicMethodCall != null)
                {
                    // -------------                                 
                    // call item method
                    dynamicMethodCall.Invoke(this, null);
                }
                else
                {
                    // Invoke passes no arguments, so a target method with parameters fails with
                    // TargetParameterCountException, which is logged like any other error.
                    throw new Exception(sender + " is not implemented.");
                }
            }
            catch (Exception ex)
            {
                // -------------
                // Write the error to the log and open the log window
                logger.Out("Error in " + info, null);

                // Exceptions thrown inside the invoked method arrive wrapped in
                // TargetInvocationException; unwrapping logs the method's own message and stack
                // trace instead of the reflection wrapper.
                if (ex is System.Reflection.TargetInvocationException) { ex = ex.InnerException; }

                logger.Out(ex.Message, 2);
                logger.Out(ex.StackTrace, 2);
                ShowLog(); 
            }
            finally
            {
                // Runs on success and on failure, so menus reflect whatever the command changed
                // even if it threw partway through.
                UpdateMenuState(false);
            }
        }

        /// ************************************************************** ///

        public void Test()
        {
        }

        // ================================================================

        /// <summary>
        /// Changes state of menu items / training controls (enable/disable)
        /// according to changes in the main form user state
        /// </summary>
        private void UpdateTabStates()
        {
            // -------------
            // State controlled from model
            bool hasSS = HasText(codeEditor.Document.Text);
            // Tab and menu availability is derived from editor contents each call, so it follows
            // edits without separate flags.
            bool hasFittingData = HasText(SecondSyntaxEditor.Document.Text);

            // -------------
            // Update the mediator
            guiState.TabState("2. Settings", true, false);
            guiState.TabState("3. Graphics", true, false);
            guiState.TabState("5. Results", true, false);

            guiState.TabState("1. Grey matter", hasSS, false);

            guiState.TabState("6. Algebraic", true, false);
            guiState.TabState("7. Single cell", true, false);

            // Fitting is the only tab passed true as the last argument.
            guiState.TabState("4. Fitting", hasFittingData, true);

            // -------------
            // Updates the main form
            UpdateMenuState(false);
        }

        // ================================================================

        /// <summary>
        /// A model from a file, with its diagram (a run rebuilds the model from the diagram): a C#
        /// script is compiled, its model created from the assembly and laid out; any other file is
        /// read as an XML model with its diagram. Compile errors go to the log, and give no model.
        /// </summary>
        private Sysatro.Edsim.ModWrk.TWorkModel CreateModelFromScript(string file, bool noGraph)
        {
            if (Path.GetExtension(file).ToLower() != ConstLib.FileExt.Csh) return OpenModelFile(file, noGraph);
            string errors;
            if (Sysatro.Edsim.ModWrk.TWorkModel.CompileCSH(file, out errors))
            {
                var model = Sysatro.Edsim.ModWrk.TWorkModel.CreateFromDLL(Path.ChangeExtension(file, ConstLib.FileExt.Dll));
                LayoutModel(model);
                return model;
            }
            logger.Out(errors);
            return null;
        }

        /// <summary>
        /// Full names of the model's symbols.
        /// </summary>
        private System.Collections.Generic.List<string> AllSymbols()
        {
            return new System.Collections.Generic.List<string>(modelInfo.Model.Symbols.Values.Select(symbol => symbol.FullName));
        }

        /// <summary>
        /// Redraws the mini charts of the diagram when they are shown.
        /// </summary>
        private void DoDiagramImages(ShapeNode shape)
        {
            if (miniChartsButton.Checked) RefreshChartImages();
        }

        /// <summary>
        /// Print preview of the results.
        /// </summary>
        private void PrintReport()
        {
            FilePrintResults();
        }
    }
}
