/*
 * Drives an on/off indicator variable that flips between two constant levels when a new event is
 * applied, and returns it to the first level on Reset.
 */
#region Using directives

using Sysatro.Edsim.ModLib;

#endregion

namespace Sysatro.Edsim.ModObj
{
  public class EvtVis
  {
    #region Data Members
    TVariable OnOff;
    TConstant OnOff1;
    TConstant OnOff2;
    long evtTime = 0;
    #endregion

    public EvtVis(TVariable OnOff, TConstant OnOff1, TConstant OnOff2)
    {
      this.OnOff = OnOff;
      this.OnOff1 = OnOff1;
      this.OnOff2 = OnOff2;

      OnOff.Axis = 1;
      OnOff.Line = 1;
    }


    public void Reset()
    {
      evtTime = 0;
      OnOff.Value = OnOff1.Value;
    }


    public void ToggleState(TEvent evt)
    {
      if (evt.Time > evtTime) // Apply not more than once per tick!
      {
        evtTime = evt.Time;

        // From the second level it goes back to the first; from the first level, or from any other
        // value, it goes to the second.
        if (OnOff.Value == OnOff2.Value)
          OnOff.Value = OnOff1.Value;
        else
          OnOff.Value = OnOff2.Value;
      }
    }
  }
}
