/*
 * Runs the simulation page of the plug-in. SimulationInit binds the chart, its axes and many named
 * cells from the wsSimulation, wsBar and wsSim sheets into fields. SimulationUpdate expands the
 * model's events, keeps the start events, resets the navigation cells and index, and then calls
 * PreSet and Simulate to draw the chart. SimulationChange routes a cell edit by the defined name
 * of the changed range, and SimulationAction routes a button click by shape name to handlers such
 * as ChangePage, ChangeIndex, ChangeRef, PrintReport, SaveCurve, LoadCurve and AnnotateChart. The
 * other fields are workbook, sheet and control handles shared across the partial class.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Sysatro.Dialogs;
using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.OutSsg;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.TheLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.DatLib;
using Sysatro.Edsim.DosLib;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.PatLib;
using Sysatro.Edsim.MwpLib;
using Sysatro.Edsim.NumLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.XmlLib;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Drawing.Printing;
using SpreadsheetGear.Windows.Forms;

namespace Sysatro.Edsim.PlugIns

{
    public partial class MwPharm: PlugInGear
    {
// SIMULATION  ************************************************************
    private TWorkModel clone;
    /// <summary>
    /// Chart handles are taken from the "chtSim" shape in SimulationInit, so they are null until
    /// that method has run.
    /// </summary>
    private IChart chtSim;
    private IShape shpSim;
    private IAxis axisX, axisY;
    private ISeriesCollection series;
    private SsgOutput sgAdapter;
    /// <summary>
    /// Each range is looked up by its defined name in SimulationInit; the cursor and marker cells
    /// come from wsBar, "output" comes from wsSim, and the txtSim cells come from wsSimulation.
    /// </summary>
    private IRange
        output,
        rngCursorX,rngCursorY,rngCursorX0,rngCursorY0,
        txtMarkerX,txtMarkerY,txtMarkerX0,
        txtSimDate,txtSimTime,txtSimSpan,txtSimConc,txtSimCave,txtSimEffect,
        txtSimAUC,txtSimAUCC,txtSimCcr,txtSimCLcr,txtSimCLcrN,txtSimBsa,
        txtSimLbmc,txtSimBw,txtSimTotal,txtSimCI,txtSimINI,
        txtSimPage,txtSimScaleX,txtSimScaleY,txtSimN0;
    /// <summary>
    /// SimulationUpdate resets index to 0 before each new simulation.
    /// </summary>
    private int
        iTime,iConc,iCave,iEffect,iAUC,iAUCC,
        iCcr,iCLcr,iCLcrN,iBsa,iLbmc,iBw,iTotal,
        iConcLo,iConcUp,iConcIn,
        index,indexMax,pnum;
    private double
        psize,xMin,xMax,factorX,AUCCref;
    /// <summary>
    /// Rebuilt on each SimulationUpdate from the expanded event list, so it holds only events whose
    /// Type is EventType.On.
    /// </summary>
    private List<TEvent> onEvents;

    /// <summary>
    /// Builds a print document for the active sheet of wbPlugin and shows it in a modal preview
    /// owned by form, passing the dialog a Report.xlsx path in the application's startup folder.
    /// </summary>
    private void PrintReport()
    {
    // The file name is joined to StartupPath with a literal backslash, since StartupPath carries
    // no trailing separator.
    string sFullName = Application.StartupPath + @"\Report.xlsx";
    SpreadsheetGear.Drawing.Printing.WorkbookPrintDocument doc = CreatePrintDocument(wbPlugin);
    CustomPrintPreviewDialog dialog = new CustomPrintPreviewDialog(wbPlugin.ActiveWorksheet, sFullName);
    dialog.Document = doc;
    dialog.ShowDialog(form);
    }

    /// <summary>
    /// Only the workbook's active sheet goes into the document, wrapped as a one-item list of
    /// IPrintable.
    /// </summary>
    private WorkbookPrintDocument CreatePrintDocument(IWorkbook workbook)
    {
    var doc = new WorkbookPrintDocument(new List<IPrintable> { workbook.ActiveSheet });

    return doc;
    }
    
    /// <summary>
    /// The chart must be read from its shape before the axes and series can be taken from it.
    /// </summary>
    private void SimulationInit()
    {
    shpSim = wsSimulation.Shapes["chtSim"];
    chtSim = shpSim.Chart;
    axisX = chtSim.Axes[AxisType.Category,AxisGroup.Primary];
    axisY = chtSim.Axes[AxisType.Value,AxisGroup.Primary];
    series = chtSim.SeriesCollection;
    factorX = 1.0;
    output = wsSim.Range["output"];
    rngCursorX = wsBar.Range["rngCursorX"];
    rngCursorY = wsBar.Range["rngCursorY"];
    rngCursorX0 = wsBar.Range["rngCursorX0"];
    rngCursorY0 = wsBar.Range["rngCursorY0"];
    txtMarkerX = wsBar.Range["txtMarkerX"];
    txtMarkerY = wsBar.Range["txtMarkerY"];
    txtMarkerX0 = wsBar.Range["txtMarkerX0"];
    txtSimDate = wsSimulation.Range["txtSimDate"];
    txtSimTime = wsSimulation.Range["txtSimTime"];
    txtSimSpan = wsSimulation.Range["txtSimSpan"];
    txtSimConc = wsSimulation.Range["txtSimConc"];
    txtSimCave = wsSimulation.Range["txtSimCave"];
    txtSimEffect = wsSimulation.Range["txtSimEffect"];
    txtSimAUC = wsSimulation.Range["txtSimAUC"];
    txtSimAUCC = wsSimulation.Range["txtSimAUCC"];
    txtSimCcr = wsSimulation.Range["txtSimCcr"];
    txtSimCLcr = wsSimulation.Range["txtSimCLcr"];
    txtSimCLcrN = wsSimulation.Range["txtSimCLcrN"];
    txtSimBsa = wsSimulation.Range["txtSimBsa"];
    txtSimLbmc = wsSimulation.Range["txtSimLbmc"];
    txtSimBw = wsSimulation.Range["txtSimBw"];
    txtSimTotal = wsSimulation.Range["txtSimTotal"];
    txtSimCI = wsSimulation.Range["txtSimCI"];
    txtSimINI = wsSimulation.Range["txtSimINI"];
    txtSimPage = wsSimulation.Range["txtSimPage"];
    txtSimScaleX = wsSimulation.Range["txtSimScaleX"];
    txtSimScaleY = wsSimulation.Range["txtSimScaleY"];
    txtSimN0 = wsSimulation.Range["txtSimN0"];
    // The time readout is shown as 24-hour hours and minutes.
    txtSimTime.NumberFormat = "HH:mm";
    // A temporary SsgOutput bound to "Simulation.chtSim" clears the chart; SimulationUpdate later
    // passes the same identifier to Simulate.
    new SsgOutput(view,"Simulation.chtSim").Clear();
    // Hidden rows and columns of the source data are left out of the plot.
    chtSim.PlotVisibleOnly = true;
    }
    
    private bool SimulationUpdate()
    {
    UpdateWindow(wsSimulation);
    ((TModel)model).ExpandEvents();
    // Only start events (doses and infusion starts) count as doses for navigation. ExpandEvents
    // runs first, so this list is taken from the expanded event list.
    onEvents = ((TModel)model).Events.Where(evt => evt.Type == EventType.On).ToList();
    // Each checkbox cell sits two columns to the left of its text cell, and both start unchecked.
    SpecialCells.SetCheckBox(false, txtSimCI.Offset(0,-2));
    SpecialCells.SetCheckBox(false, txtSimINI.Offset(0,-2));
    txtSimPage.Value = "Full";
    txtMarkerX.Value = 0;
    txtMarkerX0.Value = 0;
    // The reference number is 1 when at least one start event exists and 0 when there are none;
    // for example, three doses give 1 and an empty history gives 0.
    txtSimN0.Value = onEvents.Count == 0 ? 0 : 1;
    // Selecting the cell puts the cursor on the reference number after a refresh.
    txtSimN0.Select();
    // index must be reset before PreSet and Simulate run.
    index = 0;
    PreSet();
    Simulate("Simulation.chtSim");
    return true;
    }

    private void SimulationChange(IRange range)
    {
    // A range with no defined name becomes an empty string, so it falls through to Special.
    string sName = (range.Name==null) ? "" : range.Name.Name;

    // For example, editing the cell named txtSimScaleY runs SetScaleY, while any unlisted name
    // goes to Special.
    switch(sName)
      {
      case "txtSimSpan":
        SetSpan();
        break;
      case "txtSimPage":
        SetPage();
        break;
      case "txtSimScaleX":
        SetScaleX();
        break;
      case "txtSimScaleY":
        SetScaleY();
        break;
      case "txtSimN0":
        SetRef();
        break;
      default:
        Special(range);
        break;
      }
    }
    
    /// <summary>
    /// Buttons are matched by shape name; R and L buttons step forward and back by 1 or by 100, and
    /// any unknown name is ignored.
    /// </summary>
    private void SimulationAction(IShape shape,ShapeActionEventArgs e)
    {
    switch(shape.Name)
      {
      case "butSimRP":
        ChangePage(1);
        break;
      case "butSimLP":
        ChangePage(-1);
        break;
      case "butSimR1":
        ChangeIndex(1);
        break;
      case "butSimR2":
        ChangeIndex(100);
        break;
      case "butSimL1":
        ChangeIndex(-1);
        break;
      case "butSimL2":
        ChangeIndex(-100);
        break;
      case "butSimR0":
        ChangeRef(1);
        break;
      case "butSimL0":
        ChangeRef(-1);
        break;
      case "butSimReport":
        PrintReport();
        break;
      case "butSimEdit":
        ShowExplorer();
        break;
      case "butSimSave":
        SaveCurve();
        break;
      case "butSimLoad":
        LoadCurve();
        break;
      case "butSimText":
        // Passes false to AnnotateChart for the text button.
        AnnotateChart(false);
        break;
      }
    }

// USER - specific object names *******************************************
     
    private ShapeCheckBox chxUser,chxExact,chxP1,chxP2,chxP3,chxP4;
    /// <summary>
    /// Checkbox shapes on the dosing and history sheets, handled through the ShapeCheckBox wrapper.
    /// </summary>
    private ShapeCheckBox chxMin,chxMax,chxAve,chxSS,chxTmax,chxTmin;
    private ShapeCheckBox chxSingle,chxForced,chxLog,chxEVTmax;
    private IShape txtChartTitle;
    /// <summary>
    /// History table ranges, one range per column of dose and observation data.
    /// </summary>
    private IRange rngHisData,rngHisDaTi,rngHisEvt,rngHisObs;
    private IRange rngHisDate,rngHisTime,rngHisRoas,rngHisEval,rngHisUnit;
    private IRange rngHisNevt,rngHisTint,rngHisTdur,rngHisConc,rngHisWeight;
    private IRange rngHisCreat,rngHisLiver,rngHisEffect,rngHisNote;
    private IRange tabHisData;
    private IRange rngRefPlot;
    private IRange txtError,txtDrug,txtInput,txtTdur,txtRef,txtVar,txtLoad,txtDose,txtTint,txtNdos,txtpSS,txtTmin,txtTmax;
    private IRange labTmin,labTmax,labMin,labMax,txtMin,txtMax,txtAve,txtVmin,txtVmax,txtVave,txtFTint,txtLTarget,txtMTarget,txtTarget;
    private IRange txtAlgo,txtSpeed,txtpSST,txtTinf,txtTtop,txtTdal,txtDoseUnit,txtTimeUnit,txtTimeOut,txtTintMax,txtEps;
    private IRange txtNmax,txtOmax,txtITmax,DoseUnits,TimeUnits,Output;
    private IShape butInsertDose;
    /// <summary>
    /// Two separate Regimen instances, reg and simreg, are kept as fields.
    /// </summary>
    private Regimen reg,simreg;
    private TInput input;
    private TReference robj;
    private TParameter[] Parms;
    private TVariable myvar;
    /// <summary>
    /// Ndat is a long, while Offset and perc are int.
    /// </summary>
    private long Ndat;
    private int Offset,perc;

// CUSTOM Data members **************************************************

    private IChart chtFit;
    /// <summary>
    /// Readout cells for fit statistics such as WSS, RMS, R2 and Akaike.
    /// </summary>
    private IRange txtFitAlgo,txtFitNitr,txtFitWSS,txtFitRMS,txtFitR2,txtFitAkaike,txtFitParErr,txtFitVarErr;
    private IRange rngFitStats,tabFitParms;
    private IShape butFit;
    private ShapeCheckBox chxFitBayes,chxFitFilter;
    /// <summary>
    /// Counters used by the fitting page.
    /// </summary>
    private int nFitPar,nFitBay,nFitObs,nFitObd;

// CASE - specific object names *******************************************

    private IRange rngCaseFields,rngCaseDrugFields,rngCaseModelFields,rngCaseCaseFields;
    private IShape shpDrug,shpModel,shpCase;
    /// <summary>
    /// List box controls for the drug, model and case tables.
    /// </summary>
    private IControlFormat lstDrug,lstModel,lstCase;
    private ShapeCheckBox chxDrugName,chxModelName,chxCaseDate,chxCaseDrug;
    /// <summary>
    /// Filter cells, each paired with a checkbox of the same suffix.
    /// </summary>
    private IRange filDrugName,filModelName,filCaseDate,filCaseDrug;
    private IRange txtDrugName,txtDrugATC,txtDrugDesc,txtModelName,txtModelPMID,txtModelDesc,txtCaseDrug,txtCaseModel,txtCaseDesc;
    private IShape butDrugDelete,butDrugUpdate,butDrugInsert,butModelDelete,butModelDefault,butModelUpdate,butModelInsert;
    private IShape butCaseDelete,butCaseActive,butCaseUpdate,butCaseLoad,butCaseInsert,butCaseCopy;
    
// PATIENT - specific object names ***************************************

    private IRange rngPatJ1Fields,rngPatJ1Labels,rngPatJ2Fields,rngPatJ2Labels,rngPatCLcr,rngPatBox;
    private IChart chtStatus;
    /// <summary>
    /// Patient status fields, including renal function and clearance readouts.
    /// </summary>
    private IRange txtPatBw,txtPatBh,txtPatSex2,txtPatRace,txtPatRFuncW,txtPatKChild,txtPatRFunc,txtPatCcr1,txtPatCcr0,txtPatCcr1A,txtPatCcr0A;
    private IRange txtPatDt,txtPatPatho,txtPatLF,txtPatCLcr,txtPatCLcrN,txtPatBsa,txtPatLbm,txtPatLbmc,txtPatFfm,txtPatBmi,
                   txtPatModel,txtPatCase,txtPatFe,txtPatCL,txtPatV,txtPatV1,txtPatThalf;
    private IShape butStatusPop;
    private IRange labPatCcr1;

    private IRange rngPatFields;
    private IShape shpPatient;
    private IControlFormat lstPatient;
    /// <summary>
    /// Checkbox and filter cells pair by suffix, such as chxPatNum with filPatNum.
    /// </summary>
    private ShapeCheckBox chxPatNum,chxPatName,chxPatDob;
    private IRange filPatNum,filPatName,filPatDob;
    private IRange txtPatNum,txtPatName,txtPatDob,txtPatSex,txtPatAddress,txtPatZip,txtPatCity;
    private IRange txtPatDoctor,txtPatPhysician,txtPatWard,txtPatRoom,txtPatDesc,txtPatLastMed;
    private IRange txtPatAge,txtPatDom,txtPatDoc;
    private IShape butPatStandard,butPatLoad,butPatActive,butPatDelete,butPatUpdate,butPatInsert;

// LOGIN - specific object names ***************************************

    private IRange txtConnection,txtTheme;
    /// <summary>
    /// Login and user-administration state, including the current user's ID, record and the user
    /// list.
    /// </summary>
    private Theme theme;
    private int userID;
    private TRecord userREC;
    private List<TRecord> userLIST;
    private IRange txtUsrFullName,txtUsrUserName,txtUsrPassWord,txtUsrAccessLevel,rngUsrFields;
    private IShape butUsrDelete,butUsrUpdate,butUsrInsert;
    private IShape shpUser;
    private IControlFormat lstUser;
    private IRange txtListMode,txtUserName,txtPassWord;
    private IShape butLogin;

// MwPharm Settings *******************************************************
    
    private TDatabase dbMwPharm;
    /// <summary>
    /// Handles to the database, data and settings objects used by the plug-in.
    /// </summary>
    private MwpData mwp;
    private Settings set;

// CUSTOM Common data members *********************************************

    private IWorkbook wbPlugin;
    /// <summary>
    /// The plug-in's worksheets; the simulation code reads wsSimulation, wsBar and wsSim.
    /// </summary>
    private IWorksheet wsLogin, wsPatient, wsStatus, wsCase, wsHistory, wsSimulation, wsFitting, wsDosing, wsUsers, wsSettings;
    private IWorksheet wsHelp, wsAbout, wsBar, wsLine, wsError, wsSim, wsFit, wsObservations, wsSymbols, wsDebug, wsTmp;
    private long ticks;
    /// <summary>
    /// Date and time format strings kept as fields for shared use.
    /// </summary>
    private string dateFormat,timeFormat;
    private IChart chtBar,chtLine;
    
    }
}
