/*
 * Base for dosing inputs. It holds the event constants (dose, start time, duration, interval and
 * count) and copies them to and from a TEvent in both directions. It links its amount variable Ay
 * to the A of the target compartment, and computes the molar ratio MWR on Connect. Subclasses add
 * their rates to Ay.Delta scaled by MWR. Each applied event also toggles the OnOff indicator
 * through EvtVis, and Reset returns that indicator to its first level.
 */
#region Using directives

using Sysatro.Edsim.ModLib;

#endregion

namespace Sysatro.Edsim.ModObj
{
  [NoInstance]
  [Target(typeof(TCompartment), typeof(TInputEV))]
  [Description("Input base class defining a common set of input event constants. You cannot create TInput objects.")]
  [MaxInOut(1, 1)]
  public class TInput : BInput
  {
    // Visualization
    protected EvtVis evtVis;

    // Parameters

    // Variables
    [Description("On event state toggle.")]
    public TVariable OnOff = new TVariable(TQuantity.None.DefUnit, 0.05, true);

    [Description("On event state toggle value 1.")]
    public TConstant OnOff1 = new TConstant(TQuantity.None.DefUnit, 0.05, false);

    [Description("On event state toggle value 2.")]
    public TConstant OnOff2 = new TConstant(TQuantity.None.DefUnit, 0.95, false);
    /// <summary>
    /// Refers to A in the target compartment, so derivative terms added here change the target's
    /// amount.
    /// </summary>
    [Description("Amount in target compartment.")]
    public TDifVariable Ay = new TDifVariable("A", ExtLocation.Target);

    // Events
    [Description("Dose.")]
    public TEvtConstant Dose = new TEvtConstant(TQuantity.Amount.DefUnit, 1, EvtConstantType.Eval);

    [Description("Start time.")]
    public TEvtConstant Tnul = new TEvtConstant(TQuantity.Time.DefUnit, 0, EvtConstantType.Tnul);

    [Description("Infusion/Absorption duration.")]
    public TEvtConstant Tdur = new TEvtConstant(TQuantity.Time.DefUnit, 0, EvtConstantType.Tdur);

    [Description("Dosing interval.")]
    public TEvtConstant Tint = new TEvtConstant(TQuantity.Time.DefUnit, 24, EvtConstantType.Tint);

    [Description("Number of dosages.")]
    public TEvtConstant Ndos = new TEvtConstant(TQuantity.None.DefUnit, 1, EvtConstantType.Nevt);

    // Constructor
    public TInput()
    {
      FixedSubstance = false;
      // Created after the field initializers have run, so EvtVis receives the three OnOff fields
      // that already exist and sets their display properties.
      evtVis = new EvtVis(OnOff, OnOff1, OnOff2);
    }

    #region Implementation TObject

    public override void Connect()
    {
      // MolRatio is computed between the target compartment's object and this input. Subclasses
      // multiply every rate they pass to the target by this ratio.
      MWR = MolRatio(((TDifVariable)Ay).Object, this);
    }

    #region Implementation BInput

    public override void SetEvent(TEvent evt, bool stdUnit = true)
    {
      // Toggled before the event values are copied. Only the first event with a new time toggles
      // the indicator.
      evtVis.ToggleState(evt);

      Dose.SetValue(evt.Eval, stdUnit);
      Tnul.SetValue(evt.Tnul, stdUnit);
      Tdur.SetValue(evt.Tdur, stdUnit);
      Tint.SetValue(evt.Tint, stdUnit);
      Ndos.SetValue(evt.Nevt, stdUnit);
    }

    public override void GetEvent(TEvent evt, bool stdUnit = true)
    {
      evt.Eval = Dose.GetValue(stdUnit);
      evt.Tnul = Tnul.GetValue(stdUnit);
      evt.Tdur = Tdur.GetValue(stdUnit);
      evt.Tint = Tint.GetValue(stdUnit);
      // The dose count is stored as a double, so it is truncated to an integer here.
      evt.Nevt = (int)Ndos.GetValue(stdUnit);
    }

    #endregion

    public override void Reset()
    {
      // This also clears the last event time, so the first event after a reset toggles the
      // indicator again.
      evtVis.Reset();
    }
    #endregion
  }
}
