using System;
using System.Windows.Forms;

using Localization;

namespace Sysatro.Edsim
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        ///  INITIALIZE COMPONENTS
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            ActiproSoftware.SyntaxEditor.Document codeDocument = new ActiproSoftware.SyntaxEditor.Document();
            ActiproSoftware.SyntaxEditor.Document secondDocument = new ActiproSoftware.SyntaxEditor.Document();
            mainTabs = new System.Windows.Forms.TabControl();
            helpTab = new System.Windows.Forms.TabPage();
            helpBrowser = new System.Windows.Forms.WebBrowser();
            modelTab = new System.Windows.Forms.TabPage();
            diagramSplit = new System.Windows.Forms.SplitContainer();
            mainSplitter = new System.Windows.Forms.SplitContainer();
            diagramView = new MindFusion.Diagramming.WinForms.DiagramView();
            diagram = new MindFusion.Diagramming.Diagram();
            errorTextBox = new System.Windows.Forms.RichTextBox();
            workbookView = new SpreadsheetGear.Windows.Forms.WorkbookView();
            columnScrollBar = new System.Windows.Forms.HScrollBar();
            shapeToolBar = new MindFusion.Diagramming.WinForms.ShapeToolBar();
            macroTab = new System.Windows.Forms.TabPage();
            codeSplitter = new System.Windows.Forms.SplitContainer();
            codeEditor = new ActiproSoftware.SyntaxEditor.SyntaxEditor();
            codeNotesBox = new System.Windows.Forms.RichTextBox();
            documentTab = new System.Windows.Forms.TabPage();
            editorSplitter = new System.Windows.Forms.SplitContainer();
            SecondSyntaxEditor = new ActiproSoftware.SyntaxEditor.SyntaxEditor();
            secondNotesBox = new System.Windows.Forms.RichTextBox();
            chartTab = new System.Windows.Forms.TabPage();
            chartMainSplitter = new System.Windows.Forms.SplitContainer();
            chartSplitter = new System.Windows.Forms.SplitContainer();
            chartWorkbookView = new SpreadsheetGear.Windows.Forms.WorkbookView();
            plotRangeLabel = new System.Windows.Forms.Label();
            plotXLabel = new System.Windows.Forms.Label();
            plotXComboBox = new System.Windows.Forms.ComboBox();
            plotScrollBar = new System.Windows.Forms.HScrollBar();
            resultGroup = new System.Windows.Forms.GroupBox();
            resultUnitLabel5 = new System.Windows.Forms.Label();
            resultUnitLabel4 = new System.Windows.Forms.Label();
            resultValueBox5 = new System.Windows.Forms.TextBox();
            resultValueBox4 = new System.Windows.Forms.TextBox();
            resultUnitLabel3 = new System.Windows.Forms.Label();
            resultValueBox3 = new System.Windows.Forms.TextBox();
            resultUnitLabel2 = new System.Windows.Forms.Label();
            resultValueBox2 = new System.Windows.Forms.TextBox();
            resultUnitCaption = new System.Windows.Forms.Label();
            resultValueCaption = new System.Windows.Forms.Label();
            resultUnitLabel1 = new System.Windows.Forms.Label();
            resultValueBox1 = new System.Windows.Forms.TextBox();
            resultSymbolBox5 = new System.Windows.Forms.ComboBox();
            resultSymbolBox4 = new System.Windows.Forms.ComboBox();
            resultSymbolBox3 = new System.Windows.Forms.ComboBox();
            resultSymbolBox2 = new System.Windows.Forms.ComboBox();
            resultSymbolCaption = new System.Windows.Forms.Label();
            resultSymbolBox1 = new System.Windows.Forms.ComboBox();
            parameterGroup = new System.Windows.Forms.GroupBox();
            eventUpDown5 = new System.Windows.Forms.NumericUpDown();
            eventUpDown4 = new System.Windows.Forms.NumericUpDown();
            eventUpDown3 = new System.Windows.Forms.NumericUpDown();
            eventLabel5 = new System.Windows.Forms.Label();
            eventLabel4 = new System.Windows.Forms.Label();
            eventLabel3 = new System.Windows.Forms.Label();
            eventLabel2 = new System.Windows.Forms.Label();
            eventUpDown2 = new System.Windows.Forms.NumericUpDown();
            eventLabel1 = new System.Windows.Forms.Label();
            eventUpDown1 = new System.Windows.Forms.NumericUpDown();
            logLabel5 = new System.Windows.Forms.Label();
            logLabel4 = new System.Windows.Forms.Label();
            logLabel3 = new System.Windows.Forms.Label();
            logLabel2 = new System.Windows.Forms.Label();
            logCheckBox5 = new System.Windows.Forms.CheckBox();
            logCheckBox4 = new System.Windows.Forms.CheckBox();
            paramUnitLabel5 = new System.Windows.Forms.Label();
            paramUnitLabel4 = new System.Windows.Forms.Label();
            maxBox5 = new System.Windows.Forms.TextBox();
            minBox5 = new System.Windows.Forms.TextBox();
            valueBox5 = new System.Windows.Forms.TextBox();
            maxBox4 = new System.Windows.Forms.TextBox();
            minBox4 = new System.Windows.Forms.TextBox();
            valueBox4 = new System.Windows.Forms.TextBox();
            paramUnitLabel3 = new System.Windows.Forms.Label();
            logCheckBox3 = new System.Windows.Forms.CheckBox();
            maxBox3 = new System.Windows.Forms.TextBox();
            minBox3 = new System.Windows.Forms.TextBox();
            valueBox3 = new System.Windows.Forms.TextBox();
            minBox2 = new System.Windows.Forms.TextBox();
            maxBox2 = new System.Windows.Forms.TextBox();
            logCheckBox2 = new System.Windows.Forms.CheckBox();
            paramUnitLabel2 = new System.Windows.Forms.Label();
            valueBox2 = new System.Windows.Forms.TextBox();
            sliderTrack5 = new System.Windows.Forms.TrackBar();
            sliderTrack4 = new System.Windows.Forms.TrackBar();
            sliderTrack3 = new System.Windows.Forms.TrackBar();
            sliderTrack2 = new System.Windows.Forms.TrackBar();
            minCaption = new System.Windows.Forms.Label();
            maxCaption = new System.Windows.Forms.Label();
            logLabel1 = new System.Windows.Forms.Label();
            logCheckBox1 = new System.Windows.Forms.CheckBox();
            paramUnitCaption = new System.Windows.Forms.Label();
            valueCaption = new System.Windows.Forms.Label();
            maxBox1 = new System.Windows.Forms.TextBox();
            minBox1 = new System.Windows.Forms.TextBox();
            paramUnitLabel1 = new System.Windows.Forms.Label();
            sliderTrack1 = new System.Windows.Forms.TrackBar();
            valueBox1 = new System.Windows.Forms.TextBox();
            sliderSymbolBox5 = new System.Windows.Forms.ComboBox();
            sliderSymbolBox4 = new System.Windows.Forms.ComboBox();
            sliderSymbolBox3 = new System.Windows.Forms.ComboBox();
            sliderSymbolBox2 = new System.Windows.Forms.ComboBox();
            sliderSymbolCaption = new System.Windows.Forms.Label();
            sliderSymbolBox1 = new System.Windows.Forms.ComboBox();
            mainMenu = new System.Windows.Forms.MenuStrip();
            fileMenu = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu1 = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu1Model = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu1Macro = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu1Document = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu2 = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu2Model = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu2Macro = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu2Document = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu3 = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu3Model = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu3Item2 = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu3Item3 = new System.Windows.Forms.ToolStripMenuItem();
            fileSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            fileMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            fileSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            fileSubMenu5 = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu5Model = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu5Macro = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu5Document = new System.Windows.Forms.ToolStripMenuItem();
            fileSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            fileSubMenu6 = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu6Model = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu6Macro = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu6Document = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu7 = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu7Model = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu7Macro = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu7Document = new System.Windows.Forms.ToolStripMenuItem();
            fileSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            fileSubMenu8 = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu8Model = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu8Chart = new System.Windows.Forms.ToolStripMenuItem();
            fileSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            fileMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
            fileSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            fileSubMenu10 = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu10Item1 = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu10Item2 = new System.Windows.Forms.ToolStripMenuItem();
            fileSubMenu10Item3 = new System.Windows.Forms.ToolStripMenuItem();
            fileSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            fileMenuItem11 = new System.Windows.Forms.ToolStripMenuItem();
            fileMenuItem12 = new System.Windows.Forms.ToolStripMenuItem();
            openMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            modelSubMenu1 = new System.Windows.Forms.ToolStripMenuItem();
            modelSubMenu1Item1 = new System.Windows.Forms.ToolStripMenuItem();
            modelSubMenu1Item2 = new System.Windows.Forms.ToolStripMenuItem();
            modelSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            modelMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            modelMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            modelSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            modelSubMenu4 = new System.Windows.Forms.ToolStripMenuItem();
            modelSubMenu4Item1 = new System.Windows.Forms.ToolStripMenuItem();
            modelSubMenu4Item2 = new System.Windows.Forms.ToolStripMenuItem();
            modelSubMenu4Separator = new System.Windows.Forms.ToolStripSeparator();
            modelSubMenu4Item3 = new System.Windows.Forms.ToolStripMenuItem();
            modelSubMenu4Item4 = new System.Windows.Forms.ToolStripMenuItem();
            modelSubMenu4Item5 = new System.Windows.Forms.ToolStripMenuItem();
            modelMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            menu3 = new System.Windows.Forms.ToolStripMenuItem();
            menu3SubMenu1 = new System.Windows.Forms.ToolStripMenuItem();
            menu3SubMenu1Item1 = new System.Windows.Forms.ToolStripMenuItem();
            menu3SubMenu1Item2 = new System.Windows.Forms.ToolStripMenuItem();
            menu3Separator = new System.Windows.Forms.ToolStripSeparator();
            menu3Item2 = new System.Windows.Forms.ToolStripMenuItem();
            menu3Item3 = new System.Windows.Forms.ToolStripMenuItem();
            menu3Item4 = new System.Windows.Forms.ToolStripMenuItem();
            macroMenu = new System.Windows.Forms.ToolStripMenuItem();
            macroSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            macroMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            macroMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            macroSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            macroMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            macroMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            documentMenu = new System.Windows.Forms.ToolStripMenuItem();
            documentMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            documentMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            documentSeparator = new System.Windows.Forms.ToolStripSeparator();
            documentMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            menu6 = new System.Windows.Forms.ToolStripMenuItem();
            menu6Item1 = new System.Windows.Forms.ToolStripMenuItem();
            menu6Item2 = new System.Windows.Forms.ToolStripMenuItem();
            menu6Item3 = new System.Windows.Forms.ToolStripMenuItem();
            menu6Item4 = new System.Windows.Forms.ToolStripMenuItem();
            menu6Item5 = new System.Windows.Forms.ToolStripMenuItem();
            menu6Separator = new System.Windows.Forms.ToolStripSeparator();
            menu6Item6 = new System.Windows.Forms.ToolStripMenuItem();
            debugSeparator = new System.Windows.Forms.ToolStripSeparator();
            debugMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            openDialog = new System.Windows.Forms.OpenFileDialog();
            saveDialog = new System.Windows.Forms.SaveFileDialog();
            mainToolStrip = new System.Windows.Forms.ToolStrip();
            powerOffButton = new System.Windows.Forms.ToolStripButton();
            toolSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            openFileButton = new System.Windows.Forms.ToolStripButton();
            openAuxButton = new System.Windows.Forms.ToolStripButton();
            saveButton = new System.Windows.Forms.ToolStripButton();
            clipboardButton = new System.Windows.Forms.ToolStripButton();
            toolSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            buildButton = new System.Windows.Forms.ToolStripButton();
            toolSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            playButton = new System.Windows.Forms.ToolStripButton();
            fitButton = new System.Windows.Forms.ToolStripButton();
            toolSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            diagramButton = new System.Windows.Forms.ToolStripButton();
            scaleButton = new System.Windows.Forms.ToolStripButton();
            zoomResetButton = new System.Windows.Forms.ToolStripButton();
            zoomInButton = new System.Windows.Forms.ToolStripButton();
            zoomOutButton = new System.Windows.Forms.ToolStripButton();
            toolSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            miniChartsButton = new System.Windows.Forms.ToolStripButton();
            chartAuxButton = new System.Windows.Forms.ToolStripButton();
            toolSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            nameLabel = new System.Windows.Forms.ToolStripLabel();
            nameBox = new System.Windows.Forms.ToolStripTextBox();
            toolSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            shapeTypeLabel = new System.Windows.Forms.ToolStripLabel();
            shapeTypeBox = new System.Windows.Forms.ToolStripComboBox();
            toolSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            covariateButton = new System.Windows.Forms.ToolStripButton();
            toolSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            copyButton = new System.Windows.Forms.ToolStripButton();
            toolSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            deleteButton = new System.Windows.Forms.ToolStripButton();
            BayesButton = new System.Windows.Forms.ToolStripButton();
            backButton = new System.Windows.Forms.ToolStripButton();
            workbookToggleButton = new System.Windows.Forms.ToolStripButton();
            auxToggleButton = new System.Windows.Forms.ToolStripButton();
            toolSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            textModeButton = new System.Windows.Forms.ToolStripButton();
            toolSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            firstSymbolButton = new System.Windows.Forms.ToolStripButton();
            secondSymbolButton = new System.Windows.Forms.ToolStripButton();
            rulerToggleButton = new System.Windows.Forms.ToolStripButton();
            statusStrip = new System.Windows.Forms.StatusStrip();
            statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            modeStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            positionStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            messageStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            StatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            gridContextMenu = new System.Windows.Forms.ContextMenuStrip(components);
            viewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            gridSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            gridDeleteItem = new System.Windows.Forms.ToolStripMenuItem();
            gridCopyItem = new System.Windows.Forms.ToolStripMenuItem();
            gridSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            gridMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            gridSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            gridMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            StatusTimer = new System.Windows.Forms.Timer(components);
            addMenu = new System.Windows.Forms.ContextMenuStrip(components);
            addItem1 = new System.Windows.Forms.ToolStripMenuItem();
            addParameterItem = new System.Windows.Forms.ToolStripMenuItem();
            addResultItem = new System.Windows.Forms.ToolStripMenuItem();
            addTransferItem = new System.Windows.Forms.ToolStripMenuItem();
            addToolItem = new System.Windows.Forms.ToolStripMenuItem();
            addEffectItem = new System.Windows.Forms.ToolStripMenuItem();
            addPatientItem = new System.Windows.Forms.ToolStripMenuItem();
            mainTabs.SuspendLayout();
            helpTab.SuspendLayout();
            modelTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)diagramSplit).BeginInit();
            diagramSplit.Panel1.SuspendLayout();
            diagramSplit.Panel2.SuspendLayout();
            diagramSplit.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)mainSplitter).BeginInit();
            mainSplitter.Panel1.SuspendLayout();
            mainSplitter.Panel2.SuspendLayout();
            mainSplitter.SuspendLayout();
            macroTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)codeSplitter).BeginInit();
            codeSplitter.Panel1.SuspendLayout();
            codeSplitter.Panel2.SuspendLayout();
            codeSplitter.SuspendLayout();
            documentTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)editorSplitter).BeginInit();
            editorSplitter.Panel1.SuspendLayout();
            editorSplitter.Panel2.SuspendLayout();
            editorSplitter.SuspendLayout();
            chartTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)chartMainSplitter).BeginInit();
            chartMainSplitter.Panel1.SuspendLayout();
            chartMainSplitter.Panel2.SuspendLayout();
            chartMainSplitter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)chartSplitter).BeginInit();
            chartSplitter.Panel1.SuspendLayout();
            chartSplitter.Panel2.SuspendLayout();
            chartSplitter.SuspendLayout();
            resultGroup.SuspendLayout();
            parameterGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)eventUpDown5).BeginInit();
            ((System.ComponentModel.ISupportInitialize)eventUpDown4).BeginInit();
            ((System.ComponentModel.ISupportInitialize)eventUpDown3).BeginInit();
            ((System.ComponentModel.ISupportInitialize)eventUpDown2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)eventUpDown1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)sliderTrack5).BeginInit();
            ((System.ComponentModel.ISupportInitialize)sliderTrack4).BeginInit();
            ((System.ComponentModel.ISupportInitialize)sliderTrack3).BeginInit();
            ((System.ComponentModel.ISupportInitialize)sliderTrack2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)sliderTrack1).BeginInit();
            mainMenu.SuspendLayout();
            mainToolStrip.SuspendLayout();
            statusStrip.SuspendLayout();
            gridContextMenu.SuspendLayout();
            addMenu.SuspendLayout();
            this.SuspendLayout();
            //
            // mainTabs
            //
            mainTabs.Controls.Add(helpTab);
            mainTabs.Controls.Add(modelTab);
            mainTabs.Controls.Add(macroTab);
            mainTabs.Controls.Add(documentTab);
            mainTabs.Controls.Add(chartTab);
            mainTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            mainTabs.Location = new System.Drawing.Point(0, 49);
            mainTabs.Name = StringLookup.GetString(20540);
            mainTabs.SelectedIndex = 0;
            mainTabs.Size = new System.Drawing.Size(1095, 640);
            mainTabs.TabIndex = 0;
            mainTabs.Tag = StringLookup.GetString(5038);
            mainTabs.Selected += new System.Windows.Forms.TabControlEventHandler(OnTabSelected);
            mainTabs.Deselecting += new System.Windows.Forms.TabControlCancelEventHandler(OnTabSelecting);
            //
            // helpTab
            //
            helpTab.Controls.Add(helpBrowser);
            helpTab.Location = new System.Drawing.Point(4, 22);
            helpTab.Name = StringLookup.GetString(18708);
            helpTab.Padding = new System.Windows.Forms.Padding(3);
            helpTab.Size = new System.Drawing.Size(1087, 614);
            helpTab.TabIndex = 6;
            helpTab.Text = StringLookup.GetString(20564);
            helpTab.UseVisualStyleBackColor = true;
            helpTab.Enter += new System.EventHandler(OnHelpTabEnter);
            //
            // helpBrowser
            //
            helpBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            helpBrowser.Location = new System.Drawing.Point(3, 3);
            helpBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            helpBrowser.Name = StringLookup.GetString(20578);
            helpBrowser.ScriptErrorsSuppressed = true;
            helpBrowser.Size = new System.Drawing.Size(1081, 608);
            helpBrowser.TabIndex = 0;
            helpBrowser.Url = new System.Uri(StringLookup.GetString(20604), System.UriKind.Absolute);
            //
            // modelTab
            //
            modelTab.Controls.Add(diagramSplit);
            modelTab.Controls.Add(shapeToolBar);
            modelTab.Location = new System.Drawing.Point(4, 22);
            modelTab.Name = StringLookup.GetString(20666);
            modelTab.Padding = new System.Windows.Forms.Padding(3);
            modelTab.Size = new System.Drawing.Size(1087, 614);
            modelTab.TabIndex = 3;
            modelTab.Text = StringLookup.GetString(9588);
            modelTab.UseVisualStyleBackColor = true;
            //
            // diagramSplit
            //
            diagramSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            diagramSplit.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            diagramSplit.Location = new System.Drawing.Point(42, 3);
            diagramSplit.Name = StringLookup.GetString(20686);
            diagramSplit.Panel1.Controls.Add(mainSplitter);
            diagramSplit.Panel2.Controls.Add(workbookView);
            diagramSplit.Panel2.Controls.Add(columnScrollBar);
            diagramSplit.Size = new System.Drawing.Size(1042, 608);
            diagramSplit.SplitterDistance = 589;
            diagramSplit.TabIndex = 1;
            //
            // mainSplitter
            //
            mainSplitter.Dock = System.Windows.Forms.DockStyle.Fill;
            mainSplitter.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            mainSplitter.Location = new System.Drawing.Point(0, 0);
            mainSplitter.Name = StringLookup.GetString(20712);
            mainSplitter.Orientation = System.Windows.Forms.Orientation.Horizontal;
            mainSplitter.Panel1.Controls.Add(diagramView);
            mainSplitter.Panel2.Controls.Add(errorTextBox);
            mainSplitter.Size = new System.Drawing.Size(589, 608);
            mainSplitter.SplitterDistance = 487;
            mainSplitter.TabIndex = 1;
            //
            // diagramView
            //
            diagramView.AllowDrop = true;
            diagramView.Behavior = (MindFusion.Diagramming.Behavior)2;
            diagramView.Diagram = diagram;
            diagramView.Dock = System.Windows.Forms.DockStyle.Fill;
            diagramView.LicenseKey = null;
            diagramView.Location = new System.Drawing.Point(0, 0);
            diagramView.Name = StringLookup.GetString(20738);
            diagramView.Size = new System.Drawing.Size(589, 487);
            diagramView.TabIndex = 1;
            diagramView.TabStop = false;
            diagramView.Text = StringLookup.GetString(20774);
            diagramView.MouseClick += new System.Windows.Forms.MouseEventHandler(ShowCanvasContextMenu);
            //
            // diagram
            //
            diagram.AllowLinksRepeat = false;
            diagram.AllowSelfLoops = false;
            diagram.DynamicLinks = true;
            diagram.EnableShadowEffects = true;
            diagram.TouchThreshold = 0f;
            diagram.Clicked += new System.EventHandler<MindFusion.Diagramming.DiagramEventArgs>(OnDiagramEvent);
            diagram.DoubleClicked += new System.EventHandler<MindFusion.Diagramming.DiagramEventArgs>(ReturnToEditor);
            diagram.LinkClicked += new System.EventHandler<MindFusion.Diagramming.LinkEventArgs>(OnLinkChanged);
            diagram.LinkCreated += new System.EventHandler<MindFusion.Diagramming.LinkEventArgs>(OnLinkCreated);
            diagram.LinkCreating += new System.EventHandler<MindFusion.Diagramming.LinkValidationEventArgs>(OnLinkCreating);
            diagram.LinkDeleted += new System.EventHandler<MindFusion.Diagramming.LinkEventArgs>(DisconnectLinkedObjects);
            diagram.LinkDeselected += new System.EventHandler<MindFusion.Diagramming.LinkEventArgs>(DisableLinkMenu);
            diagram.LinkModified += new System.EventHandler<MindFusion.Diagramming.LinkEventArgs>(OnLinkMoved);
            diagram.LinkModifyCancelled += new System.EventHandler<MindFusion.Diagramming.LinkEventArgs>(OnLinkReattached);
            diagram.LinkSelected += new System.EventHandler<MindFusion.Diagramming.LinkEventArgs>(OnLinkSelected);
            diagram.LinkStartModifying += new System.EventHandler<MindFusion.Diagramming.LinkValidationEventArgs>(OnLinkValidated);
            diagram.NodeClicked += new System.EventHandler<MindFusion.Diagramming.NodeEventArgs>(ShowNodeContextMenu);
            diagram.NodeCreated += new System.EventHandler<MindFusion.Diagramming.NodeEventArgs>(CreateObjectNode);
            diagram.NodeDeleted += new System.EventHandler<MindFusion.Diagramming.NodeEventArgs>(DeleteObjectNode);
            diagram.NodeDeselected += new System.EventHandler<MindFusion.Diagramming.NodeEventArgs>(ClearNodeSelection);
            diagram.NodeDoubleClicked += new System.EventHandler<MindFusion.Diagramming.NodeEventArgs>(OnModelRefreshed);
            diagram.NodeSelected += new System.EventHandler<MindFusion.Diagramming.NodeEventArgs>(ShowNodeProperties);
            diagram.SelectionChanged += new System.EventHandler(HandleNoOp);
            //
            // errorTextBox
            //
            errorTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            errorTextBox.Font = new System.Drawing.Font(StringLookup.GetString(20802), 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
            errorTextBox.Location = new System.Drawing.Point(0, 0);
            errorTextBox.Name = StringLookup.GetString(20822);
            errorTextBox.Size = new System.Drawing.Size(589, 117);
            errorTextBox.TabIndex = 1;
            errorTextBox.Text = "";
            //
            // workbookView
            //
            workbookView.AllowChartExplorer = false;
            workbookView.AllowWorkbookDesigner = false;
            workbookView.AllowWorkbookExplorer = false;
            workbookView.Dock = System.Windows.Forms.DockStyle.Fill;
            workbookView.FormulaBar = null;
            workbookView.Location = new System.Drawing.Point(0, 0);
            workbookView.Name = StringLookup.GetString(20848);
            workbookView.Size = new System.Drawing.Size(449, 591);
            workbookView.TabIndex = 0;
            workbookView.WorkbookSetState = resources.GetString(StringLookup.GetString(20878));
            workbookView.ActiveTabChanged += new SpreadsheetGear.Windows.Forms.ActiveTabChangedEventHandler(OnActiveTabChanged);
            workbookView.ActiveTabChanging += new SpreadsheetGear.Windows.Forms.ActiveTabChangingEventHandler(OnActiveTabChanging);
            workbookView.CellBeginEdit += new SpreadsheetGear.Windows.Forms.CellBeginEditEventHandler(OnCellBeginEdit);
            workbookView.RangeChanged += new SpreadsheetGear.Windows.Forms.RangeChangedEventHandler(OnRangeChanged);
            workbookView.RangeSelectionChanged += new SpreadsheetGear.Windows.Forms.RangeSelectionChangedEventHandler(OnRangeSelectionChanged);
            workbookView.RangeSelectionChanging += new SpreadsheetGear.Windows.Forms.RangeSelectionChangingEventHandler(OnRangeSelectionChanging);
            workbookView.ScrollPositionChanged += new SpreadsheetGear.Windows.Forms.ScrollPositionChangedEventHandler(OnScrollPositionChanged);
            workbookView.ShowError += new SpreadsheetGear.Windows.Forms.ShowErrorEventHandler(OnShowError);
            workbookView.KeyDown += new System.Windows.Forms.KeyEventHandler(HandleGridKeyDown);
            workbookView.KeyPress += new System.Windows.Forms.KeyPressEventHandler(HandleListBoxKeyPress);
            workbookView.MouseUp += new System.Windows.Forms.MouseEventHandler(HandleCellClick);
            //
            // columnScrollBar
            //
            columnScrollBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            columnScrollBar.LargeChange = 1;
            columnScrollBar.Location = new System.Drawing.Point(0, 591);
            columnScrollBar.Maximum = 19;
            columnScrollBar.Name = StringLookup.GetString(20942);
            columnScrollBar.Size = new System.Drawing.Size(449, 17);
            columnScrollBar.TabIndex = 1;
            columnScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(OnColumnScroll);
            //
            // shapeToolBar
            //
            shapeToolBar.AllowDrag = true;
            shapeToolBar.ButtonImageSize = new System.Drawing.Size(32, 32);
            shapeToolBar.DefaultNodeSize = new System.Drawing.SizeF(25f, 25f);
            shapeToolBar.Dock = System.Windows.Forms.DockStyle.Left;
            shapeToolBar.DropDownArrows = true;
            shapeToolBar.Location = new System.Drawing.Point(3, 3);
            shapeToolBar.Name = StringLookup.GetString(20970);
            shapeToolBar.Shapes = new string[] {
                StringLookup.GetString(16802),
                StringLookup.GetString(17042),
                StringLookup.GetString(16950),
                StringLookup.GetString(16968),
                StringLookup.GetString(17028),
                StringLookup.GetString(16990),
                StringLookup.GetString(17008)};
            shapeToolBar.ShowToolTips = true;
            shapeToolBar.Size = new System.Drawing.Size(39, 608);
            shapeToolBar.TabIndex = 2;
            //
            // macroTab
            //
            macroTab.Controls.Add(codeSplitter);
            macroTab.Location = new System.Drawing.Point(4, 22);
            macroTab.Name = StringLookup.GetString(21000);
            macroTab.Padding = new System.Windows.Forms.Padding(3);
            macroTab.Size = new System.Drawing.Size(1087, 614);
            macroTab.TabIndex = 0;
            macroTab.Text = StringLookup.GetString(19046);
            macroTab.UseVisualStyleBackColor = true;
            //
            // codeSplitter
            //
            codeSplitter.Dock = System.Windows.Forms.DockStyle.Fill;
            codeSplitter.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            codeSplitter.Location = new System.Drawing.Point(3, 3);
            codeSplitter.Name = StringLookup.GetString(21020);
            codeSplitter.Orientation = System.Windows.Forms.Orientation.Horizontal;
            codeSplitter.Panel1.Controls.Add(codeEditor);
            codeSplitter.Panel2.Controls.Add(codeNotesBox);
            codeSplitter.Size = new System.Drawing.Size(1081, 608);
            codeSplitter.SplitterDistance = 487;
            codeSplitter.TabIndex = 1;
            //
            // codeEditor
            //
            codeEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            codeEditor.Document = codeDocument;
            codeEditor.LineNumberMarginVisible = true;
            codeEditor.Location = new System.Drawing.Point(0, 0);
            codeEditor.Name = StringLookup.GetString(21046);
            codeEditor.Size = new System.Drawing.Size(1081, 487);
            codeEditor.TabIndex = 1;
            //
            // codeNotesBox
            //
            codeNotesBox.Dock = System.Windows.Forms.DockStyle.Fill;
            codeNotesBox.Font = new System.Drawing.Font(StringLookup.GetString(20802), 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
            codeNotesBox.Location = new System.Drawing.Point(0, 0);
            codeNotesBox.Name = StringLookup.GetString(21084);
            codeNotesBox.Size = new System.Drawing.Size(1081, 117);
            codeNotesBox.TabIndex = 2;
            codeNotesBox.Text = "";
            //
            // documentTab
            //
            documentTab.Controls.Add(editorSplitter);
            documentTab.Location = new System.Drawing.Point(4, 22);
            documentTab.Name = StringLookup.GetString(21110);
            documentTab.Size = new System.Drawing.Size(1087, 614);
            documentTab.TabIndex = 5;
            documentTab.Text = StringLookup.GetString(19092);
            documentTab.UseVisualStyleBackColor = true;
            //
            // editorSplitter
            //
            editorSplitter.Dock = System.Windows.Forms.DockStyle.Fill;
            editorSplitter.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            editorSplitter.Location = new System.Drawing.Point(0, 0);
            editorSplitter.Name = StringLookup.GetString(21132);
            editorSplitter.Orientation = System.Windows.Forms.Orientation.Horizontal;
            editorSplitter.Panel1.Controls.Add(SecondSyntaxEditor);
            editorSplitter.Panel2.Controls.Add(secondNotesBox);
            editorSplitter.Size = new System.Drawing.Size(1087, 614);
            editorSplitter.SplitterDistance = 487;
            editorSplitter.TabIndex = 1;
            //
            // SecondSyntaxEditor
            //
            SecondSyntaxEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            SecondSyntaxEditor.Document = secondDocument;
            SecondSyntaxEditor.LineNumberMarginVisible = true;
            SecondSyntaxEditor.Location = new System.Drawing.Point(0, 0);
            SecondSyntaxEditor.Name = StringLookup.GetString(21160);
            SecondSyntaxEditor.Size = new System.Drawing.Size(1087, 487);
            SecondSyntaxEditor.TabIndex = 1;
            //
            // secondNotesBox
            //
            secondNotesBox.Dock = System.Windows.Forms.DockStyle.Fill;
            secondNotesBox.Font = new System.Drawing.Font(StringLookup.GetString(20802), 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
            secondNotesBox.Location = new System.Drawing.Point(0, 0);
            secondNotesBox.Name = StringLookup.GetString(21200);
            secondNotesBox.Size = new System.Drawing.Size(1087, 123);
            secondNotesBox.TabIndex = 3;
            secondNotesBox.Text = "";
            //
            // chartTab
            //
            chartTab.Controls.Add(chartMainSplitter);
            chartTab.Location = new System.Drawing.Point(4, 22);
            chartTab.Name = StringLookup.GetString(21228);
            chartTab.Size = new System.Drawing.Size(1087, 614);
            chartTab.TabIndex = 2;
            chartTab.Text = StringLookup.GetString(19060);
            chartTab.UseVisualStyleBackColor = true;
            //
            // chartMainSplitter
            //
            chartMainSplitter.Dock = System.Windows.Forms.DockStyle.Fill;
            chartMainSplitter.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            chartMainSplitter.Location = new System.Drawing.Point(0, 0);
            chartMainSplitter.Name = StringLookup.GetString(21252);
            chartMainSplitter.Panel1.Controls.Add(chartSplitter);
            chartMainSplitter.Panel2.BackColor = System.Drawing.SystemColors.ControlLight;
            chartMainSplitter.Panel2.Controls.Add(resultGroup);
            chartMainSplitter.Panel2.Controls.Add(parameterGroup);
            chartMainSplitter.Size = new System.Drawing.Size(1087, 614);
            chartMainSplitter.SplitterDistance = 548;
            chartMainSplitter.TabIndex = 1;
            //
            // chartSplitter
            //
            chartSplitter.Dock = System.Windows.Forms.DockStyle.Fill;
            chartSplitter.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            chartSplitter.Location = new System.Drawing.Point(0, 0);
            chartSplitter.Name = StringLookup.GetString(21278);
            chartSplitter.Orientation = System.Windows.Forms.Orientation.Horizontal;
            chartSplitter.Panel1.Controls.Add(chartWorkbookView);
            chartSplitter.Panel2.BackColor = System.Drawing.SystemColors.ControlLight;
            chartSplitter.Panel2.Controls.Add(plotRangeLabel);
            chartSplitter.Panel2.Controls.Add(plotXLabel);
            chartSplitter.Panel2.Controls.Add(plotXComboBox);
            chartSplitter.Panel2.Controls.Add(plotScrollBar);
            chartSplitter.Panel2.ClientSizeChanged += new System.EventHandler(OnPanelResize);
            chartSplitter.Size = new System.Drawing.Size(548, 614);
            chartSplitter.SplitterDistance = 566;
            chartSplitter.TabIndex = 3;
            //
            // chartWorkbookView
            //
            chartWorkbookView.Dock = System.Windows.Forms.DockStyle.Fill;
            chartWorkbookView.FormulaBar = null;
            chartWorkbookView.Location = new System.Drawing.Point(0, 0);
            chartWorkbookView.Name = StringLookup.GetString(21304);
            chartWorkbookView.Size = new System.Drawing.Size(548, 566);
            chartWorkbookView.TabIndex = 3;
            chartWorkbookView.WorkbookSetState = resources.GetString(StringLookup.GetString(21336));
            chartWorkbookView.ActiveTabChanged += new SpreadsheetGear.Windows.Forms.ActiveTabChangedEventHandler(OnActiveTabChangedReset);
            chartWorkbookView.KeyDown += new System.Windows.Forms.KeyEventHandler(OnNavigateSheetKeyDown);
            //
            // plotRangeLabel
            //
            plotRangeLabel.Location = new System.Drawing.Point(101, 13);
            plotRangeLabel.Name = StringLookup.GetString(21402);
            plotRangeLabel.Size = new System.Drawing.Size(32, 13);
            plotRangeLabel.TabIndex = 4;
            plotRangeLabel.Text = StringLookup.GetString(21428);
            //
            // plotXLabel
            //
            plotXLabel.AutoSize = true;
            plotXLabel.Location = new System.Drawing.Point(8, 13);
            plotXLabel.Name = StringLookup.GetString(21434);
            plotXLabel.Size = new System.Drawing.Size(32, 13);
            plotXLabel.TabIndex = 2;
            plotXLabel.Text = StringLookup.GetString(21452);
            //
            // plotXComboBox
            //
            plotXComboBox.CausesValidation = false;
            plotXComboBox.FormattingEnabled = true;
            plotXComboBox.Location = new System.Drawing.Point(46, 10);
            plotXComboBox.Name = StringLookup.GetString(21464);
            plotXComboBox.Size = new System.Drawing.Size(49, 21);
            plotXComboBox.TabIndex = 1;
            plotXComboBox.Text = StringLookup.GetString(5016);
            plotXComboBox.SelectedValueChanged += new System.EventHandler(UpdateScrollRange);
            plotXComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(OnEnterKeyDown);
            plotXComboBox.Leave += new System.EventHandler(OnPlotXChanged);
            //
            // plotScrollBar
            //
            plotScrollBar.LargeChange = 10000;
            plotScrollBar.Location = new System.Drawing.Point(136, 10);
            plotScrollBar.Maximum = 10000;
            plotScrollBar.Name = StringLookup.GetString(21482);
            plotScrollBar.Size = new System.Drawing.Size(400, 24);
            plotScrollBar.TabIndex = 0;
            plotScrollBar.ValueChanged += new System.EventHandler(OnAxisRangeChanged);
            //
            // resultGroup
            //
            resultGroup.Controls.Add(resultUnitLabel5);
            resultGroup.Controls.Add(resultUnitLabel4);
            resultGroup.Controls.Add(resultValueBox5);
            resultGroup.Controls.Add(resultValueBox4);
            resultGroup.Controls.Add(resultUnitLabel3);
            resultGroup.Controls.Add(resultValueBox3);
            resultGroup.Controls.Add(resultUnitLabel2);
            resultGroup.Controls.Add(resultValueBox2);
            resultGroup.Controls.Add(resultUnitCaption);
            resultGroup.Controls.Add(resultValueCaption);
            resultGroup.Controls.Add(resultUnitLabel1);
            resultGroup.Controls.Add(resultValueBox1);
            resultGroup.Controls.Add(resultSymbolBox5);
            resultGroup.Controls.Add(resultSymbolBox4);
            resultGroup.Controls.Add(resultSymbolBox3);
            resultGroup.Controls.Add(resultSymbolBox2);
            resultGroup.Controls.Add(resultSymbolCaption);
            resultGroup.Controls.Add(resultSymbolBox1);
            resultGroup.Location = new System.Drawing.Point(7, 12);
            resultGroup.Name = StringLookup.GetString(21498);
            resultGroup.Size = new System.Drawing.Size(520, 103);
            resultGroup.TabIndex = 54;
            resultGroup.TabStop = false;
            resultGroup.Text = StringLookup.GetString(16482);
            //
            // resultUnitLabel5
            //
            resultUnitLabel5.Location = new System.Drawing.Point(418, 78);
            resultUnitLabel5.Name = StringLookup.GetString(21520);
            resultUnitLabel5.Size = new System.Drawing.Size(84, 13);
            resultUnitLabel5.TabIndex = 77;
            resultUnitLabel5.Text = StringLookup.GetString(5828);
            //
            // resultUnitLabel4
            //
            resultUnitLabel4.Location = new System.Drawing.Point(331, 78);
            resultUnitLabel4.Name = StringLookup.GetString(21544);
            resultUnitLabel4.Size = new System.Drawing.Size(84, 13);
            resultUnitLabel4.TabIndex = 76;
            resultUnitLabel4.Text = StringLookup.GetString(5828);
            //
            // resultValueBox5
            //
            resultValueBox5.Location = new System.Drawing.Point(421, 46);
            resultValueBox5.Name = StringLookup.GetString(21568);
            resultValueBox5.ReadOnly = true;
            resultValueBox5.Size = new System.Drawing.Size(86, 20);
            resultValueBox5.TabIndex = 75;
            //
            // resultValueBox4
            //
            resultValueBox4.Location = new System.Drawing.Point(329, 46);
            resultValueBox4.Name = StringLookup.GetString(21592);
            resultValueBox4.ReadOnly = true;
            resultValueBox4.Size = new System.Drawing.Size(86, 20);
            resultValueBox4.TabIndex = 74;
            //
            // resultUnitLabel3
            //
            resultUnitLabel3.Location = new System.Drawing.Point(234, 78);
            resultUnitLabel3.Name = StringLookup.GetString(21616);
            resultUnitLabel3.Size = new System.Drawing.Size(84, 13);
            resultUnitLabel3.TabIndex = 73;
            resultUnitLabel3.Text = StringLookup.GetString(5828);
            //
            // resultValueBox3
            //
            resultValueBox3.Location = new System.Drawing.Point(237, 46);
            resultValueBox3.Name = StringLookup.GetString(21640);
            resultValueBox3.ReadOnly = true;
            resultValueBox3.Size = new System.Drawing.Size(86, 20);
            resultValueBox3.TabIndex = 72;
            //
            // resultUnitLabel2
            //
            resultUnitLabel2.Location = new System.Drawing.Point(147, 78);
            resultUnitLabel2.Name = StringLookup.GetString(21664);
            resultUnitLabel2.Size = new System.Drawing.Size(84, 13);
            resultUnitLabel2.TabIndex = 71;
            resultUnitLabel2.Text = StringLookup.GetString(5828);
            //
            // resultValueBox2
            //
            resultValueBox2.Location = new System.Drawing.Point(145, 46);
            resultValueBox2.Name = StringLookup.GetString(21688);
            resultValueBox2.ReadOnly = true;
            resultValueBox2.Size = new System.Drawing.Size(86, 20);
            resultValueBox2.TabIndex = 70;
            //
            // resultUnitCaption
            //
            resultUnitCaption.AutoSize = true;
            resultUnitCaption.Location = new System.Drawing.Point(8, 78);
            resultUnitCaption.Name = StringLookup.GetString(21712);
            resultUnitCaption.Size = new System.Drawing.Size(26, 13);
            resultUnitCaption.TabIndex = 69;
            resultUnitCaption.Text = StringLookup.GetString(5828);
            //
            // resultValueCaption
            //
            resultValueCaption.AutoSize = true;
            resultValueCaption.Location = new System.Drawing.Point(8, 49);
            resultValueCaption.Name = StringLookup.GetString(21736);
            resultValueCaption.Size = new System.Drawing.Size(34, 13);
            resultValueCaption.TabIndex = 68;
            resultValueCaption.Text = StringLookup.GetString(5706);
            //
            // resultUnitLabel1
            //
            resultUnitLabel1.Location = new System.Drawing.Point(55, 78);
            resultUnitLabel1.Name = StringLookup.GetString(21758);
            resultUnitLabel1.Size = new System.Drawing.Size(84, 13);
            resultUnitLabel1.TabIndex = 67;
            resultUnitLabel1.Text = StringLookup.GetString(5828);
            //
            // resultValueBox1
            //
            resultValueBox1.Location = new System.Drawing.Point(53, 46);
            resultValueBox1.Name = StringLookup.GetString(21782);
            resultValueBox1.ReadOnly = true;
            resultValueBox1.Size = new System.Drawing.Size(86, 20);
            resultValueBox1.TabIndex = 66;
            //
            // resultSymbolBox5
            //
            resultSymbolBox5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resultSymbolBox5.FormattingEnabled = true;
            resultSymbolBox5.Location = new System.Drawing.Point(421, 19);
            resultSymbolBox5.Name = StringLookup.GetString(21806);
            resultSymbolBox5.Size = new System.Drawing.Size(86, 21);
            resultSymbolBox5.TabIndex = 65;
            resultSymbolBox5.SelectedValueChanged += new System.EventHandler(OnOutputSymbolChanged);
            //
            // resultSymbolBox4
            //
            resultSymbolBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resultSymbolBox4.FormattingEnabled = true;
            resultSymbolBox4.Location = new System.Drawing.Point(329, 19);
            resultSymbolBox4.Name = StringLookup.GetString(21830);
            resultSymbolBox4.Size = new System.Drawing.Size(86, 21);
            resultSymbolBox4.TabIndex = 64;
            resultSymbolBox4.SelectedValueChanged += new System.EventHandler(OnOutputSymbolChanged);
            //
            // resultSymbolBox3
            //
            resultSymbolBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resultSymbolBox3.FormattingEnabled = true;
            resultSymbolBox3.Location = new System.Drawing.Point(237, 19);
            resultSymbolBox3.Name = StringLookup.GetString(21854);
            resultSymbolBox3.Size = new System.Drawing.Size(86, 21);
            resultSymbolBox3.TabIndex = 63;
            resultSymbolBox3.SelectedValueChanged += new System.EventHandler(OnOutputSymbolChanged);
            //
            // resultSymbolBox2
            //
            resultSymbolBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resultSymbolBox2.FormattingEnabled = true;
            resultSymbolBox2.Location = new System.Drawing.Point(145, 19);
            resultSymbolBox2.Name = StringLookup.GetString(21878);
            resultSymbolBox2.Size = new System.Drawing.Size(86, 21);
            resultSymbolBox2.TabIndex = 62;
            resultSymbolBox2.SelectedValueChanged += new System.EventHandler(OnOutputSymbolChanged);
            //
            // resultSymbolCaption
            //
            resultSymbolCaption.AutoSize = true;
            resultSymbolCaption.Location = new System.Drawing.Point(8, 22);
            resultSymbolCaption.Name = StringLookup.GetString(21902);
            resultSymbolCaption.Size = new System.Drawing.Size(41, 13);
            resultSymbolCaption.TabIndex = 61;
            resultSymbolCaption.Text = StringLookup.GetString(21924);
            //
            // resultSymbolBox1
            //
            resultSymbolBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resultSymbolBox1.FormattingEnabled = true;
            resultSymbolBox1.Location = new System.Drawing.Point(53, 19);
            resultSymbolBox1.Name = StringLookup.GetString(21940);
            resultSymbolBox1.Size = new System.Drawing.Size(86, 21);
            resultSymbolBox1.TabIndex = 60;
            resultSymbolBox1.SelectedValueChanged += new System.EventHandler(OnOutputSymbolChanged);
            //
            // parameterGroup
            //
            parameterGroup.Controls.Add(eventUpDown5);
            parameterGroup.Controls.Add(eventUpDown4);
            parameterGroup.Controls.Add(eventUpDown3);
            parameterGroup.Controls.Add(eventLabel5);
            parameterGroup.Controls.Add(eventLabel4);
            parameterGroup.Controls.Add(eventLabel3);
            parameterGroup.Controls.Add(eventLabel2);
            parameterGroup.Controls.Add(eventUpDown2);
            parameterGroup.Controls.Add(eventLabel1);
            parameterGroup.Controls.Add(eventUpDown1);
            parameterGroup.Controls.Add(logLabel5);
            parameterGroup.Controls.Add(logLabel4);
            parameterGroup.Controls.Add(logLabel3);
            parameterGroup.Controls.Add(logLabel2);
            parameterGroup.Controls.Add(logCheckBox5);
            parameterGroup.Controls.Add(logCheckBox4);
            parameterGroup.Controls.Add(paramUnitLabel5);
            parameterGroup.Controls.Add(paramUnitLabel4);
            parameterGroup.Controls.Add(maxBox5);
            parameterGroup.Controls.Add(minBox5);
            parameterGroup.Controls.Add(valueBox5);
            parameterGroup.Controls.Add(maxBox4);
            parameterGroup.Controls.Add(minBox4);
            parameterGroup.Controls.Add(valueBox4);
            parameterGroup.Controls.Add(paramUnitLabel3);
            parameterGroup.Controls.Add(logCheckBox3);
            parameterGroup.Controls.Add(maxBox3);
            parameterGroup.Controls.Add(minBox3);
            parameterGroup.Controls.Add(valueBox3);
            parameterGroup.Controls.Add(minBox2);
            parameterGroup.Controls.Add(maxBox2);
            parameterGroup.Controls.Add(logCheckBox2);
            parameterGroup.Controls.Add(paramUnitLabel2);
            parameterGroup.Controls.Add(valueBox2);
            parameterGroup.Controls.Add(sliderTrack5);
            parameterGroup.Controls.Add(sliderTrack4);
            parameterGroup.Controls.Add(sliderTrack3);
            parameterGroup.Controls.Add(sliderTrack2);
            parameterGroup.Controls.Add(minCaption);
            parameterGroup.Controls.Add(maxCaption);
            parameterGroup.Controls.Add(logLabel1);
            parameterGroup.Controls.Add(logCheckBox1);
            parameterGroup.Controls.Add(paramUnitCaption);
            parameterGroup.Controls.Add(valueCaption);
            parameterGroup.Controls.Add(maxBox1);
            parameterGroup.Controls.Add(minBox1);
            parameterGroup.Controls.Add(paramUnitLabel1);
            parameterGroup.Controls.Add(sliderTrack1);
            parameterGroup.Controls.Add(valueBox1);
            parameterGroup.Controls.Add(sliderSymbolBox5);
            parameterGroup.Controls.Add(sliderSymbolBox4);
            parameterGroup.Controls.Add(sliderSymbolBox3);
            parameterGroup.Controls.Add(sliderSymbolBox2);
            parameterGroup.Controls.Add(sliderSymbolCaption);
            parameterGroup.Controls.Add(sliderSymbolBox1);
            parameterGroup.Location = new System.Drawing.Point(7, 130);
            parameterGroup.Name = StringLookup.GetString(21964);
            parameterGroup.Size = new System.Drawing.Size(520, 471);
            parameterGroup.TabIndex = 53;
            parameterGroup.TabStop = false;
            parameterGroup.Text = StringLookup.GetString(16468);
            //
            // eventUpDown5
            //
            eventUpDown5.Location = new System.Drawing.Point(461, 159);
            eventUpDown5.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            eventUpDown5.Name = StringLookup.GetString(21984);
            eventUpDown5.ReadOnly = true;
            eventUpDown5.Size = new System.Drawing.Size(32, 20);
            eventUpDown5.TabIndex = 75;
            eventUpDown5.Value = new decimal(new int[] { 1, 0, 0, 0 });
            eventUpDown5.Visible = false;
            eventUpDown5.ValueChanged += new System.EventHandler(OnSliderEventChanged);
            //
            // eventUpDown4
            //
            eventUpDown4.Location = new System.Drawing.Point(369, 159);
            eventUpDown4.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            eventUpDown4.Name = StringLookup.GetString(22002);
            eventUpDown4.ReadOnly = true;
            eventUpDown4.Size = new System.Drawing.Size(32, 20);
            eventUpDown4.TabIndex = 74;
            eventUpDown4.Value = new decimal(new int[] { 1, 0, 0, 0 });
            eventUpDown4.Visible = false;
            eventUpDown4.ValueChanged += new System.EventHandler(OnSliderEventChanged);
            //
            // eventUpDown3
            //
            eventUpDown3.Location = new System.Drawing.Point(278, 159);
            eventUpDown3.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            eventUpDown3.Name = StringLookup.GetString(22020);
            eventUpDown3.ReadOnly = true;
            eventUpDown3.Size = new System.Drawing.Size(32, 20);
            eventUpDown3.TabIndex = 73;
            eventUpDown3.Value = new decimal(new int[] { 1, 0, 0, 0 });
            eventUpDown3.Visible = false;
            eventUpDown3.ValueChanged += new System.EventHandler(OnSliderEventChanged);
            //
            // eventLabel5
            //
            eventLabel5.AutoSize = true;
            eventLabel5.Location = new System.Drawing.Point(458, 143);
            eventLabel5.Name = StringLookup.GetString(22038);
            eventLabel5.Size = new System.Drawing.Size(35, 13);
            eventLabel5.TabIndex = 72;
            eventLabel5.Text = StringLookup.GetString(13314);
            eventLabel5.Visible = false;
            //
            // eventLabel4
            //
            eventLabel4.AutoSize = true;
            eventLabel4.Location = new System.Drawing.Point(366, 143);
            eventLabel4.Name = StringLookup.GetString(22056);
            eventLabel4.Size = new System.Drawing.Size(35, 13);
            eventLabel4.TabIndex = 71;
            eventLabel4.Text = StringLookup.GetString(13314);
            eventLabel4.Visible = false;
            //
            // eventLabel3
            //
            eventLabel3.AutoSize = true;
            eventLabel3.Location = new System.Drawing.Point(275, 143);
            eventLabel3.Name = StringLookup.GetString(22074);
            eventLabel3.Size = new System.Drawing.Size(35, 13);
            eventLabel3.TabIndex = 70;
            eventLabel3.Text = StringLookup.GetString(13314);
            eventLabel3.Visible = false;
            //
            // eventLabel2
            //
            eventLabel2.AutoSize = true;
            eventLabel2.Location = new System.Drawing.Point(184, 143);
            eventLabel2.Name = StringLookup.GetString(22092);
            eventLabel2.Size = new System.Drawing.Size(35, 13);
            eventLabel2.TabIndex = 69;
            eventLabel2.Text = StringLookup.GetString(13314);
            eventLabel2.Visible = false;
            //
            // eventUpDown2
            //
            eventUpDown2.Location = new System.Drawing.Point(187, 159);
            eventUpDown2.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            eventUpDown2.Name = StringLookup.GetString(22110);
            eventUpDown2.ReadOnly = true;
            eventUpDown2.Size = new System.Drawing.Size(32, 20);
            eventUpDown2.TabIndex = 68;
            eventUpDown2.Value = new decimal(new int[] { 1, 0, 0, 0 });
            eventUpDown2.Visible = false;
            eventUpDown2.ValueChanged += new System.EventHandler(OnSliderEventChanged);
            //
            // eventLabel1
            //
            eventLabel1.AutoSize = true;
            eventLabel1.Location = new System.Drawing.Point(94, 143);
            eventLabel1.Name = StringLookup.GetString(22128);
            eventLabel1.Size = new System.Drawing.Size(35, 13);
            eventLabel1.TabIndex = 67;
            eventLabel1.Text = StringLookup.GetString(13314);
            eventLabel1.Visible = false;
            //
            // eventUpDown1
            //
            eventUpDown1.Location = new System.Drawing.Point(97, 159);
            eventUpDown1.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            eventUpDown1.Name = StringLookup.GetString(22146);
            eventUpDown1.ReadOnly = true;
            eventUpDown1.Size = new System.Drawing.Size(32, 20);
            eventUpDown1.TabIndex = 66;
            eventUpDown1.Value = new decimal(new int[] { 1, 0, 0, 0 });
            eventUpDown1.Visible = false;
            eventUpDown1.ValueChanged += new System.EventHandler(OnSliderEventChanged);
            //
            // logLabel5
            //
            logLabel5.AutoSize = true;
            logLabel5.Location = new System.Drawing.Point(458, 197);
            logLabel5.Name = StringLookup.GetString(22164);
            logLabel5.Size = new System.Drawing.Size(25, 13);
            logLabel5.TabIndex = 65;
            logLabel5.Text = StringLookup.GetString(19022);
            //
            // logLabel4
            //
            logLabel4.AutoSize = true;
            logLabel4.Location = new System.Drawing.Point(366, 197);
            logLabel4.Name = StringLookup.GetString(22182);
            logLabel4.Size = new System.Drawing.Size(25, 13);
            logLabel4.TabIndex = 64;
            logLabel4.Text = StringLookup.GetString(19022);
            //
            // logLabel3
            //
            logLabel3.AutoSize = true;
            logLabel3.Location = new System.Drawing.Point(275, 197);
            logLabel3.Name = StringLookup.GetString(22200);
            logLabel3.Size = new System.Drawing.Size(25, 13);
            logLabel3.TabIndex = 63;
            logLabel3.Text = StringLookup.GetString(19022);
            //
            // logLabel2
            //
            logLabel2.AutoSize = true;
            logLabel2.Location = new System.Drawing.Point(184, 197);
            logLabel2.Name = StringLookup.GetString(22218);
            logLabel2.Size = new System.Drawing.Size(25, 13);
            logLabel2.TabIndex = 62;
            logLabel2.Text = StringLookup.GetString(19022);
            //
            // logCheckBox5
            //
            logCheckBox5.AutoSize = true;
            logCheckBox5.Location = new System.Drawing.Point(461, 213);
            logCheckBox5.Name = StringLookup.GetString(22236);
            logCheckBox5.Size = new System.Drawing.Size(15, 14);
            logCheckBox5.TabIndex = 61;
            logCheckBox5.UseVisualStyleBackColor = true;
            logCheckBox5.CheckedChanged += new System.EventHandler(OnLogCheckChanged);
            //
            // logCheckBox4
            //
            logCheckBox4.AutoSize = true;
            logCheckBox4.Location = new System.Drawing.Point(369, 213);
            logCheckBox4.Name = StringLookup.GetString(22254);
            logCheckBox4.Size = new System.Drawing.Size(15, 14);
            logCheckBox4.TabIndex = 60;
            logCheckBox4.UseVisualStyleBackColor = true;
            logCheckBox4.CheckedChanged += new System.EventHandler(OnLogCheckChanged);
            //
            // paramUnitLabel5
            //
            paramUnitLabel5.Location = new System.Drawing.Point(418, 78);
            paramUnitLabel5.Name = StringLookup.GetString(22272);
            paramUnitLabel5.Size = new System.Drawing.Size(84, 13);
            paramUnitLabel5.TabIndex = 59;
            paramUnitLabel5.Text = StringLookup.GetString(5828);
            //
            // paramUnitLabel4
            //
            paramUnitLabel4.Location = new System.Drawing.Point(331, 78);
            paramUnitLabel4.Name = StringLookup.GetString(22290);
            paramUnitLabel4.Size = new System.Drawing.Size(84, 13);
            paramUnitLabel4.TabIndex = 58;
            paramUnitLabel4.Text = StringLookup.GetString(5828);
            //
            // maxBox5
            //
            maxBox5.Location = new System.Drawing.Point(421, 104);
            maxBox5.Name = StringLookup.GetString(22308);
            maxBox5.Size = new System.Drawing.Size(86, 20);
            maxBox5.TabIndex = 57;
            maxBox5.KeyDown += new System.Windows.Forms.KeyEventHandler(OnSliderTextKeyDown);
            maxBox5.Leave += new System.EventHandler(OnSliderTextLeave);
            //
            // minBox5
            //
            minBox5.Location = new System.Drawing.Point(421, 436);
            minBox5.Name = StringLookup.GetString(22326);
            minBox5.Size = new System.Drawing.Size(86, 20);
            minBox5.TabIndex = 56;
            minBox5.Enter += new System.EventHandler(EmptyHandler);
            minBox5.KeyDown += new System.Windows.Forms.KeyEventHandler(OnSliderTextKeyDown);
            minBox5.Leave += new System.EventHandler(OnSliderTextLeave);
            //
            // valueBox5
            //
            valueBox5.Location = new System.Drawing.Point(421, 46);
            valueBox5.Name = StringLookup.GetString(22344);
            valueBox5.Size = new System.Drawing.Size(86, 20);
            valueBox5.TabIndex = 55;
            valueBox5.KeyDown += new System.Windows.Forms.KeyEventHandler(OnSliderTextKeyDown);
            valueBox5.Leave += new System.EventHandler(OnSliderTextLeave);
            //
            // maxBox4
            //
            maxBox4.Location = new System.Drawing.Point(329, 104);
            maxBox4.Name = StringLookup.GetString(22362);
            maxBox4.Size = new System.Drawing.Size(86, 20);
            maxBox4.TabIndex = 54;
            maxBox4.KeyDown += new System.Windows.Forms.KeyEventHandler(OnSliderTextKeyDown);
            maxBox4.Leave += new System.EventHandler(OnSliderTextLeave);
            //
            // minBox4
            //
            minBox4.Location = new System.Drawing.Point(327, 436);
            minBox4.Name = StringLookup.GetString(22380);
            minBox4.Size = new System.Drawing.Size(88, 20);
            minBox4.TabIndex = 53;
            minBox4.KeyDown += new System.Windows.Forms.KeyEventHandler(OnSliderTextKeyDown);
            minBox4.Leave += new System.EventHandler(OnSliderTextLeave);
            //
            // valueBox4
            //
            valueBox4.Location = new System.Drawing.Point(329, 46);
            valueBox4.Name = StringLookup.GetString(22398);
            valueBox4.Size = new System.Drawing.Size(86, 20);
            valueBox4.TabIndex = 52;
            valueBox4.KeyDown += new System.Windows.Forms.KeyEventHandler(OnSliderTextKeyDown);
            valueBox4.Leave += new System.EventHandler(OnSliderTextLeave);
            //
            // paramUnitLabel3
            //
            paramUnitLabel3.Location = new System.Drawing.Point(234, 78);
            paramUnitLabel3.Name = StringLookup.GetString(22416);
            paramUnitLabel3.Size = new System.Drawing.Size(84, 13);
            paramUnitLabel3.TabIndex = 51;
            paramUnitLabel3.Text = StringLookup.GetString(5828);
            //
            // logCheckBox3
            //
            logCheckBox3.AutoSize = true;
            logCheckBox3.Location = new System.Drawing.Point(278, 213);
            logCheckBox3.Name = StringLookup.GetString(22434);
            logCheckBox3.Size = new System.Drawing.Size(15, 14);
            logCheckBox3.TabIndex = 50;
            logCheckBox3.UseVisualStyleBackColor = true;
            logCheckBox3.CheckedChanged += new System.EventHandler(OnLogCheckChanged);
            //
            // maxBox3
            //
            maxBox3.Location = new System.Drawing.Point(237, 104);
            maxBox3.Name = StringLookup.GetString(22452);
            maxBox3.Size = new System.Drawing.Size(86, 20);
            maxBox3.TabIndex = 49;
            maxBox3.KeyDown += new System.Windows.Forms.KeyEventHandler(OnSliderTextKeyDown);
            maxBox3.Leave += new System.EventHandler(OnSliderTextLeave);
            //
            // minBox3
            //
            minBox3.Location = new System.Drawing.Point(235, 436);
            minBox3.Name = StringLookup.GetString(22470);
            minBox3.Size = new System.Drawing.Size(86, 20);
            minBox3.TabIndex = 48;
            minBox3.KeyDown += new System.Windows.Forms.KeyEventHandler(OnSliderTextKeyDown);
            minBox3.Leave += new System.EventHandler(OnSliderTextLeave);
            //
            // valueBox3
            //
            valueBox3.Location = new System.Drawing.Point(237, 46);
            valueBox3.Name = StringLookup.GetString(22488);
            valueBox3.Size = new System.Drawing.Size(86, 20);
            valueBox3.TabIndex = 47;
            valueBox3.KeyDown += new System.Windows.Forms.KeyEventHandler(OnSliderTextKeyDown);
            valueBox3.Leave += new System.EventHandler(OnSliderTextLeave);
            //
            // minBox2
            //
            minBox2.Location = new System.Drawing.Point(145, 436);
            minBox2.Name = StringLookup.GetString(22506);
            minBox2.Size = new System.Drawing.Size(84, 20);
            minBox2.TabIndex = 46;
            minBox2.KeyDown += new System.Windows.Forms.KeyEventHandler(OnSliderTextKeyDown);
            minBox2.Leave += new System.EventHandler(OnSliderTextLeave);
            //
            // maxBox2
            //
            maxBox2.Location = new System.Drawing.Point(145, 104);
            maxBox2.Name = StringLookup.GetString(22524);
            maxBox2.Size = new System.Drawing.Size(86, 20);
            maxBox2.TabIndex = 45;
            maxBox2.KeyDown += new System.Windows.Forms.KeyEventHandler(OnSliderTextKeyDown);
            maxBox2.Leave += new System.EventHandler(OnSliderTextLeave);
            //
            // logCheckBox2
            //
            logCheckBox2.AutoSize = true;
            logCheckBox2.Location = new System.Drawing.Point(187, 213);
            logCheckBox2.Name = StringLookup.GetString(22542);
            logCheckBox2.Size = new System.Drawing.Size(15, 14);
            logCheckBox2.TabIndex = 44;
            logCheckBox2.UseVisualStyleBackColor = true;
            logCheckBox2.CheckedChanged += new System.EventHandler(OnLogCheckChanged);
            //
            // paramUnitLabel2
            //
            paramUnitLabel2.Location = new System.Drawing.Point(147, 78);
            paramUnitLabel2.Name = StringLookup.GetString(22560);
            paramUnitLabel2.Size = new System.Drawing.Size(84, 13);
            paramUnitLabel2.TabIndex = 39;
            paramUnitLabel2.Text = StringLookup.GetString(5828);
            //
            // valueBox2
            //
            valueBox2.Location = new System.Drawing.Point(145, 46);
            valueBox2.Name = StringLookup.GetString(22578);
            valueBox2.Size = new System.Drawing.Size(86, 20);
            valueBox2.TabIndex = 38;
            valueBox2.KeyDown += new System.Windows.Forms.KeyEventHandler(OnSliderTextKeyDown);
            valueBox2.Leave += new System.EventHandler(OnSliderTextLeave);
            //
            // sliderTrack5
            //
            sliderTrack5.BackColor = System.Drawing.SystemColors.ControlLight;
            sliderTrack5.LargeChange = 1;
            sliderTrack5.Location = new System.Drawing.Point(421, 130);
            sliderTrack5.Maximum = 100;
            sliderTrack5.Name = StringLookup.GetString(22596);
            sliderTrack5.Orientation = System.Windows.Forms.Orientation.Vertical;
            sliderTrack5.Size = new System.Drawing.Size(45, 300);
            sliderTrack5.TabIndex = 37;
            sliderTrack5.TickStyle = System.Windows.Forms.TickStyle.Both;
            sliderTrack5.ValueChanged += new System.EventHandler(OnSliderTrackScroll);
            sliderTrack5.MouseUp += new System.Windows.Forms.MouseEventHandler(OnSliderTrackMouseUp);
            //
            // sliderTrack4
            //
            sliderTrack4.BackColor = System.Drawing.SystemColors.ControlLight;
            sliderTrack4.LargeChange = 1;
            sliderTrack4.Location = new System.Drawing.Point(329, 130);
            sliderTrack4.Maximum = 100;
            sliderTrack4.Name = StringLookup.GetString(22614);
            sliderTrack4.Orientation = System.Windows.Forms.Orientation.Vertical;
            sliderTrack4.Size = new System.Drawing.Size(45, 300);
            sliderTrack4.TabIndex = 36;
            sliderTrack4.TickStyle = System.Windows.Forms.TickStyle.Both;
            sliderTrack4.ValueChanged += new System.EventHandler(OnSliderTrackScroll);
            sliderTrack4.MouseUp += new System.Windows.Forms.MouseEventHandler(OnSliderTrackMouseUp);
            //
            // sliderTrack3
            //
            sliderTrack3.BackColor = System.Drawing.SystemColors.ControlLight;
            sliderTrack3.LargeChange = 1;
            sliderTrack3.Location = new System.Drawing.Point(237, 130);
            sliderTrack3.Maximum = 100;
            sliderTrack3.Name = StringLookup.GetString(22632);
            sliderTrack3.Orientation = System.Windows.Forms.Orientation.Vertical;
            sliderTrack3.Size = new System.Drawing.Size(45, 300);
            sliderTrack3.TabIndex = 35;
            sliderTrack3.TickStyle = System.Windows.Forms.TickStyle.Both;
            sliderTrack3.ValueChanged += new System.EventHandler(OnSliderTrackScroll);
            sliderTrack3.MouseUp += new System.Windows.Forms.MouseEventHandler(OnSliderTrackMouseUp);
            //
            // sliderTrack2
            //
            sliderTrack2.BackColor = System.Drawing.SystemColors.ControlLight;
            sliderTrack2.LargeChange = 1;
            sliderTrack2.Location = new System.Drawing.Point(145, 130);
            sliderTrack2.Maximum = 100;
            sliderTrack2.Name = StringLookup.GetString(22650);
            sliderTrack2.Orientation = System.Windows.Forms.Orientation.Vertical;
            sliderTrack2.Size = new System.Drawing.Size(45, 300);
            sliderTrack2.TabIndex = 34;
            sliderTrack2.TickStyle = System.Windows.Forms.TickStyle.Both;
            sliderTrack2.ValueChanged += new System.EventHandler(OnSliderTrackScroll);
            sliderTrack2.MouseUp += new System.Windows.Forms.MouseEventHandler(OnSliderTrackMouseUp);
            //
            // minCaption
            //
            minCaption.AutoSize = true;
            minCaption.Location = new System.Drawing.Point(8, 439);
            minCaption.Name = StringLookup.GetString(22668);
            minCaption.Size = new System.Drawing.Size(24, 13);
            minCaption.TabIndex = 33;
            minCaption.Text = StringLookup.GetString(22684);
            //
            // maxCaption
            //
            maxCaption.AutoSize = true;
            maxCaption.Location = new System.Drawing.Point(7, 107);
            maxCaption.Name = StringLookup.GetString(22694);
            maxCaption.Size = new System.Drawing.Size(27, 13);
            maxCaption.TabIndex = 32;
            maxCaption.Text = StringLookup.GetString(22710);
            //
            // logLabel1
            //
            logLabel1.AutoSize = true;
            logLabel1.Location = new System.Drawing.Point(94, 197);
            logLabel1.Name = StringLookup.GetString(22720);
            logLabel1.Size = new System.Drawing.Size(25, 13);
            logLabel1.TabIndex = 31;
            logLabel1.Text = StringLookup.GetString(19022);
            //
            // logCheckBox1
            //
            logCheckBox1.AutoSize = true;
            logCheckBox1.Location = new System.Drawing.Point(97, 213);
            logCheckBox1.Name = StringLookup.GetString(22738);
            logCheckBox1.Size = new System.Drawing.Size(15, 14);
            logCheckBox1.TabIndex = 30;
            logCheckBox1.UseVisualStyleBackColor = true;
            logCheckBox1.CheckedChanged += new System.EventHandler(OnLogCheckChanged);
            //
            // paramUnitCaption
            //
            paramUnitCaption.AutoSize = true;
            paramUnitCaption.Location = new System.Drawing.Point(8, 78);
            paramUnitCaption.Name = StringLookup.GetString(22756);
            paramUnitCaption.Size = new System.Drawing.Size(26, 13);
            paramUnitCaption.TabIndex = 23;
            paramUnitCaption.Text = StringLookup.GetString(5828);
            //
            // valueCaption
            //
            valueCaption.AutoSize = true;
            valueCaption.Location = new System.Drawing.Point(8, 49);
            valueCaption.Name = StringLookup.GetString(22774);
            valueCaption.Size = new System.Drawing.Size(34, 13);
            valueCaption.TabIndex = 22;
            valueCaption.Text = StringLookup.GetString(5706);
            //
            // maxBox1
            //
            maxBox1.Location = new System.Drawing.Point(53, 104);
            maxBox1.Name = StringLookup.GetString(22790);
            maxBox1.Size = new System.Drawing.Size(86, 20);
            maxBox1.TabIndex = 21;
            maxBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(OnSliderTextKeyDown);
            maxBox1.Leave += new System.EventHandler(OnSliderTextLeave);
            //
            // minBox1
            //
            minBox1.Location = new System.Drawing.Point(53, 436);
            minBox1.Name = StringLookup.GetString(22808);
            minBox1.Size = new System.Drawing.Size(86, 20);
            minBox1.TabIndex = 20;
            minBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(OnSliderTextKeyDown);
            minBox1.Leave += new System.EventHandler(OnSliderTextLeave);
            //
            // paramUnitLabel1
            //
            paramUnitLabel1.Location = new System.Drawing.Point(55, 78);
            paramUnitLabel1.Name = StringLookup.GetString(22826);
            paramUnitLabel1.Size = new System.Drawing.Size(84, 13);
            paramUnitLabel1.TabIndex = 19;
            paramUnitLabel1.Text = StringLookup.GetString(5828);
            //
            // sliderTrack1
            //
            sliderTrack1.BackColor = System.Drawing.SystemColors.ControlLight;
            sliderTrack1.LargeChange = 1;
            sliderTrack1.Location = new System.Drawing.Point(53, 130);
            sliderTrack1.Maximum = 100;
            sliderTrack1.Name = StringLookup.GetString(22844);
            sliderTrack1.Orientation = System.Windows.Forms.Orientation.Vertical;
            sliderTrack1.Size = new System.Drawing.Size(45, 300);
            sliderTrack1.TabIndex = 18;
            sliderTrack1.TickStyle = System.Windows.Forms.TickStyle.Both;
            sliderTrack1.ValueChanged += new System.EventHandler(OnSliderTrackScroll);
            sliderTrack1.MouseUp += new System.Windows.Forms.MouseEventHandler(OnSliderTrackMouseUp);
            //
            // valueBox1
            //
            valueBox1.Location = new System.Drawing.Point(53, 46);
            valueBox1.Name = StringLookup.GetString(22862);
            valueBox1.Size = new System.Drawing.Size(86, 20);
            valueBox1.TabIndex = 17;
            valueBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(OnSliderTextKeyDown);
            valueBox1.Leave += new System.EventHandler(OnSliderTextLeave);
            //
            // sliderSymbolBox5
            //
            sliderSymbolBox5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            sliderSymbolBox5.FormattingEnabled = true;
            sliderSymbolBox5.Location = new System.Drawing.Point(421, 19);
            sliderSymbolBox5.Name = StringLookup.GetString(22880);
            sliderSymbolBox5.Size = new System.Drawing.Size(86, 21);
            sliderSymbolBox5.TabIndex = 16;
            sliderSymbolBox5.SelectedValueChanged += new System.EventHandler(OnSliderSymbolChanged);
            //
            // sliderSymbolBox4
            //
            sliderSymbolBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            sliderSymbolBox4.FormattingEnabled = true;
            sliderSymbolBox4.Location = new System.Drawing.Point(329, 19);
            sliderSymbolBox4.Name = StringLookup.GetString(22898);
            sliderSymbolBox4.Size = new System.Drawing.Size(86, 21);
            sliderSymbolBox4.TabIndex = 15;
            sliderSymbolBox4.SelectedValueChanged += new System.EventHandler(OnSliderSymbolChanged);
            //
            // sliderSymbolBox3
            //
            sliderSymbolBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            sliderSymbolBox3.FormattingEnabled = true;
            sliderSymbolBox3.Location = new System.Drawing.Point(237, 19);
            sliderSymbolBox3.Name = StringLookup.GetString(22916);
            sliderSymbolBox3.Size = new System.Drawing.Size(86, 21);
            sliderSymbolBox3.TabIndex = 14;
            sliderSymbolBox3.SelectedValueChanged += new System.EventHandler(OnSliderSymbolChanged);
            //
            // sliderSymbolBox2
            //
            sliderSymbolBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            sliderSymbolBox2.FormattingEnabled = true;
            sliderSymbolBox2.Location = new System.Drawing.Point(145, 19);
            sliderSymbolBox2.Name = StringLookup.GetString(22934);
            sliderSymbolBox2.Size = new System.Drawing.Size(86, 21);
            sliderSymbolBox2.TabIndex = 13;
            sliderSymbolBox2.SelectedValueChanged += new System.EventHandler(OnSliderSymbolChanged);
            //
            // sliderSymbolCaption
            //
            sliderSymbolCaption.AutoSize = true;
            sliderSymbolCaption.Location = new System.Drawing.Point(8, 22);
            sliderSymbolCaption.Name = StringLookup.GetString(22952);
            sliderSymbolCaption.Size = new System.Drawing.Size(41, 13);
            sliderSymbolCaption.TabIndex = 12;
            sliderSymbolCaption.Text = StringLookup.GetString(21924);
            //
            // sliderSymbolBox1
            //
            sliderSymbolBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            sliderSymbolBox1.FormattingEnabled = true;
            sliderSymbolBox1.Location = new System.Drawing.Point(53, 19);
            sliderSymbolBox1.Name = StringLookup.GetString(22968);
            sliderSymbolBox1.Size = new System.Drawing.Size(86, 21);
            sliderSymbolBox1.TabIndex = 11;
            sliderSymbolBox1.SelectedValueChanged += new System.EventHandler(OnSliderSymbolChanged);
            //
            // mainMenu
            //
            mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                fileMenu, openMenuItem, menu3, macroMenu, documentMenu, menu6});
            mainMenu.Location = new System.Drawing.Point(0, 0);
            mainMenu.Name = StringLookup.GetString(22986);
            mainMenu.Size = new System.Drawing.Size(1095, 24);
            mainMenu.TabIndex = 1;
            mainMenu.Text = StringLookup.GetString(22986);
            mainMenu.MenuActivate += new System.EventHandler(OnActiveControlChanged);
            //
            // fileMenu
            //
            fileMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                fileSubMenu1, fileSubMenu2, fileSubMenu3, fileSeparator1, fileMenuItem4, fileSeparator2,
                fileSubMenu5, fileSeparator3, fileSubMenu6, fileSubMenu7, fileSeparator4, fileSubMenu8,
                fileSeparator5, fileMenuItem9, fileSeparator6, fileSubMenu10, fileSeparator7,
                fileMenuItem11, fileMenuItem12});
            fileMenu.Name = StringLookup.GetString(23008);
            fileMenu.Size = new System.Drawing.Size(37, 20);
            fileMenu.Text = StringLookup.GetString(19108);
            //
            // fileSubMenu1
            //
            fileSubMenu1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                fileSubMenu1Model, fileSubMenu1Macro, fileSubMenu1Document});
            fileSubMenu1.Name = StringLookup.GetString(23026);
            fileSubMenu1.Size = new System.Drawing.Size(126, 22);
            fileSubMenu1.Text = StringLookup.GetString(23050);
            fileSubMenu1.ToolTipText = StringLookup.GetString(23060);
            fileSubMenu1Model.Name = StringLookup.GetString(23096);
            fileSubMenu1Model.Size = new System.Drawing.Size(109, 22);
            fileSubMenu1Model.Text = StringLookup.GetString(9588);
            fileSubMenu1Model.Click += new System.EventHandler(OnMacroMenuClick);
            fileSubMenu1Macro.Name = StringLookup.GetString(23130);
            fileSubMenu1Macro.Size = new System.Drawing.Size(109, 22);
            fileSubMenu1Macro.Text = StringLookup.GetString(19046);
            fileSubMenu1Macro.Click += new System.EventHandler(OnMacroMenuClick);
            fileSubMenu1Document.Name = StringLookup.GetString(23164);
            fileSubMenu1Document.Size = new System.Drawing.Size(109, 22);
            fileSubMenu1Document.Text = StringLookup.GetString(19092);
            fileSubMenu1Document.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // fileSubMenu2
            //
            fileSubMenu2.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                fileSubMenu2Model, fileSubMenu2Macro, fileSubMenu2Document});
            fileSubMenu2.Name = StringLookup.GetString(23200);
            fileSubMenu2.Size = new System.Drawing.Size(126, 22);
            fileSubMenu2.Text = StringLookup.GetString(23226);
            fileSubMenu2.ToolTipText = StringLookup.GetString(23238);
            fileSubMenu2Model.Name = StringLookup.GetString(23280);
            fileSubMenu2Model.Size = new System.Drawing.Size(109, 22);
            fileSubMenu2Model.Text = StringLookup.GetString(9588);
            fileSubMenu2Model.Click += new System.EventHandler(OnMacroMenuClick);
            fileSubMenu2Macro.Name = StringLookup.GetString(23316);
            fileSubMenu2Macro.Size = new System.Drawing.Size(109, 22);
            fileSubMenu2Macro.Text = StringLookup.GetString(19046);
            fileSubMenu2Macro.Click += new System.EventHandler(OnMacroMenuClick);
            fileSubMenu2Document.Name = StringLookup.GetString(23352);
            fileSubMenu2Document.Size = new System.Drawing.Size(109, 22);
            fileSubMenu2Document.Text = StringLookup.GetString(19092);
            fileSubMenu2Document.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // fileSubMenu3
            //
            fileSubMenu3.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                fileSubMenu3Model, fileSubMenu3Item2, fileSubMenu3Item3});
            fileSubMenu3.Name = StringLookup.GetString(23390);
            fileSubMenu3.Size = new System.Drawing.Size(126, 22);
            fileSubMenu3.Text = StringLookup.GetString(23418);
            fileSubMenu3Model.Name = StringLookup.GetString(23432);
            fileSubMenu3Model.Size = new System.Drawing.Size(131, 22);
            fileSubMenu3Model.Text = StringLookup.GetString(9588);
            fileSubMenu3Model.Click += new System.EventHandler(OnMacroMenuClick);
            fileSubMenu3Item2.Name = StringLookup.GetString(23470);
            fileSubMenu3Item2.Size = new System.Drawing.Size(131, 22);
            fileSubMenu3Item2.Text = StringLookup.GetString(23506);
            fileSubMenu3Item2.Click += new System.EventHandler(OnMacroMenuClick);
            fileSubMenu3Item3.Name = StringLookup.GetString(23530);
            fileSubMenu3Item3.Size = new System.Drawing.Size(131, 22);
            fileSubMenu3Item3.Text = StringLookup.GetString(11700);
            fileSubMenu3Item3.Click += new System.EventHandler(OnMacroMenuClick);
            fileSeparator1.Name = StringLookup.GetString(23566);
            fileSeparator1.Size = new System.Drawing.Size(123, 6);
            fileMenuItem4.Name = StringLookup.GetString(23610);
            fileMenuItem4.Size = new System.Drawing.Size(126, 22);
            fileMenuItem4.Text = StringLookup.GetString(23640);
            fileSeparator2.Name = StringLookup.GetString(23656);
            fileSeparator2.Size = new System.Drawing.Size(123, 6);
            //
            // fileSubMenu5
            //
            fileSubMenu5.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                fileSubMenu5Model, fileSubMenu5Macro, fileSubMenu5Document});
            fileSubMenu5.Name = StringLookup.GetString(23696);
            fileSubMenu5.Size = new System.Drawing.Size(126, 22);
            fileSubMenu5.Text = StringLookup.GetString(23724);
            fileSubMenu5.ToolTipText = StringLookup.GetString(23738);
            fileSubMenu5Model.Name = StringLookup.GetString(23780);
            fileSubMenu5Model.Size = new System.Drawing.Size(109, 22);
            fileSubMenu5Model.Text = StringLookup.GetString(9588);
            fileSubMenu5Model.Click += new System.EventHandler(OnMacroMenuClick);
            fileSubMenu5Macro.Name = StringLookup.GetString(23818);
            fileSubMenu5Macro.Size = new System.Drawing.Size(109, 22);
            fileSubMenu5Macro.Text = StringLookup.GetString(19046);
            fileSubMenu5Macro.Click += new System.EventHandler(OnMacroMenuClick);
            fileSubMenu5Document.Name = StringLookup.GetString(23856);
            fileSubMenu5Document.Size = new System.Drawing.Size(109, 22);
            fileSubMenu5Document.Text = StringLookup.GetString(19092);
            fileSubMenu5Document.Click += new System.EventHandler(OnMacroMenuClick);
            fileSeparator3.Name = StringLookup.GetString(23896);
            fileSeparator3.Size = new System.Drawing.Size(123, 6);
            //
            // fileSubMenu6
            //
            fileSubMenu6.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                fileSubMenu6Model, fileSubMenu6Macro, fileSubMenu6Document});
            fileSubMenu6.Name = StringLookup.GetString(23936);
            fileSubMenu6.Size = new System.Drawing.Size(126, 22);
            fileSubMenu6.Text = StringLookup.GetString(23962);
            fileSubMenu6.ToolTipText = StringLookup.GetString(23974);
            fileSubMenu6Model.Name = StringLookup.GetString(24014);
            fileSubMenu6Model.Size = new System.Drawing.Size(109, 22);
            fileSubMenu6Model.Text = StringLookup.GetString(9588);
            fileSubMenu6Model.Click += new System.EventHandler(OnMacroMenuClick);
            fileSubMenu6Macro.Name = StringLookup.GetString(24050);
            fileSubMenu6Macro.Size = new System.Drawing.Size(109, 22);
            fileSubMenu6Macro.Text = StringLookup.GetString(19046);
            fileSubMenu6Macro.Click += new System.EventHandler(OnMacroMenuClick);
            fileSubMenu6Document.Name = StringLookup.GetString(24086);
            fileSubMenu6Document.Size = new System.Drawing.Size(109, 22);
            fileSubMenu6Document.Text = StringLookup.GetString(19092);
            fileSubMenu6Document.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // fileSubMenu7
            //
            fileSubMenu7.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                fileSubMenu7Model, fileSubMenu7Macro, fileSubMenu7Document});
            fileSubMenu7.Name = StringLookup.GetString(24124);
            fileSubMenu7.Size = new System.Drawing.Size(126, 22);
            fileSubMenu7.Text = StringLookup.GetString(24154);
            fileSubMenu7.ToolTipText = StringLookup.GetString(23974);
            fileSubMenu7Model.Name = StringLookup.GetString(24180);
            fileSubMenu7Model.Size = new System.Drawing.Size(109, 22);
            fileSubMenu7Model.Text = StringLookup.GetString(9588);
            fileSubMenu7Model.Click += new System.EventHandler(OnMacroMenuClick);
            fileSubMenu7Macro.Name = StringLookup.GetString(24220);
            fileSubMenu7Macro.Size = new System.Drawing.Size(109, 22);
            fileSubMenu7Macro.Text = StringLookup.GetString(19046);
            fileSubMenu7Macro.Click += new System.EventHandler(OnMacroMenuClick);
            fileSubMenu7Document.Name = StringLookup.GetString(24260);
            fileSubMenu7Document.Size = new System.Drawing.Size(109, 22);
            fileSubMenu7Document.Text = StringLookup.GetString(19092);
            fileSubMenu7Document.Click += new System.EventHandler(OnMacroMenuClick);
            fileSeparator4.Name = StringLookup.GetString(24302);
            fileSeparator4.Size = new System.Drawing.Size(123, 6);
            //
            // fileSubMenu8
            //
            fileSubMenu8.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                fileSubMenu8Model, fileSubMenu8Chart});
            fileSubMenu8.Name = StringLookup.GetString(24342);
            fileSubMenu8.Size = new System.Drawing.Size(126, 22);
            fileSubMenu8.Text = StringLookup.GetString(24370);
            fileSubMenu8Model.Name = StringLookup.GetString(24384);
            fileSubMenu8Model.Size = new System.Drawing.Size(111, 22);
            fileSubMenu8Model.Text = StringLookup.GetString(9588);
            fileSubMenu8Model.Click += new System.EventHandler(OnMacroMenuClick);
            fileSubMenu8Chart.Name = StringLookup.GetString(24422);
            fileSubMenu8Chart.Size = new System.Drawing.Size(111, 22);
            fileSubMenu8Chart.Text = StringLookup.GetString(19060);
            fileSubMenu8Chart.Click += new System.EventHandler(OnMacroMenuClick);
            fileSeparator5.Name = StringLookup.GetString(24464);
            fileSeparator5.Size = new System.Drawing.Size(123, 6);
            fileMenuItem9.Name = StringLookup.GetString(24506);
            fileMenuItem9.Size = new System.Drawing.Size(126, 22);
            fileMenuItem9.Text = StringLookup.GetString(24538);
            fileMenuItem9.Click += new System.EventHandler(OnMacroMenuClick);
            fileSeparator6.Name = StringLookup.GetString(24556);
            fileSeparator6.Size = new System.Drawing.Size(123, 6);
            //
            // fileSubMenu10
            //
            fileSubMenu10.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                fileSubMenu10Item1, fileSubMenu10Item2, fileSubMenu10Item3});
            fileSubMenu10.Name = StringLookup.GetString(24596);
            fileSubMenu10.Size = new System.Drawing.Size(126, 22);
            fileSubMenu10.Text = StringLookup.GetString(24624);
            fileSubMenu10Item1.Name = StringLookup.GetString(24638);
            fileSubMenu10Item1.Size = new System.Drawing.Size(181, 22);
            fileSubMenu10Item1.Text = StringLookup.GetString(24672);
            fileSubMenu10Item1.Click += new System.EventHandler(OnMacroMenuClick);
            fileSubMenu10Item2.Name = StringLookup.GetString(24696);
            fileSubMenu10Item2.Size = new System.Drawing.Size(181, 22);
            fileSubMenu10Item2.Text = StringLookup.GetString(24730);
            fileSubMenu10Item2.Click += new System.EventHandler(OnMacroMenuClick);
            fileSubMenu10Item3.Name = StringLookup.GetString(24748);
            fileSubMenu10Item3.Size = new System.Drawing.Size(181, 22);
            fileSubMenu10Item3.Text = StringLookup.GetString(24788);
            fileSubMenu10Item3.Click += new System.EventHandler(OnMacroMenuClick);
            fileSeparator7.Name = StringLookup.GetString(24834);
            fileSeparator7.Size = new System.Drawing.Size(123, 6);
            fileMenuItem11.Name = StringLookup.GetString(24876);
            fileMenuItem11.Size = new System.Drawing.Size(126, 22);
            fileMenuItem11.Text = StringLookup.GetString(24902);
            fileMenuItem11.ToolTipText = StringLookup.GetString(24914);
            fileMenuItem11.Click += new System.EventHandler(OnMacroMenuClick);
            fileMenuItem12.Name = StringLookup.GetString(24950);
            fileMenuItem12.Size = new System.Drawing.Size(126, 22);
            fileMenuItem12.Text = StringLookup.GetString(24982);
            fileMenuItem12.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // openMenuItem
            //
            openMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                modelSubMenu1, modelSeparator1, modelMenuItem2, modelMenuItem3, modelSeparator2,
                modelSubMenu4, modelMenuItem5});
            openMenuItem.Name = StringLookup.GetString(25000);
            openMenuItem.Size = new System.Drawing.Size(53, 20);
            openMenuItem.Text = StringLookup.GetString(9588);
            modelSubMenu1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                modelSubMenu1Item1, modelSubMenu1Item2});
            modelSubMenu1.Name = StringLookup.GetString(25020);
            modelSubMenu1.Size = new System.Drawing.Size(167, 22);
            modelSubMenu1.Text = StringLookup.GetString(350);
            modelSubMenu1Item1.Name = StringLookup.GetString(25048);
            modelSubMenu1Item1.Size = new System.Drawing.Size(126, 22);
            modelSubMenu1Item1.Text = StringLookup.GetString(25088);
            modelSubMenu1Item1.Click += new System.EventHandler(OnMacroMenuClick);
            modelSubMenu1Item2.Name = StringLookup.GetString(25110);
            modelSubMenu1Item2.Size = new System.Drawing.Size(126, 22);
            modelSubMenu1Item2.Text = StringLookup.GetString(25152);
            modelSubMenu1Item2.Click += new System.EventHandler(OnMacroMenuClick);
            modelSeparator1.Name = StringLookup.GetString(25176);
            modelSeparator1.Size = new System.Drawing.Size(164, 6);
            modelMenuItem2.Name = StringLookup.GetString(25218);
            modelMenuItem2.Size = new System.Drawing.Size(167, 22);
            modelMenuItem2.Text = StringLookup.GetString(300);
            modelMenuItem2.ToolTipText = StringLookup.GetString(25248);
            modelMenuItem2.Click += new System.EventHandler(OnMacroMenuClick);
            modelMenuItem3.Name = StringLookup.GetString(25274);
            modelMenuItem3.Size = new System.Drawing.Size(167, 22);
            modelMenuItem3.Text = StringLookup.GetString(25304);
            modelMenuItem3.ToolTipText = StringLookup.GetString(25340);
            modelMenuItem3.Click += new System.EventHandler(OnMacroMenuClick);
            modelSeparator2.Name = StringLookup.GetString(25392);
            modelSeparator2.Size = new System.Drawing.Size(164, 6);
            modelSubMenu4.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                modelSubMenu4Item1, modelSubMenu4Item2, modelSubMenu4Separator,
                modelSubMenu4Item3, modelSubMenu4Item4, modelSubMenu4Item5});
            modelSubMenu4.Name = StringLookup.GetString(25432);
            modelSubMenu4.Size = new System.Drawing.Size(167, 22);
            modelSubMenu4.Text = StringLookup.GetString(19798);
            modelSubMenu4.ToolTipText = StringLookup.GetString(25458);
            modelSubMenu4Item1.Name = StringLookup.GetString(25480);
            modelSubMenu4Item1.Size = new System.Drawing.Size(184, 22);
            modelSubMenu4Item1.Text = StringLookup.GetString(25514);
            modelSubMenu4Item1.Click += new System.EventHandler(OnMacroMenuClick);
            modelSubMenu4Item2.Name = StringLookup.GetString(25530);
            modelSubMenu4Item2.Size = new System.Drawing.Size(184, 22);
            modelSubMenu4Item2.Text = StringLookup.GetString(25562);
            modelSubMenu4Item2.Click += new System.EventHandler(OnMacroMenuClick);
            modelSubMenu4Separator.Name = StringLookup.GetString(25586);
            modelSubMenu4Separator.Size = new System.Drawing.Size(181, 6);
            modelSubMenu4Item3.Name = StringLookup.GetString(25628);
            modelSubMenu4Item3.Size = new System.Drawing.Size(184, 22);
            modelSubMenu4Item3.Text = StringLookup.GetString(25662);
            modelSubMenu4Item3.Click += new System.EventHandler(OnMacroMenuClick);
            modelSubMenu4Item4.Name = StringLookup.GetString(25694);
            modelSubMenu4Item4.Size = new System.Drawing.Size(184, 22);
            modelSubMenu4Item4.Text = StringLookup.GetString(25728);
            modelSubMenu4Item4.Click += new System.EventHandler(OnMacroMenuClick);
            modelSubMenu4Item5.Name = StringLookup.GetString(25774);
            modelSubMenu4Item5.Size = new System.Drawing.Size(184, 22);
            modelSubMenu4Item5.Text = StringLookup.GetString(25808);
            modelSubMenu4Item5.Click += new System.EventHandler(OnMacroMenuClick);
            modelMenuItem5.Name = StringLookup.GetString(25850);
            modelMenuItem5.Size = new System.Drawing.Size(167, 22);
            modelMenuItem5.Text = StringLookup.GetString(12556);
            modelMenuItem5.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // menu3
            //
            menu3.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                menu3SubMenu1, menu3Separator, menu3Item2, menu3Item3, menu3Item4});
            menu3.Name = StringLookup.GetString(25876);
            menu3.Size = new System.Drawing.Size(48, 20);
            menu3.Text = StringLookup.GetString(4946);
            menu3SubMenu1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                menu3SubMenu1Item1, menu3SubMenu1Item2});
            menu3SubMenu1.Name = StringLookup.GetString(25896);
            menu3SubMenu1.Size = new System.Drawing.Size(135, 22);
            menu3SubMenu1.Text = StringLookup.GetString(350);
            menu3SubMenu1Item1.Name = StringLookup.GetString(25924);
            menu3SubMenu1Item1.Size = new System.Drawing.Size(126, 22);
            menu3SubMenu1Item1.Text = StringLookup.GetString(25088);
            menu3SubMenu1Item1.Click += new System.EventHandler(OnMacroMenuClick);
            menu3SubMenu1Item2.Name = StringLookup.GetString(25964);
            menu3SubMenu1Item2.Size = new System.Drawing.Size(126, 22);
            menu3SubMenu1Item2.Text = StringLookup.GetString(25152);
            menu3SubMenu1Item2.Click += new System.EventHandler(OnMacroMenuClick);
            menu3Separator.Name = StringLookup.GetString(26006);
            menu3Separator.Size = new System.Drawing.Size(132, 6);
            menu3Item2.Name = StringLookup.GetString(26048);
            menu3Item2.Size = new System.Drawing.Size(135, 22);
            menu3Item2.Text = StringLookup.GetString(26076);
            menu3Item2.Click += new System.EventHandler(OnMacroMenuClick);
            menu3Item3.Name = StringLookup.GetString(26088);
            menu3Item3.Size = new System.Drawing.Size(135, 22);
            menu3Item3.Text = StringLookup.GetString(26118);
            menu3Item3.Click += new System.EventHandler(OnMacroMenuClick);
            menu3Item4.Name = StringLookup.GetString(26144);
            menu3Item4.Size = new System.Drawing.Size(135, 22);
            menu3Item4.Text = StringLookup.GetString(26172);
            menu3Item4.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // macroMenu
            //
            macroMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                macroSeparator1, macroMenuItem1, macroMenuItem2, macroSeparator2, macroMenuItem3, macroMenuItem4});
            macroMenu.Name = StringLookup.GetString(26196);
            macroMenu.Size = new System.Drawing.Size(53, 20);
            macroMenu.Text = StringLookup.GetString(19046);
            macroSeparator1.Name = StringLookup.GetString(26216);
            macroSeparator1.Size = new System.Drawing.Size(164, 6);
            macroMenuItem1.Name = StringLookup.GetString(26256);
            macroMenuItem1.Size = new System.Drawing.Size(167, 22);
            macroMenuItem1.Text = StringLookup.GetString(300);
            macroMenuItem1.Click += new System.EventHandler(OnMacroMenuClick);
            macroMenuItem2.Name = StringLookup.GetString(26286);
            macroMenuItem2.Size = new System.Drawing.Size(167, 22);
            macroMenuItem2.Text = StringLookup.GetString(26316);
            macroMenuItem2.ToolTipText = StringLookup.GetString(26352);
            macroMenuItem2.Click += new System.EventHandler(OnMacroMenuClick);
            macroSeparator2.Name = StringLookup.GetString(26400);
            macroSeparator2.Size = new System.Drawing.Size(164, 6);
            macroMenuItem3.Name = StringLookup.GetString(26440);
            macroMenuItem3.Size = new System.Drawing.Size(167, 22);
            macroMenuItem3.Text = StringLookup.GetString(19798);
            macroMenuItem3.Click += new System.EventHandler(OnMacroMenuClick);
            macroMenuItem4.Name = StringLookup.GetString(26466);
            macroMenuItem4.Size = new System.Drawing.Size(167, 22);
            macroMenuItem4.Text = StringLookup.GetString(12556);
            //
            // documentMenu
            //
            documentMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                documentMenuItem1, documentMenuItem2, documentSeparator, documentMenuItem3});
            documentMenu.Name = StringLookup.GetString(26492);
            documentMenu.Size = new System.Drawing.Size(54, 20);
            documentMenu.Text = StringLookup.GetString(19092);
            documentMenuItem1.Name = StringLookup.GetString(26514);
            documentMenuItem1.Size = new System.Drawing.Size(152, 22);
            documentMenuItem1.Text = StringLookup.GetString(300);
            documentMenuItem1.Click += new System.EventHandler(OnMacroMenuClick);
            documentMenuItem2.Name = StringLookup.GetString(26546);
            documentMenuItem2.Size = new System.Drawing.Size(152, 22);
            documentMenuItem2.Text = StringLookup.GetString(26592);
            documentMenuItem2.ToolTipText = StringLookup.GetString(26622);
            documentMenuItem2.Click += new System.EventHandler(OnMacroMenuClick);
            documentSeparator.Name = StringLookup.GetString(26670);
            documentSeparator.Size = new System.Drawing.Size(149, 6);
            documentMenuItem3.Name = StringLookup.GetString(26710);
            documentMenuItem3.Size = new System.Drawing.Size(152, 22);
            documentMenuItem3.Text = StringLookup.GetString(26760);
            documentMenuItem3.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // menu6
            //
            menu6.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                menu6Item1, menu6Item2, menu6Item3, menu6Item4, menu6Item5, menu6Separator,
                menu6Item6, debugSeparator, debugMenuItem});
            menu6.Name = StringLookup.GetString(26794);
            menu6.Size = new System.Drawing.Size(44, 20);
            menu6.Text = StringLookup.GetString(19120);
            menu6Item1.Name = StringLookup.GetString(26812);
            menu6Item1.Size = new System.Drawing.Size(160, 22);
            menu6Item1.Text = StringLookup.GetString(26842);
            menu6Item1.Click += new System.EventHandler(OnMacroMenuClick);
            menu6Item2.Name = StringLookup.GetString(26858);
            menu6Item2.Size = new System.Drawing.Size(160, 22);
            menu6Item2.Text = StringLookup.GetString(26890);
            menu6Item2.Click += new System.EventHandler(OnMacroMenuClick);
            menu6Item3.Name = StringLookup.GetString(26908);
            menu6Item3.Size = new System.Drawing.Size(160, 22);
            menu6Item3.Text = StringLookup.GetString(26936);
            menu6Item3.Click += new System.EventHandler(OnMacroMenuClick);
            menu6Item4.Name = StringLookup.GetString(26968);
            menu6Item4.Size = new System.Drawing.Size(160, 22);
            menu6Item4.Text = StringLookup.GetString(26996);
            menu6Item4.Click += new System.EventHandler(OnMacroMenuClick);
            menu6Item5.Name = StringLookup.GetString(27028);
            menu6Item5.Size = new System.Drawing.Size(160, 22);
            menu6Item5.Text = StringLookup.GetString(27056);
            menu6Item5.Click += new System.EventHandler(OnMacroMenuClick);
            menu6Separator.Name = StringLookup.GetString(27086);
            menu6Separator.Size = new System.Drawing.Size(157, 6);
            menu6Item6.Name = StringLookup.GetString(27126);
            menu6Item6.Size = new System.Drawing.Size(160, 22);
            menu6Item6.Text = StringLookup.GetString(27154);
            menu6Item6.Click += new System.EventHandler(OnMacroMenuClick);
            debugSeparator.Name = StringLookup.GetString(27184);
            debugSeparator.Size = new System.Drawing.Size(157, 6);
            debugSeparator.Visible = false;
            debugMenuItem.Name = StringLookup.GetString(27214);
            debugMenuItem.Size = new System.Drawing.Size(160, 22);
            debugMenuItem.Text = StringLookup.GetString(27248);
            debugMenuItem.Visible = false;
            debugMenuItem.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // openDialog
            //
            openDialog.FileName = StringLookup.GetString(27268);
            //
            // mainToolStrip
            //
            mainToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                powerOffButton, toolSeparator1, openFileButton, openAuxButton, saveButton, clipboardButton,
                toolSeparator2, buildButton, toolSeparator3, playButton, fitButton, toolSeparator4,
                diagramButton, scaleButton, zoomResetButton, zoomInButton, zoomOutButton, toolSeparator5,
                miniChartsButton, chartAuxButton, toolSeparator6, nameLabel, nameBox, toolSeparator7,
                shapeTypeLabel, shapeTypeBox, toolSeparator8, covariateButton, toolSeparator9, copyButton,
                toolSeparator10, deleteButton, BayesButton, backButton, workbookToggleButton, auxToggleButton,
                toolSeparator11, textModeButton, toolSeparator12, firstSymbolButton, secondSymbolButton,
                rulerToggleButton});
            mainToolStrip.Location = new System.Drawing.Point(0, 24);
            mainToolStrip.Name = StringLookup.GetString(27300);
            mainToolStrip.Size = new System.Drawing.Size(1095, 25);
            mainToolStrip.TabIndex = 2;
            mainToolStrip.Text = StringLookup.GetString(27322);
            //
            // powerOffButton
            //
            powerOffButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            powerOffButton.Image = global::Edsim.Properties.Resources.power_off;
            powerOffButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            powerOffButton.Name = StringLookup.GetString(27346);
            powerOffButton.Size = new System.Drawing.Size(23, 22);
            powerOffButton.Text = StringLookup.GetString(27372);
            powerOffButton.ToolTipText = StringLookup.GetString(24914);
            powerOffButton.Click += new System.EventHandler(OnMacroMenuClick);
            toolSeparator1.Name = StringLookup.GetString(27408);
            toolSeparator1.Size = new System.Drawing.Size(6, 25);
            //
            // openFileButton
            //
            openFileButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            openFileButton.Image = global::Edsim.Properties.Resources.folder_open;
            openFileButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            openFileButton.Name = StringLookup.GetString(27450);
            openFileButton.Size = new System.Drawing.Size(23, 22);
            openFileButton.Text = StringLookup.GetString(27372);
            openFileButton.ToolTipText = StringLookup.GetString(27486);
            openFileButton.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // openAuxButton
            //
            openAuxButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            openAuxButton.Image = (System.Drawing.Image)resources.GetObject(StringLookup.GetString(27526));
            openAuxButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            openAuxButton.Name = StringLookup.GetString(27572);
            openAuxButton.Size = new System.Drawing.Size(23, 22);
            openAuxButton.Text = StringLookup.GetString(27606);
            openAuxButton.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // saveButton
            //
            saveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            saveButton.Image = global::Edsim.Properties.Resources.save;
            saveButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            saveButton.Name = StringLookup.GetString(27658);
            saveButton.Size = new System.Drawing.Size(23, 22);
            saveButton.Text = StringLookup.GetString(27372);
            saveButton.ToolTipText = StringLookup.GetString(27694);
            saveButton.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // clipboardButton
            //
            clipboardButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            clipboardButton.Image = global::Edsim.Properties.Resources.clipboard;
            clipboardButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            clipboardButton.Name = StringLookup.GetString(27736);
            clipboardButton.Size = new System.Drawing.Size(23, 22);
            clipboardButton.Text = StringLookup.GetString(27762);
            clipboardButton.Click += new System.EventHandler(OnMacroMenuClick);
            toolSeparator2.Name = StringLookup.GetString(27818);
            toolSeparator2.Size = new System.Drawing.Size(6, 25);
            //
            // buildButton
            //
            buildButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            buildButton.Image = global::Edsim.Properties.Resources.Build;
            buildButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            buildButton.Name = StringLookup.GetString(27860);
            buildButton.Size = new System.Drawing.Size(23, 22);
            buildButton.Text = StringLookup.GetString(27372);
            buildButton.ToolTipText = StringLookup.GetString(25248);
            buildButton.Click += new System.EventHandler(OnMacroMenuClick);
            toolSeparator3.Name = StringLookup.GetString(27880);
            toolSeparator3.Size = new System.Drawing.Size(6, 25);
            //
            // playButton
            //
            playButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            playButton.Image = global::Edsim.Properties.Resources.play;
            playButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            playButton.Name = StringLookup.GetString(27922);
            playButton.Size = new System.Drawing.Size(23, 22);
            playButton.Text = StringLookup.GetString(27938);
            playButton.ToolTipText = StringLookup.GetString(27974);
            playButton.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // fitButton
            //
            fitButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            fitButton.Image = global::Edsim.Properties.Resources.fit;
            fitButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            fitButton.Name = StringLookup.GetString(28006);
            fitButton.Size = new System.Drawing.Size(23, 22);
            fitButton.Text = StringLookup.GetString(27372);
            fitButton.ToolTipText = StringLookup.GetString(28022);
            fitButton.Click += new System.EventHandler(OnMacroMenuClick);
            toolSeparator4.Name = StringLookup.GetString(28044);
            toolSeparator4.Size = new System.Drawing.Size(6, 25);
            //
            // diagramButton
            //
            diagramButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            diagramButton.Image = global::Edsim.Properties.Resources.diagram;
            diagramButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            diagramButton.Name = StringLookup.GetString(28086);
            diagramButton.Size = new System.Drawing.Size(23, 22);
            diagramButton.Text = StringLookup.GetString(27372);
            diagramButton.ToolTipText = StringLookup.GetString(28122);
            diagramButton.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // scaleButton
            //
            scaleButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            scaleButton.Image = global::Edsim.Properties.Resources.scale;
            scaleButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            scaleButton.Name = StringLookup.GetString(28158);
            scaleButton.Size = new System.Drawing.Size(23, 22);
            scaleButton.Text = StringLookup.GetString(27372);
            scaleButton.ToolTipText = StringLookup.GetString(28182);
            scaleButton.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // zoomResetButton
            //
            zoomResetButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            zoomResetButton.Image = global::Edsim.Properties.Resources.ZoomNot;
            zoomResetButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            zoomResetButton.Name = StringLookup.GetString(28208);
            zoomResetButton.Size = new System.Drawing.Size(23, 22);
            zoomResetButton.Text = StringLookup.GetString(27372);
            zoomResetButton.ToolTipText = StringLookup.GetString(28232);
            zoomResetButton.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // zoomInButton
            //
            zoomInButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            zoomInButton.Image = global::Edsim.Properties.Resources.ZoomIn;
            zoomInButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            zoomInButton.Name = StringLookup.GetString(28258);
            zoomInButton.Size = new System.Drawing.Size(23, 22);
            zoomInButton.Text = StringLookup.GetString(27938);
            zoomInButton.ToolTipText = StringLookup.GetString(28280);
            zoomInButton.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // zoomOutButton
            //
            zoomOutButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            zoomOutButton.Image = global::Edsim.Properties.Resources.ZoomOut;
            zoomOutButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            zoomOutButton.Name = StringLookup.GetString(28298);
            zoomOutButton.Size = new System.Drawing.Size(23, 22);
            zoomOutButton.Text = StringLookup.GetString(28322);
            zoomOutButton.ToolTipText = StringLookup.GetString(28358);
            zoomOutButton.Click += new System.EventHandler(OnMacroMenuClick);
            toolSeparator5.Name = StringLookup.GetString(28378);
            toolSeparator5.Size = new System.Drawing.Size(6, 25);
            //
            // miniChartsButton
            //
            miniChartsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            miniChartsButton.Image = global::Edsim.Properties.Resources.chart;
            miniChartsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            miniChartsButton.Name = StringLookup.GetString(28420);
            miniChartsButton.Size = new System.Drawing.Size(23, 22);
            miniChartsButton.Text = StringLookup.GetString(28450);
            miniChartsButton.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // chartAuxButton
            //
            chartAuxButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            chartAuxButton.Enabled = false;
            chartAuxButton.Image = (System.Drawing.Image)resources.GetObject(StringLookup.GetString(28476));
            chartAuxButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            chartAuxButton.Name = StringLookup.GetString(28514);
            chartAuxButton.Size = new System.Drawing.Size(23, 22);
            chartAuxButton.Text = StringLookup.GetString(28540);
            chartAuxButton.ToolTipText = StringLookup.GetString(28576);
            chartAuxButton.Click += new System.EventHandler(OnMacroMenuClick);
            toolSeparator6.Name = StringLookup.GetString(28604);
            toolSeparator6.Size = new System.Drawing.Size(6, 25);
            //
            // nameLabel
            //
            nameLabel.Name = StringLookup.GetString(28646);
            nameLabel.Size = new System.Drawing.Size(45, 22);
            nameLabel.Text = StringLookup.GetString(28686);
            //
            // nameBox
            //
            nameBox.Enabled = false;
            nameBox.Name = StringLookup.GetString(28702);
            nameBox.Size = new System.Drawing.Size(100, 25);
            nameBox.Tag = StringLookup.GetString(28702);
            nameBox.Leave += new System.EventHandler(OnNameChanged);
            toolSeparator7.Name = StringLookup.GetString(28732);
            toolSeparator7.Size = new System.Drawing.Size(6, 25);
            //
            // shapeTypeLabel
            //
            shapeTypeLabel.Name = StringLookup.GetString(28774);
            shapeTypeLabel.Size = new System.Drawing.Size(37, 22);
            shapeTypeLabel.Text = StringLookup.GetString(28814);
            //
            // shapeTypeBox
            //
            shapeTypeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            shapeTypeBox.Enabled = false;
            shapeTypeBox.Name = StringLookup.GetString(28830);
            shapeTypeBox.Size = new System.Drawing.Size(200, 25);
            shapeTypeBox.SelectedIndexChanged += new System.EventHandler(OnShapeTypeChanged);
            toolSeparator8.Name = StringLookup.GetString(28860);
            toolSeparator8.Size = new System.Drawing.Size(6, 25);
            //
            // covariateButton
            //
            covariateButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            covariateButton.Image = global::Edsim.Properties.Resources._unchecked;
            covariateButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            covariateButton.Name = StringLookup.GetString(28904);
            covariateButton.Size = new System.Drawing.Size(23, 22);
            covariateButton.Text = StringLookup.GetString(28934);
            covariateButton.ToolTipText = StringLookup.GetString(28950);
            covariateButton.Click += new System.EventHandler(OnMacroMenuClick);
            toolSeparator9.Name = StringLookup.GetString(28982);
            toolSeparator9.Size = new System.Drawing.Size(6, 25);
            //
            // copyButton
            //
            copyButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            copyButton.Enabled = false;
            copyButton.Image = global::Edsim.Properties.Resources.Copy;
            copyButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            copyButton.Name = StringLookup.GetString(29024);
            copyButton.Size = new System.Drawing.Size(23, 22);
            copyButton.Text = StringLookup.GetString(29060);
            copyButton.Click += new System.EventHandler(OnMacroMenuClick);
            toolSeparator10.Name = StringLookup.GetString(29082);
            toolSeparator10.Size = new System.Drawing.Size(6, 25);
            //
            // deleteButton
            //
            deleteButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            deleteButton.Enabled = false;
            deleteButton.Image = global::Edsim.Properties.Resources.delete;
            deleteButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            deleteButton.Name = StringLookup.GetString(29124);
            deleteButton.Size = new System.Drawing.Size(23, 22);
            deleteButton.Text = StringLookup.GetString(27372);
            deleteButton.ToolTipText = StringLookup.GetString(29154);
            deleteButton.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // BayesButton
            //
            BayesButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            BayesButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            BayesButton.Image = global::Edsim.Properties.Resources.arrow_top;
            BayesButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            BayesButton.Name = StringLookup.GetString(29170);
            BayesButton.Size = new System.Drawing.Size(23, 22);
            BayesButton.Text = StringLookup.GetString(27372);
            BayesButton.ToolTipText = StringLookup.GetString(29194);
            BayesButton.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // backButton
            //
            backButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            backButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            backButton.Image = global::Edsim.Properties.Resources.arrow_back;
            backButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            backButton.Name = StringLookup.GetString(29224);
            backButton.Size = new System.Drawing.Size(23, 22);
            backButton.Text = StringLookup.GetString(27372);
            backButton.ToolTipText = StringLookup.GetString(29252);
            backButton.CheckedChanged += new System.EventHandler(ViewToggleChanged);
            backButton.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // workbookToggleButton
            //
            workbookToggleButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            workbookToggleButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            workbookToggleButton.Image = global::Edsim.Properties.Resources.arrow_top;
            workbookToggleButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            workbookToggleButton.Name = StringLookup.GetString(29286);
            workbookToggleButton.Size = new System.Drawing.Size(23, 22);
            workbookToggleButton.Text = StringLookup.GetString(27372);
            workbookToggleButton.ToolTipText = StringLookup.GetString(29314);
            workbookToggleButton.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // auxToggleButton
            //
            auxToggleButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            auxToggleButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            auxToggleButton.Image = global::Edsim.Properties.Resources.arrow_back;
            auxToggleButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            auxToggleButton.Name = StringLookup.GetString(29338);
            auxToggleButton.Size = new System.Drawing.Size(23, 22);
            auxToggleButton.Text = StringLookup.GetString(27372);
            auxToggleButton.ToolTipText = StringLookup.GetString(29370);
            auxToggleButton.Visible = false;
            auxToggleButton.Click += new System.EventHandler(OnMacroMenuClick);
            toolSeparator11.Name = StringLookup.GetString(29398);
            toolSeparator11.Size = new System.Drawing.Size(6, 25);
            //
            // textModeButton
            //
            textModeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            textModeButton.Enabled = false;
            textModeButton.Font = new System.Drawing.Font(StringLookup.GetString(1392), 9f, System.Drawing.FontStyle.Bold);
            textModeButton.Image = (System.Drawing.Image)resources.GetObject(StringLookup.GetString(29442));
            textModeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            textModeButton.Name = StringLookup.GetString(29480);
            textModeButton.Size = new System.Drawing.Size(23, 22);
            textModeButton.Text = StringLookup.GetString(11720);
            textModeButton.ToolTipText = StringLookup.GetString(29506);
            textModeButton.Click += new System.EventHandler(OnMacroMenuClick);
            toolSeparator12.Name = StringLookup.GetString(29562);
            toolSeparator12.Size = new System.Drawing.Size(6, 25);
            //
            // firstSymbolButton
            //
            firstSymbolButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            firstSymbolButton.Font = new System.Drawing.Font(StringLookup.GetString(1392), 9f, System.Drawing.FontStyle.Bold);
            firstSymbolButton.ForeColor = System.Drawing.Color.Blue;
            firstSymbolButton.Image = (System.Drawing.Image)resources.GetObject(StringLookup.GetString(29606));
            firstSymbolButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            firstSymbolButton.Name = StringLookup.GetString(29640);
            firstSymbolButton.Size = new System.Drawing.Size(26, 22);
            firstSymbolButton.Text = StringLookup.GetString(17058);
            firstSymbolButton.Visible = false;
            firstSymbolButton.Click += new System.EventHandler(OnToggleButtonClick);
            //
            // secondSymbolButton
            //
            secondSymbolButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            secondSymbolButton.Font = new System.Drawing.Font(StringLookup.GetString(1392), 9f, System.Drawing.FontStyle.Bold);
            secondSymbolButton.ForeColor = System.Drawing.Color.Blue;
            secondSymbolButton.Image = (System.Drawing.Image)resources.GetObject(StringLookup.GetString(29662));
            secondSymbolButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            secondSymbolButton.Name = StringLookup.GetString(29696);
            secondSymbolButton.Size = new System.Drawing.Size(26, 22);
            secondSymbolButton.Text = StringLookup.GetString(4870);
            secondSymbolButton.Visible = false;
            secondSymbolButton.Click += new System.EventHandler(OnToggleButtonClick);
            //
            // rulerToggleButton
            //
            rulerToggleButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            rulerToggleButton.Font = new System.Drawing.Font(StringLookup.GetString(1392), 9f, System.Drawing.FontStyle.Bold);
            rulerToggleButton.ForeColor = System.Drawing.Color.Blue;
            rulerToggleButton.Image = (System.Drawing.Image)resources.GetObject(StringLookup.GetString(29718));
            rulerToggleButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            rulerToggleButton.Name = StringLookup.GetString(29752);
            rulerToggleButton.Size = new System.Drawing.Size(26, 22);
            rulerToggleButton.Text = StringLookup.GetString(17066);
            rulerToggleButton.Visible = false;
            rulerToggleButton.Click += new System.EventHandler(OnToggleButtonClick);
            //
            // statusStrip
            //
            statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                statusLabel, modeStatusLabel, positionStatusLabel, messageStatusLabel, StatusLabel});
            statusStrip.Location = new System.Drawing.Point(0, 689);
            statusStrip.Name = StringLookup.GetString(29774);
            statusStrip.Size = new System.Drawing.Size(1095, 24);
            statusStrip.TabIndex = 3;
            statusStrip.Text = StringLookup.GetString(29800);
            statusLabel.Name = StringLookup.GetString(29828);
            statusLabel.Size = new System.Drawing.Size(27, 19);
            statusLabel.Text = StringLookup.GetString(5138);
            modeStatusLabel.AutoSize = false;
            modeStatusLabel.BackColor = System.Drawing.SystemColors.ControlLight;
            modeStatusLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            modeStatusLabel.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
            modeStatusLabel.Font = new System.Drawing.Font(StringLookup.GetString(20802), 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
            modeStatusLabel.ForeColor = System.Drawing.Color.Red;
            modeStatusLabel.Name = StringLookup.GetString(29844);
            modeStatusLabel.Size = new System.Drawing.Size(216, 19);
            modeStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            positionStatusLabel.Name = StringLookup.GetString(29870);
            positionStatusLabel.Size = new System.Drawing.Size(0, 19);
            messageStatusLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            messageStatusLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            messageStatusLabel.Name = StringLookup.GetString(29896);
            messageStatusLabel.Size = new System.Drawing.Size(24, 19);
            messageStatusLabel.Text = StringLookup.GetString(12556);
            messageStatusLabel.Visible = false;
            StatusLabel.ForeColor = System.Drawing.Color.Blue;
            StatusLabel.Name = StringLookup.GetString(29912);
            StatusLabel.Size = new System.Drawing.Size(837, 19);
            StatusLabel.Spring = true;
            StatusLabel.Text = StringLookup.GetString(29928);
            StatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            //
            // gridContextMenu
            //
            gridContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                viewMenuItem, gridSeparator1, gridDeleteItem, gridCopyItem, gridSeparator2,
                gridMenuItem3, gridSeparator3, gridMenuItem4});
            gridContextMenu.Name = StringLookup.GetString(29942);
            gridContextMenu.Size = new System.Drawing.Size(132, 132);
            viewMenuItem.Name = StringLookup.GetString(29978);
            viewMenuItem.Size = new System.Drawing.Size(131, 22);
            viewMenuItem.Text = StringLookup.GetString(30006);
            viewMenuItem.Click += new System.EventHandler(OnMacroMenuClick);
            gridSeparator1.Name = StringLookup.GetString(30030);
            gridSeparator1.Size = new System.Drawing.Size(128, 6);
            gridDeleteItem.Name = StringLookup.GetString(30072);
            gridDeleteItem.Size = new System.Drawing.Size(131, 22);
            gridDeleteItem.Text = StringLookup.GetString(29154);
            gridDeleteItem.Click += new System.EventHandler(OnMacroMenuClick);
            gridCopyItem.Name = StringLookup.GetString(30102);
            gridCopyItem.Size = new System.Drawing.Size(131, 22);
            gridCopyItem.Text = StringLookup.GetString(29060);
            gridCopyItem.Click += new System.EventHandler(OnMacroMenuClick);
            gridSeparator2.Name = StringLookup.GetString(30138);
            gridSeparator2.Size = new System.Drawing.Size(128, 6);
            gridMenuItem3.Name = StringLookup.GetString(30180);
            gridMenuItem3.Size = new System.Drawing.Size(131, 22);
            gridMenuItem3.Text = StringLookup.GetString(23506);
            gridMenuItem3.Click += new System.EventHandler(OnMacroMenuClick);
            gridSeparator3.Name = StringLookup.GetString(30216);
            gridSeparator3.Size = new System.Drawing.Size(128, 6);
            gridMenuItem4.Name = StringLookup.GetString(16600);
            gridMenuItem4.Size = new System.Drawing.Size(131, 22);
            gridMenuItem4.Text = StringLookup.GetString(30258);
            //
            // StatusTimer
            //
            StatusTimer.Interval = 250;
            StatusTimer.Tick += new System.EventHandler(ToggleStatusColor);
            //
            // addMenu
            //
            addMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                addItem1, addParameterItem, addResultItem, addTransferItem, addToolItem, addEffectItem, addPatientItem});
            addMenu.Name = StringLookup.GetString(29942);
            addMenu.Size = new System.Drawing.Size(150, 158);
            addItem1.Image = (System.Drawing.Image)resources.GetObject(StringLookup.GetString(30270));
            addItem1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            addItem1.Name = StringLookup.GetString(30314);
            addItem1.Size = new System.Drawing.Size(149, 22);
            addItem1.Text = StringLookup.GetString(16498);
            addItem1.Click += new System.EventHandler(OnMacroMenuClick);
            addParameterItem.Image = (System.Drawing.Image)resources.GetObject(StringLookup.GetString(30346));
            addParameterItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            addParameterItem.Name = StringLookup.GetString(30378);
            addParameterItem.Size = new System.Drawing.Size(149, 22);
            addParameterItem.Text = StringLookup.GetString(16468);
            addParameterItem.Click += new System.EventHandler(OnMacroMenuClick);
            addResultItem.Image = (System.Drawing.Image)resources.GetObject(StringLookup.GetString(30398));
            addResultItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            addResultItem.Name = StringLookup.GetString(30432);
            addResultItem.Size = new System.Drawing.Size(149, 22);
            addResultItem.Text = StringLookup.GetString(16482);
            addResultItem.Click += new System.EventHandler(OnMacroMenuClick);
            addTransferItem.Image = global::Edsim.Properties.Resources._transfer;
            addTransferItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            addTransferItem.Name = StringLookup.GetString(30454);
            addTransferItem.Size = new System.Drawing.Size(149, 22);
            addTransferItem.Text = StringLookup.GetString(16524);
            addTransferItem.Click += new System.EventHandler(OnMacroMenuClick);
            addToolItem.Image = global::Edsim.Properties.Resources._tool;
            addToolItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            addToolItem.Name = StringLookup.GetString(30480);
            addToolItem.Size = new System.Drawing.Size(149, 22);
            addToolItem.Text = StringLookup.GetString(16560);
            addToolItem.Click += new System.EventHandler(OnMacroMenuClick);
            addEffectItem.Image = global::Edsim.Properties.Resources._effect;
            addEffectItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            addEffectItem.Name = StringLookup.GetString(30498);
            addEffectItem.Size = new System.Drawing.Size(149, 22);
            addEffectItem.Text = StringLookup.GetString(16544);
            addEffectItem.Click += new System.EventHandler(OnMacroMenuClick);
            addPatientItem.Image = global::Edsim.Properties.Resources._patient;
            addPatientItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            addPatientItem.Name = StringLookup.GetString(30520);
            addPatientItem.Size = new System.Drawing.Size(149, 22);
            addPatientItem.Text = StringLookup.GetString(16572);
            addPatientItem.Click += new System.EventHandler(OnMacroMenuClick);
            //
            // MainForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1095, 713);
            this.Controls.Add(mainTabs);
            this.Controls.Add(mainToolStrip);
            this.Controls.Add(mainMenu);
            this.Controls.Add(statusStrip);
            this.MainMenuStrip = mainMenu;
            this.Name = StringLookup.GetString(30544);
            this.Text = StringLookup.GetString(30564);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(OnMainFormClosing);
            this.Load += new System.EventHandler(OnMainFormLoad);
            this.SizeChanged += new System.EventHandler(OnFormResize);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(OnSheetKeyDown);
            mainTabs.ResumeLayout(false);
            helpTab.ResumeLayout(false);
            modelTab.ResumeLayout(false);
            modelTab.PerformLayout();
            diagramSplit.Panel1.ResumeLayout(false);
            diagramSplit.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)diagramSplit).EndInit();
            diagramSplit.ResumeLayout(false);
            mainSplitter.Panel1.ResumeLayout(false);
            mainSplitter.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)mainSplitter).EndInit();
            mainSplitter.ResumeLayout(false);
            macroTab.ResumeLayout(false);
            codeSplitter.Panel1.ResumeLayout(false);
            codeSplitter.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)codeSplitter).EndInit();
            codeSplitter.ResumeLayout(false);
            documentTab.ResumeLayout(false);
            editorSplitter.Panel1.ResumeLayout(false);
            editorSplitter.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)editorSplitter).EndInit();
            editorSplitter.ResumeLayout(false);
            chartTab.ResumeLayout(false);
            chartMainSplitter.Panel1.ResumeLayout(false);
            chartMainSplitter.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)chartMainSplitter).EndInit();
            chartMainSplitter.ResumeLayout(false);
            chartSplitter.Panel1.ResumeLayout(false);
            chartSplitter.Panel2.ResumeLayout(false);
            chartSplitter.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)chartSplitter).EndInit();
            chartSplitter.ResumeLayout(false);
            resultGroup.ResumeLayout(false);
            resultGroup.PerformLayout();
            parameterGroup.ResumeLayout(false);
            parameterGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)eventUpDown5).EndInit();
            ((System.ComponentModel.ISupportInitialize)eventUpDown4).EndInit();
            ((System.ComponentModel.ISupportInitialize)eventUpDown3).EndInit();
            ((System.ComponentModel.ISupportInitialize)eventUpDown2).EndInit();
            ((System.ComponentModel.ISupportInitialize)eventUpDown1).EndInit();
            ((System.ComponentModel.ISupportInitialize)sliderTrack5).EndInit();
            ((System.ComponentModel.ISupportInitialize)sliderTrack4).EndInit();
            ((System.ComponentModel.ISupportInitialize)sliderTrack3).EndInit();
            ((System.ComponentModel.ISupportInitialize)sliderTrack2).EndInit();
            ((System.ComponentModel.ISupportInitialize)sliderTrack1).EndInit();
            mainMenu.ResumeLayout(false);
            mainMenu.PerformLayout();
            mainToolStrip.ResumeLayout(false);
            mainToolStrip.PerformLayout();
            statusStrip.ResumeLayout(false);
            statusStrip.PerformLayout();
            gridContextMenu.ResumeLayout(false);
            addMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region ----- controls -----

        /// <summary>
        /// The help page is added to the tab control first, so it is the tab shown at start
        /// (SelectedIndex 0), even though its TabIndex is 6.
        /// </summary>
        private System.Windows.Forms.TabPage helpTab;
        /// <summary>
        /// Panel2 holds the result and parameter groups and is the fixed panel, so resizing the
        /// form changes only the chart area beside them.
        /// </summary>
        private System.Windows.Forms.SplitContainer chartMainSplitter;

        /// <summary>
        /// Every unit label starts with the same looked-up caption as resultUnitCaption and is
        /// meant to be overwritten per selected symbol.
        /// </summary>
        private System.Windows.Forms.Label resultUnitLabel5;
        private System.Windows.Forms.Label resultUnitLabel4;
        private System.Windows.Forms.Label resultUnitLabel3;
        private System.Windows.Forms.Label resultUnitLabel2;
        private System.Windows.Forms.Label resultUnitLabel1;
        private System.Windows.Forms.Label resultUnitCaption;
        private System.Windows.Forms.Label resultValueCaption;
        private System.Windows.Forms.Label resultSymbolCaption;
        /// <summary>
        /// The five result value boxes are read-only: they display outputs and take no input.
        /// </summary>
        private System.Windows.Forms.TextBox resultValueBox5;
        private System.Windows.Forms.TextBox resultValueBox4;
        private System.Windows.Forms.TextBox resultValueBox3;
        private System.Windows.Forms.TextBox resultValueBox2;
        private System.Windows.Forms.TextBox resultValueBox1;
        /// <summary>
        /// The five result symbol lists are DropDownList style, so only listed symbols can be
        /// chosen. All five share OnOutputSymbolChanged, which must tell the column apart by the
        /// sender.
        /// </summary>
        private System.Windows.Forms.ComboBox resultSymbolBox5;
        private System.Windows.Forms.ComboBox resultSymbolBox4;
        private System.Windows.Forms.ComboBox resultSymbolBox3;
        private System.Windows.Forms.ComboBox resultSymbolBox2;
        private System.Windows.Forms.ComboBox resultSymbolBox1;

        /// <summary>
        /// The event spinners start hidden and read-only with Minimum and Value both 1, so a value
        /// below 1 is never shown. All five share OnSliderEventChanged.
        /// </summary>
        private System.Windows.Forms.NumericUpDown eventUpDown5;
        private System.Windows.Forms.NumericUpDown eventUpDown4;
        private System.Windows.Forms.NumericUpDown eventUpDown3;
        private System.Windows.Forms.NumericUpDown eventUpDown2;
        private System.Windows.Forms.NumericUpDown eventUpDown1;
        /// <summary>
        /// Event labels start hidden as well and are placed just above their spinners.
        /// </summary>
        private System.Windows.Forms.Label eventLabel5;
        private System.Windows.Forms.Label eventLabel4;
        private System.Windows.Forms.Label eventLabel3;
        private System.Windows.Forms.Label eventLabel2;
        private System.Windows.Forms.Label eventLabel1;
        private System.Windows.Forms.Label logLabel5;
        private System.Windows.Forms.Label logLabel4;
        private System.Windows.Forms.Label logLabel3;
        private System.Windows.Forms.Label logLabel2;
        private System.Windows.Forms.Label logLabel1;
        /// <summary>
        /// The five log check boxes share OnLogCheckChanged, which tells them apart by the sender.
        /// </summary>
        private System.Windows.Forms.CheckBox logCheckBox5;
        private System.Windows.Forms.CheckBox logCheckBox4;
        private System.Windows.Forms.CheckBox logCheckBox3;
        private System.Windows.Forms.CheckBox logCheckBox2;
        private System.Windows.Forms.CheckBox logCheckBox1;
        /// <summary>
        /// Parameter unit labels use the same initial caption as the result unit labels.
        /// </summary>
        private System.Windows.Forms.Label paramUnitLabel5;
        private System.Windows.Forms.Label paramUnitLabel4;
        private System.Windows.Forms.Label paramUnitLabel3;
        private System.Windows.Forms.Label paramUnitLabel2;
        private System.Windows.Forms.Label paramUnitLabel1;
        private System.Windows.Forms.Label paramUnitCaption;
        /// <summary>
        /// Max boxes sit at the top (y 104) and min boxes at the bottom (y 436) of each vertical
        /// slider, whose maximum is at the top. All max, min and value boxes share
        /// OnSliderTextKeyDown and OnSliderTextLeave, so the handler must work out both the column
        /// and the field from the sender.
        /// </summary>
        private System.Windows.Forms.TextBox maxBox5;
        private System.Windows.Forms.TextBox maxBox4;
        private System.Windows.Forms.TextBox maxBox3;
        private System.Windows.Forms.TextBox maxBox2;
        private System.Windows.Forms.TextBox maxBox1;
        /// <summary>
        /// Only minBox5 also has an Enter handler.
        /// </summary>
        private System.Windows.Forms.TextBox minBox5;
        private System.Windows.Forms.TextBox minBox4;
        private System.Windows.Forms.TextBox minBox3;
        private System.Windows.Forms.TextBox minBox2;
        private System.Windows.Forms.TextBox minBox1;
        private System.Windows.Forms.TextBox valueBox5;
        private System.Windows.Forms.TextBox valueBox4;
        private System.Windows.Forms.TextBox valueBox3;
        private System.Windows.Forms.TextBox valueBox2;
        private System.Windows.Forms.TextBox valueBox1;
        /// <summary>
        /// Sliders run from 0 to 100 with LargeChange 1. ValueChanged also fires when code sets
        /// Value, so OnSliderTrackScroll runs on programmatic updates as well as on drags. MouseUp
        /// is wired separately for the end of a drag.
        /// </summary>
        private System.Windows.Forms.TrackBar sliderTrack5;
        private System.Windows.Forms.TrackBar sliderTrack4;
        private System.Windows.Forms.TrackBar sliderTrack3;
        private System.Windows.Forms.TrackBar sliderTrack2;
        private System.Windows.Forms.TrackBar sliderTrack1;
        private System.Windows.Forms.Label minCaption;
        private System.Windows.Forms.Label maxCaption;
        private System.Windows.Forms.Label valueCaption;
        /// <summary>
        /// The five slider symbol lists are DropDownList style and share OnSliderSymbolChanged.
        /// </summary>
        private System.Windows.Forms.ComboBox sliderSymbolBox5;
        private System.Windows.Forms.ComboBox sliderSymbolBox4;
        private System.Windows.Forms.ComboBox sliderSymbolBox3;
        private System.Windows.Forms.ComboBox sliderSymbolBox2;
        private System.Windows.Forms.ComboBox sliderSymbolBox1;
        private System.Windows.Forms.Label sliderSymbolCaption;

        /// <summary>
        /// The Model, Macro and Document entries of each file submenu reuse the tab captions.
        /// Almost every menu item and toolbar button in the form routes to OnMacroMenuClick, so
        /// that handler dispatches on the sender; renaming or replacing an item affects that
        /// dispatch.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu1;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu1Model;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu1Macro;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu1Document;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu2;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu2Model;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu2Macro;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu2Document;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu3;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu3Model;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu3Item2;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu3Item3;
        private System.Windows.Forms.ToolStripSeparator fileSeparator1;
        /// <summary>
        /// fileMenuItem4 has no Click handler attached here.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem fileMenuItem4;
        private System.Windows.Forms.ToolStripSeparator fileSeparator2;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu5;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu5Model;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu5Macro;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu5Document;
        private System.Windows.Forms.ToolStripSeparator fileSeparator3;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu6;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu6Model;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu6Macro;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu6Document;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu7;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu7Model;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu7Macro;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu7Document;
        private System.Windows.Forms.ToolStripSeparator fileSeparator4;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu8;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu8Model;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu8Chart;
        private System.Windows.Forms.ToolStripSeparator fileSeparator5;
        private System.Windows.Forms.ToolStripMenuItem fileMenuItem9;
        private System.Windows.Forms.ToolStripSeparator fileSeparator6;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu10;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu10Item1;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu10Item2;
        private System.Windows.Forms.ToolStripMenuItem fileSubMenu10Item3;
        private System.Windows.Forms.ToolStripSeparator fileSeparator7;
        /// <summary>
        /// fileMenuItem11 shares its tooltip string with powerOffButton.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem fileMenuItem11;
        private System.Windows.Forms.ToolStripMenuItem fileMenuItem12;

        private System.Windows.Forms.ToolStripMenuItem modelSubMenu1;
        private System.Windows.Forms.ToolStripMenuItem modelSubMenu1Item1;
        private System.Windows.Forms.ToolStripMenuItem modelSubMenu1Item2;
        private System.Windows.Forms.ToolStripSeparator modelSeparator1;
        /// <summary>
        /// modelMenuItem2 shares its tooltip string with buildButton.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem modelMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem modelMenuItem3;
        private System.Windows.Forms.ToolStripSeparator modelSeparator2;
        private System.Windows.Forms.ToolStripMenuItem modelSubMenu4;
        private System.Windows.Forms.ToolStripMenuItem modelSubMenu4Item1;
        private System.Windows.Forms.ToolStripMenuItem modelSubMenu4Item2;
        private System.Windows.Forms.ToolStripSeparator modelSubMenu4Separator;
        private System.Windows.Forms.ToolStripMenuItem modelSubMenu4Item3;
        private System.Windows.Forms.ToolStripMenuItem modelSubMenu4Item4;
        private System.Windows.Forms.ToolStripMenuItem modelSubMenu4Item5;
        private System.Windows.Forms.ToolStripMenuItem modelMenuItem5;

        private System.Windows.Forms.ToolStripMenuItem menu3;
        private System.Windows.Forms.ToolStripMenuItem menu3SubMenu1;
        private System.Windows.Forms.ToolStripMenuItem menu3SubMenu1Item1;
        private System.Windows.Forms.ToolStripMenuItem menu3SubMenu1Item2;
        private System.Windows.Forms.ToolStripSeparator menu3Separator;
        private System.Windows.Forms.ToolStripMenuItem menu3Item2;
        private System.Windows.Forms.ToolStripMenuItem menu3Item3;
        private System.Windows.Forms.ToolStripMenuItem menu3Item4;

        private System.Windows.Forms.ToolStripMenuItem macroMenu;
        private System.Windows.Forms.ToolStripSeparator macroSeparator1;
        private System.Windows.Forms.ToolStripMenuItem macroMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem macroMenuItem2;
        private System.Windows.Forms.ToolStripSeparator macroSeparator2;
        private System.Windows.Forms.ToolStripMenuItem macroMenuItem3;
        /// <summary>
        /// macroMenuItem4 has no Click handler attached here.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem macroMenuItem4;

        private System.Windows.Forms.ToolStripMenuItem documentMenu;
        private System.Windows.Forms.ToolStripMenuItem documentMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem documentMenuItem2;
        private System.Windows.Forms.ToolStripSeparator documentSeparator;
        private System.Windows.Forms.ToolStripMenuItem documentMenuItem3;

        private System.Windows.Forms.ToolStripMenuItem menu6;
        private System.Windows.Forms.ToolStripMenuItem menu6Item1;
        private System.Windows.Forms.ToolStripMenuItem menu6Item2;
        private System.Windows.Forms.ToolStripMenuItem menu6Item3;
        private System.Windows.Forms.ToolStripMenuItem menu6Item4;
        private System.Windows.Forms.ToolStripMenuItem menu6Item5;
        private System.Windows.Forms.ToolStripSeparator menu6Separator;
        private System.Windows.Forms.ToolStripMenuItem menu6Item6;

        /// <summary>
        /// Many toolbar buttons share one Text string and show only an image, so their tooltips are
        /// what tell them apart.
        /// </summary>
        private System.Windows.Forms.ToolStripButton powerOffButton;
        private System.Windows.Forms.ToolStripSeparator toolSeparator1;
        private System.Windows.Forms.ToolStripButton openFileButton;
        private System.Windows.Forms.ToolStripButton openAuxButton;
        private System.Windows.Forms.ToolStripButton saveButton;
        private System.Windows.Forms.ToolStripButton clipboardButton;
        private System.Windows.Forms.ToolStripSeparator toolSeparator2;
        private System.Windows.Forms.ToolStripButton buildButton;
        private System.Windows.Forms.ToolStripSeparator toolSeparator3;
        private System.Windows.Forms.ToolStripButton playButton;
        private System.Windows.Forms.ToolStripButton fitButton;
        private System.Windows.Forms.ToolStripSeparator toolSeparator4;
        private System.Windows.Forms.ToolStripButton diagramButton;
        private System.Windows.Forms.ToolStripButton scaleButton;
        private System.Windows.Forms.ToolStripButton zoomResetButton;
        private System.Windows.Forms.ToolStripButton zoomInButton;
        private System.Windows.Forms.ToolStripButton zoomOutButton;
        private System.Windows.Forms.ToolStripSeparator toolSeparator5;
        /// <summary>
        /// chartAuxButton starts disabled, as do copyButton, deleteButton, nameBox, shapeTypeBox
        /// and textModeButton; something must enable them at run time.
        /// </summary>
        private System.Windows.Forms.ToolStripButton chartAuxButton;
        private System.Windows.Forms.ToolStripSeparator toolSeparator6;
        private System.Windows.Forms.ToolStripLabel nameLabel;
        private System.Windows.Forms.ToolStripSeparator toolSeparator7;
        private System.Windows.Forms.ToolStripLabel shapeTypeLabel;
        private System.Windows.Forms.ToolStripSeparator toolSeparator8;
        private System.Windows.Forms.ToolStripSeparator toolSeparator9;
        private System.Windows.Forms.ToolStripButton copyButton;
        private System.Windows.Forms.ToolStripSeparator toolSeparator10;
        private System.Windows.Forms.ToolStripButton deleteButton;
        private System.Windows.Forms.ToolStripSeparator toolSeparator11;
        /// <summary>
        /// textModeButton shows text, not its image, in a bold font.
        /// </summary>
        private System.Windows.Forms.ToolStripButton textModeButton;
        private System.Windows.Forms.ToolStripSeparator toolSeparator12;

        /// <summary>
        /// These items make up gridContextMenu. gridMenuItem4 has no Click handler attached here.
        /// </summary>
        private System.Windows.Forms.ToolStripSeparator gridSeparator1;
        private System.Windows.Forms.ToolStripMenuItem gridDeleteItem;
        private System.Windows.Forms.ToolStripMenuItem gridCopyItem;
        private System.Windows.Forms.ToolStripSeparator gridSeparator2;
        private System.Windows.Forms.ToolStripMenuItem gridMenuItem3;
        private System.Windows.Forms.ToolStripSeparator gridSeparator3;
        private System.Windows.Forms.ToolStripMenuItem gridMenuItem4;

        /// <summary>
        /// The add menu items draw their images unscaled (ImageScaling None) and all route to
        /// OnMacroMenuClick.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem addItem1;
        private System.Windows.Forms.ToolStripMenuItem addParameterItem;
        private System.Windows.Forms.ToolStripMenuItem addResultItem;
        private System.Windows.Forms.ToolStripMenuItem addTransferItem;
        private System.Windows.Forms.ToolStripMenuItem addToolItem;
        private System.Windows.Forms.ToolStripMenuItem addEffectItem;
        private System.Windows.Forms.ToolStripMenuItem addPatientItem;
        private System.Windows.Forms.WebBrowser helpBrowser;
        private System.Windows.Forms.SplitContainer diagramSplit, mainSplitter, codeSplitter, editorSplitter, chartSplitter;
        private System.Windows.Forms.RichTextBox errorTextBox, codeNotesBox, secondNotesBox;
        private System.Windows.Forms.TabPage documentTab, chartTab;
        private ActiproSoftware.SyntaxEditor.SyntaxEditor SecondSyntaxEditor;
        private SpreadsheetGear.Windows.Forms.WorkbookView chartWorkbookView;
        private System.Windows.Forms.Label plotRangeLabel, plotXLabel;
        private System.Windows.Forms.ComboBox plotXComboBox;
        private System.Windows.Forms.HScrollBar plotScrollBar;
        private System.Windows.Forms.GroupBox resultGroup, parameterGroup;
        private System.Windows.Forms.ToolStripMenuItem fileMenu, openMenuItem;
        private System.Windows.Forms.ToolStripSeparator debugSeparator;
        private System.Windows.Forms.OpenFileDialog openDialog;
        private System.Windows.Forms.SaveFileDialog saveDialog;
        private System.Windows.Forms.ToolStripButton miniChartsButton, covariateButton, BayesButton, backButton, workbookToggleButton,
            auxToggleButton, firstSymbolButton, secondSymbolButton, rulerToggleButton;
        private System.Windows.Forms.ToolStripTextBox nameBox;
        private System.Windows.Forms.ToolStripComboBox shapeTypeBox;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel modeStatusLabel, StatusLabel;
        private System.Windows.Forms.ContextMenuStrip gridContextMenu, addMenu;
        private System.Windows.Forms.Timer StatusTimer;

        #endregion
    }
}
