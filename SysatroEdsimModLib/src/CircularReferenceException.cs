/*
 * Defines the exception for two parameters that reference each other for sharing. Its message
 * names both parameters by FullName, and a protected constructor rebuilds the exception from
 * serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Sysatro.Edsim.ModLib {
    [Serializable]
    public class CircularReferenceException : ModLibException {
        /// <summary>
        /// Lets the [Serializable] exception be rebuilt on deserialization by passing the stored
        /// data straight to ModLibException.
        /// </summary>
        protected CircularReferenceException(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt) { }
        public CircularReferenceException(TParameter source, TParameter target)
            : base(msg(source, target)) { }
        private static string msg(TParameter source, TParameter target) {
            string fmt = "Parameters {0} and {1} reference each other for " +
                         "sharing (circular reference).";
            return String.Format(fmt, source.FullName, target.FullName);
        }
    }
}
