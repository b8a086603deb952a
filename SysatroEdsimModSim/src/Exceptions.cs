/*
 * Defines the simulator's serializable exceptions. An abstract base passes a message to Exception,
 * and each concrete type builds its own text. SmallStepException puts the rejected step size and
 * the time into its text, and each type keeps the protected constructor used for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Sysatro.Edsim.ModSim {

	// Simulator exceptions.

	[Serializable]
	public abstract class ModSimException : Exception {
		protected ModSimException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }
		public ModSimException(string message) : base(message) { }
	}

	[Serializable]
	public class LevelDetectException : ModSimException {
		protected LevelDetectException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }
		public LevelDetectException() : base(msg()) { }
		static string msg() {
			return "Level detection is enabled without setting a trigger variable.";
		}
	}

	[Serializable]
	public class SmallStepException : ModSimException {
		protected SmallStepException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }
		public SmallStepException(double dX, double X) : base(msg(dX, X)) { }
		/// <summary>
		/// The doubles are cast to object so that string.Format takes them as separate arguments,
		/// giving text such as "Step size of 1E-12 too small at time 350".
		/// </summary>
		static string msg(double dX, double X) {
			string msg = "Step size of {0} too small at time {1}";
			return string.Format(msg, (object) dX, (object) X);
		}
	}

}
