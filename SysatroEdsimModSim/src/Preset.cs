/*
 * Preset bundles the switches for output, peak and level detection, profiling and
 * abort-on-steady-state. Standard, Profiling and Fitting each build a new instance on every read,
 * so a caller can change the one it gets without affecting later reads. IsEquivalent compares
 * presets by value across all seven fields rather than by reference.
 */
namespace Sysatro.Edsim.ModSim {

    // Simulator preset settings.

    public sealed class Preset {

        public bool UseProfile;
        public bool NormOutput = true;
        public bool ObsOutput = true;

        public bool EventOutput = true;
        public PeakDetect DetectPeak = PeakDetect.Approx;
        public LevelDetect DetectLevel;

        public bool AbortOnSS;

        /// <summary>
        /// Because the getter builds a new object each time, Preset.Standard == Preset.Standard is
        /// false; use IsEquivalent to compare presets.
        /// </summary>
        public static Preset Standard {
            get {
                return new Preset() {
                    UseProfile = false,
					NormOutput = true,
					ObsOutput = true,
                    EventOutput = true,
                    DetectPeak = PeakDetect.Approx,
                    DetectLevel = LevelDetect.None,
                    AbortOnSS = false
                };
            }
        }

        /// <summary>
        /// Compared with Standard, this turns profiling on and normal output off, detects peaks
        /// exactly, and aborts once steady state is reached.
        /// </summary>
        public static Preset Profiling {
            get {
                return new Preset() {
                    UseProfile = true,
                	NormOutput = false,
                	ObsOutput = true,
                    EventOutput = true,
                    DetectPeak = PeakDetect.Exact,
                    DetectLevel = LevelDetect.None,
                    AbortOnSS = true
                };
            }
        }

        public static Preset Fitting {
            get {
                return new Preset() {
                    UseProfile = false,
                	NormOutput = false,
                	ObsOutput = true,
                    EventOutput = true,
                    DetectPeak = PeakDetect.None,
                    DetectLevel = LevelDetect.None,
                    AbortOnSS = false
                };
            }
        }

        /// <summary>
        /// This compares every field, so it must be extended when a field is added. A null argument
        /// throws NullReferenceException on the first comparison.
        /// </summary>
        public bool IsEquivalent(Preset preset) {
        	if (this.AbortOnSS != preset.AbortOnSS) return false;
        	if (this.DetectLevel != preset.DetectLevel) return false;
        	if (this.DetectPeak != preset.DetectPeak) return false;
        	if (this.EventOutput != preset.EventOutput) return false;
        	if (this.NormOutput != preset.NormOutput) return false;
        	if (this.ObsOutput != preset.ObsOutput) return false;
        	if (this.UseProfile != preset.UseProfile) return false;
        	return true;
        }

    }

}
