/*
 * Defines the exception raised when an object's type is marked with the NoInstance attribute and
 * must not be instantiated. The message names the object and its type.
 */
using System;
using System.Runtime.Serialization;

namespace Sysatro.Edsim.ModLib {
    [Serializable]
    public class InstanceNotAllowedException : ModLibException {
        protected InstanceNotAllowedException(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt) { }
        public InstanceNotAllowedException(TObject obj) 
            : base(msg(obj)) { }
        private static string msg(TObject obj) {
            string fmt = "Object {0} is of type {1}. You are not allowed to " + 
                         "create instances of this type because it is marked " +
                         "with the NoInstance attribute.";
            // GetType() returns the runtime type, so a subclass instance reports the subclass name
            // rather than TObject.
            return String.Format(fmt, obj.Name, obj.GetType().Name);
        }
    }
}
