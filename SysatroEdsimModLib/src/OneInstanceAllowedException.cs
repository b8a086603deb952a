/*
 * Defines the exception raised when a second object of a type marked with the OneInstance
 * attribute appears.
 */
using System;
using System.Runtime.Serialization;

namespace Sysatro.Edsim.ModLib {
    [Serializable]
    public class OneInstanceAllowedException : ModLibException {
        protected OneInstanceAllowedException(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt) { }
        public OneInstanceAllowedException(TObject obj)
            : base(msg(obj)) { }
        private static string msg(TObject obj) {
            string fmt = "Only one object of type {0} is allowed because it is " +
                         "marked with the OneInstance attribute.";
            // Only the runtime type name appears in the message; obj.Name is not included.
            return String.Format(fmt, obj.GetType().Name);
        }
    }
}
