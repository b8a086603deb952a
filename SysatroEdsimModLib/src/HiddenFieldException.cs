/*
 * Defines the exception raised when a class hides an inherited field. The message names the field
 * and the class, and it can be restored from serialized data.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace Sysatro.Edsim.ModLib {
    [Serializable]
    public class HiddenFieldException : ModLibException {
        protected HiddenFieldException(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt) { }
        public HiddenFieldException(Type type, FieldInfo field)
            : base(msg(type, field)) { }
        private static string msg(Type type, FieldInfo field) {
            string fmt = "Hidden field {0} detected in class {1}. This is " +
                         "not allowed. Rethink inheritance strategy.";
            // Type.Name and FieldInfo.Name are short names, so the message does not show the
            // class's namespace.
            return String.Format(fmt, field.Name, type.Name);
        }
    }
}
