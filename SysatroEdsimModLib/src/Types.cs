using System;

namespace Sysatro.Edsim.ModLib
{
    /// <summary>
    /// Debug procedure called from M-code
    /// </summary>
    /// <param name="index">Debug index</param>
    /// <param name="msg">Debug message</param>
    public delegate void DebugProcHandler(int index, string msg);

    /// <summary>
    /// Edge direction
    /// </summary>
    public enum EDirection
    {
        /// <summary>Undetermined</summary>
        None, 
        /// <summary>Causal</summary>
        Causal, 
        /// <summary>Interactive</summary>
        Interactive,
        /// <summary>Unidirectional link</summary>
        UniDirectional,
        /// <summary>Bidirectional link</summary>
        BiDirectional,
        /// <summary>Source (call direction)</summary>
        Source
    }

    /// <summary>
    /// Event descriptor procedure called from M-code
    /// </summary>
    /// <param name="pre">Pre-event call</param>
    public delegate void EventProcHandler(bool pre);

    /// <summary>
    /// Event types
    /// </summary>
    public enum EventType
    {
        /// <summary>Start event</summary>
        On, 
        /// <summary>Stop event</summary>
        Off, 
        /// <summary>Start run (Main -> Root)</summary>
        RunOn, 
        /// <summary>Stop run (Root -> Main)</summary>
        RunOff
    }

    /// <summary>
    /// Type of event constant
    /// </summary>
    public enum EvtConstantType 
    { 
        /// <summary>End of events</summary>
        Eval, 
        /// <summary>Tnul of All Child events</summary>
        Tnul, 
        /// <summary>Time Offset</summary>
        Tdur, 
        /// <summary>Time Interval</summary>
        Tint, 
        /// <summary>Number of Events</summary>
        Nevt
    }    

    /// <summary>
    /// Location of protocol attribute
    /// </summary>
    public enum ExtLocation
    {
        /// <summary>Parameter is defined in source object</summary>
        Source,
        /// <summary>Parameter is defined in target object</summary>
        Target,
        /// <summary>Parameter is defined in either source or target object</summary>
        Any
    }

    /// <summary>
    /// Level graph procedure called from M-code
    /// </summary>
    /// <param name="up">Direction of change</param>
    public delegate void LevelProcHandler(bool up);

    /// <summary>
    /// Object calling procedure called from M-code
    /// </summary>
    public delegate void ObjectProcHandler();
}
