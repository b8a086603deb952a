/*
 * Abstract serializable base for this library's exceptions; subclasses pass either a message or
 * serialization data straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Sysatro.Edsim.DosLib
{
    [Serializable()]
    public abstract class DosLibException : Exception
    {
        protected DosLibException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {

        }
        public DosLibException(string message)
            : base(message)
        {

        }
    }
}
