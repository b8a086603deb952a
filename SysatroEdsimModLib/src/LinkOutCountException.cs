/*
 * Defines the exception raised when an object has more targets than its MaxOut limit. The message
 * names the object, its type and the limit.
 */
using System;
using System.Runtime.Serialization;

namespace Sysatro.Edsim.ModLib {
    [Serializable]
    public class LinkOutCountException : ModLibException {
        protected LinkOutCountException(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt) { }
        public LinkOutCountException(TObject obj)
            : base(msg(obj)) { }
        private static string msg(TObject obj) {
            string fmt = "Object {0} <{1}> cannot have more than {2} target(s).";
            // The limit comes from the object's own MaxOut, so each type or instance can report a
            // different maximum.
            return String.Format(fmt, obj.Name, obj.GetType().Name, obj.MaxOut);
        }
    }
}
