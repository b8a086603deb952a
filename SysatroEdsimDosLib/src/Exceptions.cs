/*
 * Three serializable exception types derived from DosLibException, each building its message in a
 * static helper that the public constructor calls. RoaException reports a dosing method that
 * cannot be applied to an input of the wrong type. TargetException rejects Vmax and Vmin targets
 * that are equal. TimeOutException is thrown by the analyzer's simulator monitor once its
 * stopwatch passes TimeOut milliseconds.
 */
using System;
using System.Runtime.Serialization;

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PolExp;

namespace Sysatro.Edsim.DosLib
{
    /// <summary>This exception is thrown when an invalid Device or Regimen Mode operation is attempted.</summary>
    [Serializable()]
    public class RoaException : DosLibException
    {
        protected RoaException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {

        }
        public RoaException(TObject input, EMTarget target, Type type)
            : base(msg(input, target, type)) { }
        /// <summary>
        /// The message fills in the target, the input's name, the input's runtime type name and the
        /// required type name, in that order; a null input throws when its Name is read.
        /// </summary>
        private static string msg(TObject input, EMTarget target, Type type)
        {
            string s = "Dosing method {0} cannot be applied to input {1} of type {2}. ";
            s += "Input must be of type {3}";
            return String.Format(s, target, input.Name, input.GetType().Name, type.Name);
        }
    }
    [Serializable()]
    public class TargetException : DosLibException
    {
        protected TargetException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {

        }
        public TargetException()
            : base(msg()) { }
        private static string msg()
        {
            return "Incorrect target levels. Vmax must be different from Vmin.";
        }
    }
    [Serializable()]
    public class TimeOutException : DosLibException
    {
        protected TimeOutException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {

        }
        public TimeOutException()
            : base(msg()) { }
        private static string msg()
        {
            return "A time-out occured. No valid regimen could be established.";
        }
    }
}
