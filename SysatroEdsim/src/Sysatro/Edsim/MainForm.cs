/*
 * Builds the application's main window. The constructor fills the designer controls and then wires
 * its helpers from them. These are three loggers, each bound to its own text pane, a progress
 * reporter, a GuiState that receives every menu and tool surface, a culture for number parsing,
 * and two .NET DOM resolvers. A fixed sequence of initialization helpers follows, then the
 * recent-files list and a final ResetModel(false). The many control arrays start empty and are
 * filled later, while the long tail of fields holds the designer's controls for tabs, menus,
 * toolbars, editors, workbook views and parameter panels.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Web.Services;
using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.SyntaxEditor.Addons.DotNet.Dom;
using MindFusion.Diagramming;
using MindFusion.Diagramming.WinForms;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Dialogs;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.OutSsg;
using Sysatro.Edsim.PluLib;


namespace Sysatro.Edsim
{
	//
	// The MainForm class creates the main form.
	//
	public partial class MainForm : Form
	{
		/// <summary>
		/// Every step reads fields set by an earlier step, so the statement order matters, and
		/// ResetModel is called only after plugins and the recent-files list exist.
		/// </summary>
		public MainForm()
		{
			// Must run first: every designer control read below, such as mainTabs, workbookView
			// and the text panes, is null until it has run.
			InitializeComponent();

			// Reuses the instance exposed by ModelInfo.Instance instead of constructing a new
			// ModelInfo.
			modelInfo = ModelInfo.Instance;

			// Each tab logs into its own pane: model, macro script, object source.
			logger = new Logger(errorTextBox);
			compileLog = new Logger(codeNotesBox);
			objectLogger = new Logger(secondNotesBox);

			// Progress is reported through modeStatusLabel, the same status-strip label area the
			// user sees.
			progressBar = new ProBar(modeStatusLabel, 30);

			// The two context menus are passed together as one array, next to the main menu and
			// tool strip, so GuiState is handed every command surface in a single call.
			guiState = new GuiState(this, mainTabs, mainMenu, new[] { gridContextMenu, addMenu }, mainToolStrip);

			// Replaces the field initializer's CultureInfo.CurrentCulture with the workbook set's
			// culture, so numbers typed into the form parse with the same decimal separator the
			// spreadsheet uses.
			culture = workbookView.ActiveWorkbookSet.Culture;
			// A factor of 1 means no scaling applied yet.
			scaleFactor = 1;
			// The size the window is scaled against.
			minValue = mainTabs.ClientSize.Width;
			// minValue receives the tab control's client width and maxValue its client height,
			// read once here after layout by InitializeComponent, so later resizing does not
			// change them.
			maxValue = mainTabs.ClientSize.Height;

			// On non-tablet builds keyboard stays null, and any code using it has to check for
			// null first.
			keyboard = Program.TABLET ? new VirtualKeyboard(this) : null;

			// Both resolvers exist before InitializeSyntaxEditors runs on the next lines.
			projectResolver = new DotNetProjectResolver();
			SecondProjectResolver = new DotNetProjectResolver();

			// These seven helpers run after all loggers, resolvers and culture are in place;
			// changing their order could let one read state another has not set yet.
			InitializeSyntaxEditors();
			InitializeWorkbook();
			InitSliderControls();
			CollapseChartPanel();
			ApplyStartupSettings();
			BuildObjectMenu();
			InitializePlugins();

			// The MRU file sits beside the syntax editor cache: for a cache path
			// Data\Cache\dom.bin the list file is Data\Cache\Edsim.mru. Path.GetDirectoryName
			// returns null for a root path, and Path.Combine would then throw.
			recentFiles = MruList.Load(Path.Combine(Path.GetDirectoryName(Program.SyntaxEditorCachePath), "Edsim.mru"), fileMenuItem4);
			// The handler is attached only after loading, so clicks are handled only once the list
			// is fully built.
			recentFiles.Click += OnRecentFileClick;

			ResetModel(false);
		}


		/// <summary>
		/// Not assigned in the constructor, so it is null until set.
		/// </summary>
		private Sysatro.Edsim.OutSsg.SsgOutput ssgOutput;

		/// <summary>
		/// These arrays start with length zero rather than null, so loops and Length checks over
		/// them work before any controls are added.
		/// </summary>
		private ComboBox[] comboBoxes = new ComboBox[0];
		private TextBox[] inputBoxes = new TextBox[0];
		private TextBox[] valueBoxes = new TextBox[0];
		private TextBox[] labelBoxes = new TextBox[0];
		private CheckBox[] checkBoxes = new CheckBox[0];
		private TrackBar[] trackBars = new TrackBar[0];
		private Label[] captionLabels = new Label[0];
		private Label[] unitLabels = new Label[0];
		private NumericUpDown[] numericBoxes = new NumericUpDown[0];
		private ComboBox[] choiceCombos = new ComboBox[0];
		private TextBox[] formulaBoxes = new TextBox[0];
		private Label[] hintLabels = new Label[0];
		private bool[] enabledFlags = new bool[0];
		/// <summary>
		/// Not assigned in the constructor.
		/// </summary>
		private Sysatro.Edsim.PluLib.PlugMan plugManager;
		/// <summary>
		/// Set to 1 by the constructor.
		/// </summary>
		private double scaleFactor;
		private EdsimCommandManager commandManager;
		private ContextMenuStrip contextMenu2;
		private string lastPath;
		/// <summary>
		/// Null until assigned; the constructor never sets it.
		/// </summary>
		private List<IRange> fieldList;

		//
		// Syntax editor dom resolvers
		//
		private DotNetProjectResolver projectResolver;
		/// <summary>
		/// A second resolver kept apart from projectResolver, so the two editors' type information
		/// does not mix.
		/// </summary>
		private DotNetProjectResolver SecondProjectResolver;

		/// <summary>
		/// Created in the constructor with modeStatusLabel.
		/// </summary>
		private ProBar progressBar;

		//
		// Application state
		//
		private GuiState guiState;
		/// <summary>
		/// Assigned from MruList.Load only after InitializePlugins has run.
		/// </summary>
		private MruList recentFiles;
		private MenuItem extraMenuItem;
		private ToolStripMenuItem recentFilesMenu;

		/// <summary>
		/// minValue and maxValue both start at 0.0, so the range has zero width until they
		/// are set. Nothing in these fields keeps the minimum at or below the maximum.
		/// </summary>
		private double minValue;
		/// <summary>
		/// After construction this holds the tab control's client height, not a range bound.
		/// </summary>
		private double maxValue;

		//
		// Controllers
		//
		private ModelInfo modelInfo;
		/// <summary>
		/// logger writes to errorTextBox, compileLog to codeNotesBox and objectLogger to
		/// secondNotesBox.
		/// </summary>
		private Logger logger;
		private Logger compileLog;
		private Logger objectLogger;


		//
		// File names
		//
		private string captionTitle;
		/// <summary>
		/// captionTitle, iObjectMacroPath and currentFilePath are null until assigned. Path.Combine throws
		/// ArgumentNullException when given a null part.
		/// </summary>
		private string iObjectMacroPath;
		/// <summary>
		/// Null until a file is opened or saved by code outside the constructor.
		/// </summary>
		private string currentFilePath;
		/// <summary>
		/// Not set in the constructor.
		/// </summary>
		private string captionMacroText;

		//
		// Run state: the Escape watcher thread sets cancelRequested
		//
		private volatile bool cancelRequested;
		/// <summary>
		/// volatile makes each write visible to other threads, but a read followed by a write is
		/// not atomic, so updates should be single assignments.
		/// </summary>
		private volatile bool isDirty;

		//
		// Merging: the host's application data kept aside, and the object a meta model replaces
		//
		private Dictionary<string, string> savedAppXml;
		/// <summary>
		/// Null while no merge is in progress, as far as the constructor sets it.
		/// </summary>
		private TObject mergeTargetObject;

		// Log prefix when Bayes is switched off for a zero population value or SD
		private const string SgfConstraint = "Bayes switched off (zero population value or SD): ";

		// Shape of a mini-chart node
		private const string SSH_STRING_1 = "Rectangle";


		//
		// Show a splash screen during startup.
		//
		private static SplashScreen splashScreen;




		//
		//  Decimal point in current culture
		//
		private CultureInfo culture = CultureInfo.CurrentCulture;



		//
		// Number styles accepting decimal points and scientific notation.
		//
		private NumberStyles numberStyles = NumberStyles.Float;


		//
		// Virtual keyboard support
		//
		private VirtualKeyboard keyboard;


		//
		// Component created by designer
		//
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Its client size at construction becomes the pair of reference dimensions stored in
		/// minValue and maxValue.
		/// </summary>
		private TabControl mainTabs;
		private TabPage macroTab;
		private MenuStrip mainMenu;
		private ToolStripMenuItem fileMenuItem;
		private TabPage resultsTab;
		private TabPage modelTab;
		private OpenFileDialog openFileDialog;
		private ToolStripMenuItem editMenuItem;
		private TabPage editorTab;
		private SaveFileDialog saveFileDialog;
		private ToolStrip mainToolStrip;
		private StatusStrip statusBar;
		private ToolStripStatusLabel statusLabel;
		private ToolStripButton newButton;
		private ToolStripButton openButton;
		private ToolStripButton printButton;
		private ToolStripSeparator separator1;
		private ToolStripButton undoButton;
		private ToolStripSeparator separator2;
		private ToolStripMenuItem viewMenuItem;
		private ToolStripButton redoButton;
		private ToolStripSeparator separator3;
		private ToolStripMenuItem runMenuItem;
		private ToolStripMenuItem stepMenuItem;
		private ToolStripMenuItem resetMenuItem;
		private ToolStripMenuItem optionsMenuItem;
		private ToolStripSeparator separator4;
		private ToolStripSeparator separator5;
		private ToolStripMenuItem helpMenuItem;
		private ToolStripMenuItem aboutMenuItem;
		private ToolStripSeparator separator6;
		private ToolStripMenuItem recentMenuItem;
		private ToolStripMenuItem exportMenuItem;
		private ToolStripMenuItem importMenuItem;
		private ToolStripSeparator separator7;
		private ToolStripMenuItem printMenuItem;
		private ToolStripMenuItem copyMenuItem;
		private ToolStripMenuItem pasteMenuItem;
		private ToolStripMenuItem cutMenuItem;
		private ToolStripMenuItem selectAllMenuItem;
		private ToolStripMenuItem deleteMenuItem;
		private ToolStripMenuItem insertMenuItem;
		private ToolStripMenuItem formatMenuItem;
		private ToolStripMenuItem toolsMenuItem;
		private ToolStripMenuItem windowMenuItem;
		private ToolStripMenuItem zoomMenuItem;
		private ToolStripMenuItem layoutMenuItem;
		private ToolStripMenuItem debugMenuItem;
		private ToolStripMenuItem modelMenuItem;
		private ToolStripSeparator separator8;
		private ToolStripSeparator separator9;
		private ToolStripMenuItem exitMenuItem;
		private ToolStripButton runButton;
		private ToolStripMenuItem gridMenuItem;
		private ToolStripMenuItem verifyMenuItem;
		private ToolStripMenuItem solveMenuItem;
		private ToolStripMenuItem reportMenuItem;
		private ToolStripMenuItem chartMenuItem;
		private ToolStripMenuItem graphMenuItem;
		private ToolStripMenuItem diagramMenuItem;
		private ToolStripSeparator separator10;
		private ToolStripMenuItem settingsMenuItem;
		private ToolStripSeparator separator11;
		private SplitContainer ModelSplit;
		private MindFusion.Diagramming.Diagram diagram;
		/// <summary>
		/// Its ActiveWorkbookSet supplies the culture used for parsing numbers.
		/// </summary>
		private WorkbookView workbookView;
		private ShapeToolBar shapeToolBar;
		private ToolStripSeparator separator12;
		private ToolStripButton cutButton;
		private ToolStripButton pasteButton;
		private ToolStripSeparator separator13;
		private ToolStripButton imageButton;
		private ToolStripComboBox typeComboBox2;
		private ToolStripLabel zoomLabel;
		private ToolStripTextBox nameTextBox;
		private ToolStripSeparator separator14;
		private ToolStripLabel searchLabel;
		private ToolStripSeparator separator15;
		private ToolStripButton alignLeftButton;
		private ToolStripButton alignRightButton;
		private ToolStripButton alignTopButton;
		private ToolStripSeparator separator16;
		private ToolStripButton boldButton;
		private ToolStripButton italicButton;
		private ToolStripSeparator separator17;
		private ToolStripButton ModelSaveButton;
		private SplitContainer ChartSplit;
		private DiagramView diagramView;
		private RichTextBox ObjectTextBox;
		private ToolStripButton BayesToolButton;
		private SplitContainer codeSplitContainer;
		/// <summary>
		/// Paired with reportEditor; both are prepared by InitializeSyntaxEditors.
		/// </summary>
		private SyntaxEditor codeEditor;
		private RichTextBox SimTextBox;
		private SplitContainer objectSplit;
		private SyntaxEditor reportEditor;
		private RichTextBox FitTextBox;
		private ToolStripMenuItem projectMenuItem;
		private ToolStripMenuItem newProjectMenuItem;
		private ToolStripMenuItem closeMenuItem;
		private ToolStripSeparator separator18;
		private ToolStripMenuItem saveAsMenuItem;
		private ToolStripMenuItem renameMenuItem;
		private ToolStripMenuItem duplicateMenuItem;
		private ToolStripButton actionButton;
		private ToolStripButton refreshButton;
		private ToolStripSeparator separator19;
		private ToolStripButton previewButton;
		private ToolStripMenuItem editorMenuItem;
		private ToolStripMenuItem lineNumbersMenuItem;
		private ToolStripMenuItem wordWrapMenuItem;
		private ToolStripMenuItem fontMenuItem;
		private ToolStripSeparator separator20;
		private TabPage logTabPage;
		private RichTextBox NotesBox;
		private ToolStripStatusLabel positionStatusLabel;
		private ToolStripStatusLabel statusLabel2;
		private HScrollBar columnScrollBar;
		private ToolStripMenuItem findMenuItem;
		private ToolStripMenuItem replaceMenuItem;
		private ToolStripMenuItem gotoMenuItem;
		private ToolStripMenuItem bookmarkMenuItem;
		private ContextMenuStrip contextMenu;
		private ToolStripMenuItem contextCutMenuItem;
		private ToolStripMenuItem contextCopyMenuItem;
		private ToolStripMenuItem contextPasteMenuItem;
		private ToolStripSeparator separator21;
		private ToolStripMenuItem contextDeleteMenuItem;
		private ToolStripSeparator separator22;
		private ToolStripMenuItem contextPropertiesMenuItem;
		private ToolStripStatusLabel messageStatusLabel;
		/// <summary>
		/// With only System.Windows.Forms imported, this is the Forms timer, so its Tick runs on
		/// the UI thread and may touch controls directly.
		/// </summary>
		private Timer blinkTimer;
		private ToolStripMenuItem tabsMenuItem;
		private ToolStripMenuItem closeAllMenuItem;
		private ToolStripMenuItem nextTabMenuItem;
		private ToolStripMenuItem previousTabMenuItem;
		private ToolStripStatusLabel timeStatusLabel;
		private ToolStripSeparator separator23;
		private ToolStripMenuItem aboutSplashMenuItem;
		private SplitContainer detailsSplitContainer;
		private ToolStripButton exportButton;
		private GroupBox parametersGroupBox;
		private TextBox minimumTextBox;
		private TextBox maximumTextBox;
		private Label unitsLabel;
		private TextBox defaultTextBox;
		private TrackBar lowerTrackBar;
		private TrackBar upperTrackBar;
		private TrackBar sliderTrackBar;
		private TrackBar gainTrackBar;
		private Label minimumLabel;
		private Label maximumLabel;
		private Label defaultLabel;
		private CheckBox enabledCheckBox;
		private Label typeLabel;
		private TextBox descriptionTextBox;
		private TextBox unitsTextBox;
		private Label stepLabel;
		private TrackBar stepTrackBar;
		private TextBox initialTextBox;
		private ComboBox typeComboBox;
		private ComboBox scopeComboBox;
		private ComboBox distributionComboBox;
		private ComboBox sourceComboBox;
		private Label distributionLabel;
		private ComboBox unitComboBox;
		private GroupBox observationsGroupBox;
		private Label countLabel;
		private Label valueLabel;
		private TextBox valueTextBox;
		private TextBox weightTextBox;
		private Label weightLabel;
		private TextBox dateTextBox;
		private Label dateLabel;
		private TextBox sampleTextBox;
		private Label sampleLabel;
		private Label errorLabel;
		private Label noteLabel;
		private TextBox noteTextBox;
		private ComboBox modeComboBox;
		private ComboBox kindComboBox;
		private ComboBox categoryComboBox;
		private ComboBox groupComboBox;
		private Label groupLabel;
		private ComboBox levelComboBox;
		private CheckBox selectedCheckBox;
		private CheckBox visibleCheckBox;
		private Label titleLabel;
		private Label subtitleLabel;
		private TextBox firstTextBox;
		private TextBox secondTextBox;
		private TextBox thirdTextBox;
		private TextBox fourthTextBox;
		private TextBox fifthTextBox;
		private TextBox sixthTextBox;
		private Label footerLabel;
		private CheckBox repeatCheckBox;
		private TextBox prefixTextBox;
		private TextBox suffixTextBox;
		private TextBox formulaTextBox;
		private Label formulaLabel;
		private Label rangeLabel;
		private Label scaleLabel;
		private Label offsetLabel;
		private CheckBox autoCheckBox;
		private Label precisionLabel;
		private NumericUpDown precisionUpDown;
		private NumericUpDown decimalsUpDown;
		private NumericUpDown spacingUpDown;
		private NumericUpDown marginUpDown;
		private Label marginLabel;
		private Label widthLabel;
		private Label heightLabel;
		private Label depthLabel;
		private NumericUpDown depthUpDown;
		private ToolStripMenuItem dataMenuItem;
		private ToolStripMenuItem simulationMenuItem;
		private ToolStripMenuItem scenarioMenuItem;
		private ToolStripMenuItem batchMenuItem;
		private ToolStripMenuItem histogramMenuItem;
		private ToolStripSeparator separator24;
		private SplitContainer resultsSplitContainer;
		/// <summary>
		/// A second SpreadsheetGear view, separate from workbookView; the culture is read only from
		/// workbookView.
		/// </summary>
		private WorkbookView chartView;
		private ToolStripButton rerunButton;
		private Label resultsLabel;
		private ComboBox resultsComboBox;
		private HScrollBar resultsScrollBar;
		private Label progressLabel;
		private ToolStripMenuItem cascadeMenuItem;
		private ToolStripMenuItem tileMenuItem;
		private ToolStripMenuItem arrangeMenuItem;
		private ToolStripSeparator separator25;
		private ToolStripMenuItem fullScreenMenuItem;
		private ToolStripMenuItem toolbarMenuItem;
		private ToolStripMenuItem statusBarMenuItem;
		private ToolStripSeparator separator26;
		private ToolStripMenuItem logMenuItem;
		/// <summary>
		/// Last of the designer-created controls.
		/// </summary>
		private ToolStripSeparator separator27;

	}

} // end of namespace
