/*
 * Exception types for the module library: a base ModLibException and three link errors whose
 * constructors format a message naming the objects involved by instance name and runtime type
 * name. Each type keeps a protected serialization constructor that passes straight to its base.
 */
using System;
using System.Runtime.Serialization;

namespace Sysatro.Edsim.ModLib {

    [Serializable]
    public class ModLibException : Exception {
        protected ModLibException ( SerializationInfo info, StreamingContext ctxt ) : base(info,ctxt) {
            // This is required by the serialization infrastructure when you derive from Exception and define additional instance variables for your Exception-derived class. 
            // You need to explicitly define this constructor. 
            // For more information on serialization read this article: http://msdn.microsoft.com/en-us/library/362314fe.aspx
        }

        public ModLibException(string message)
            : base(message) {
            // Constructor just needs to pass message to ctor of base class
        }
    }

    [Serializable]
    public class LinkSourceException : ModLibException {
        protected LinkSourceException(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt) {
        }

        /// <summary>
        /// The message comes from a static helper because it must be built before the base
        /// constructor runs; types is inserted as the caller gives it.
        /// </summary>
        public LinkSourceException(TObject source, TObject target, string types)
            : base(msg(source,target,types)) {
        }

        private static string msg(TObject source, TObject target, string types) {
            string errstring = "Object {0} <{1}> cannot be the source of target object {2} <{3}>. Source must be of type: <{4}>.";
            return string.Format(errstring, source.Name, source.GetType().Name, target.Name, target.GetType().Name, types);
        }

    }

    [Serializable]
    public class LinkTargetException : ModLibException {
        protected LinkTargetException(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt) {
        }

        public LinkTargetException(TObject source, TObject target, string types)
            : base(msg(source, target, types)) {
        }

        private static string msg(TObject source, TObject target, string types) {
            // Takes the same argument order as the source message, but the text names the target
            // object first.
            string errstring = "Object {2} <{3}> cannot be the target of source object {0} <{1}>. Target must be of type: <{4}>.";
            return string.Format(errstring, source.Name, source.GetType().Name, target.Name, target.GetType().Name, types);
        }
    }

    [Serializable]
    public class LinkInCountException : ModLibException {
        protected LinkInCountException(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt) {
        }

        public LinkInCountException(TObject obj)
            : base(msg(obj)) {
        }

        private static string msg(TObject obj) {
            string errstring = "Object {0} <{1}> cannot have more than {2} source(s).";
            // Reads the object's MaxIn at the time of the call; for example, a transfer with MaxIn
            // 1 reports at most 1 source.
            return string.Format(errstring, obj.Name, obj.GetType().Name, obj.MaxIn);
        }
    }
}
