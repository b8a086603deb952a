/*
 * Forwards six flags to the license fingerprint computation and returns its string.
 */
using Licensing;

namespace FlagRouting {
	internal class FlagRouter {
		public static string ForwardFlags(bool a, bool e, bool m, bool o, bool ai, bool aj) {
			// The m and e flags swap positions when passed on.
			return ActivationLicenseProvider.ComputeFingerprint(a, m, o, e, ai, aj);
		}
    }
}
