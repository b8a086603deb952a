/*
 * Defines the error types for model generation: an abstract base derived from Exception, plus two
 * exceptions for a reference to an unknown object or an unknown symbol. Each concrete exception
 * builds its message from the given name. The Serializable attribute and the protected
 * SerializationInfo constructors let instances be serialized and rebuilt.
 */
using System;
using System.Runtime.Serialization;

namespace Sysatro.Edsim.ModWrk
{
    [Serializable]
    public abstract class ModGenException : Exception
    {
        protected ModGenException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }
        public ModGenException(string message) : base(message) { }
    }

    [Serializable]
    public class UnknownObjectException : ModGenException
    {
        protected UnknownObjectException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }
        public UnknownObjectException(string obj) : base(msg(obj)) { }

        private static string msg(string obj)
        {
            return "Reference to unknown object " + obj;
        }
    }

    [Serializable]
    public class UnknownSymbolException : ModGenException
    {
        protected UnknownSymbolException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }
        public UnknownSymbolException(string sym) : base(msg(sym)) { }

        private static string msg(string sym)
        {
            return "Reference to unknown symbol " + sym;
        }
    }
}
