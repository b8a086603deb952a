/*
 * Defines the exception raised when no connected object resolves a symbol of an object. The
 * message names the symbol and its object and lists likely causes.
 */
using System;
using System.Runtime.Serialization;

namespace Sysatro.Edsim.ModLib {
    [Serializable]
    public class UnresolvedSymbolException : ModLibException {
        protected UnresolvedSymbolException(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt) { }
        public UnresolvedSymbolException(TObject obj, TSymbol symbol)
            : base(msg(obj, symbol)) { }
        private static string msg(TObject obj, TSymbol symbol) {
            string fmt = "Symbol {0} in object {1} has not been resolved by " +
                         "any of the connected objects. Objects may be " +
                         "incompatible, links may be missing or an interactant "+
                         "flag must be set.";
            // The message does not say which connected objects were checked, only the symbol and
            // the object holding it.
            return String.Format(fmt, symbol.Name, obj.Name);
        }
    }
}
