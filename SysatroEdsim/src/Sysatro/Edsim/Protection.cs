namespace Sysatro.Edsim {
	using System;

	/// <summary>
	/// A utility class to specify which features are permitted.
	/// </summary>

	public class Protection {

		/// <summary>
		/// Utility function: returns true if the application
		/// is licensed.
		/// </summary>

		public static bool IsLicensed {
			get {
				return LicenseCore
					.LicenseInstaller.GetCurrent().GetStatus() == LicenseState.LicenseNotifier.Licensed;
			}
		}

		/// <summary>
		/// Utility function: returns true if the license
		/// is restricted.
		/// </summary>

		public static bool IsRestricted {
			get {
				return LicenseCore
					.LicenseInstaller.GetCurrent().HasRestrictions();
			}
		}

		/// <summary>
		/// Utility function: returns true if the license
		/// can expire
		/// </summary>

		public static bool CanExpire {
			get {
				return LicenseCore
					.LicenseInstaller.GetCurrent().HasExpiration();
			}
		}

		/// <summary>
		/// Utility function: returns true if the
		/// license has expired
		/// </summary>

		public static bool Expired {
			// Expired needs the day count to strictly exceed the duration: with ExpDays 30, day 30
			// is still valid and day 31 is expired.
			get { return CanExpire && ExpDay > ExpDays; }
		} // Expired
		

		/// <summary>
		/// Utility function: returns how many days have
		/// since the license was installed
		/// </summary>

		public static int ExpDay {
			get {
				return LicenseCore
					.LicenseInstaller.GetCurrent().GetDaysSinceInstall();
			}
		}

		/// <summary>
		/// Utility function: returns the duration of the license
		/// </summary>

		public static int ExpDays {
			get {
				return LicenseCore
					.LicenseInstaller.GetCurrent().ExpirationDays;
			}
		}

		/// <summary>
		/// Utility function: true if license has to match
		/// hardware id
		/// </summary>

		public static bool HwLocked {
			get {
				return LicenseCore
					.LicenseInstaller.GetCurrent().IsHardwareLocked();
			}
		} // HwLocked

		/// <summary>
		/// Utility function: true if license matches
		/// hardware
		/// </summary>

		public static bool HwMatch {
			get {
                // Without a hardware lock this is always true; otherwise the stored id must equal
                // the id computed for this machine, the same value HardwareId returns.
                return !HwLocked || (LicenseCore.LicenseInstaller.GetCurrent().HardwareID == FlagRouting.FlagRouter.ForwardFlags(false, true, false, false, true, false));
			}
		}

		/// <summary>
		/// Utility function: get info string
		/// </summary>

		public static string Info(string key) {
			// If the table entry for the key is null, ToString throws.
			return LicenseCore
				.LicenseInstaller.GetCurrent().GetInfoTable()[key].ToString();
		}

		/// <summary>
		/// Utility function: hw id
		/// </summary>

		public static string HardwareId {
			get {
				return FlagRouting.FlagRouter.ForwardFlags(false, true, false, false, true, false);
			}
		}

		/// <summary>
		/// Utility function: true if app should block
		/// </summary>

		public static bool MustBlock {
			// An unlicensed copy blocks only once expired; a licensed copy blocks only when
			// hardware-locked and on a different machine. An unlicensed copy with a hardware
			// mismatch is not blocked here.
			get {
				if (!IsLicensed) {
					if (CanExpire && Expired)
						return true;
				}
				else if (HwLocked && !HwMatch)
					return true;

				return false;
			}
		}

		/// <summary>
		/// Utility function: get license type
		/// </summary>

        public static string LicType
        {
            get
            {
                if (!IsLicensed & !IsRestricted) {
					return SecureLoader.AssemblyLoader.ReadBootstrapText(42496);
				}

                if (!IsLicensed & IsRestricted)
                {
                    if (!HwLocked)
                    {
                        if (CanExpire)
                        {
                            // Durations under 180 days take the first text, so 90 days and 365
                            // days get different labels.
                            if (ExpDays < 180) {
								return SecureLoader.AssemblyLoader.ReadBootstrapText(42528);
							}

                            return SecureLoader.AssemblyLoader.ReadBootstrapText(42578);
                        }

                        return SecureLoader.AssemblyLoader.ReadBootstrapText(42638);
                    }

                    if (HwMatch)
                    {
                        if (CanExpire) {
							return SecureLoader.AssemblyLoader.ReadBootstrapText(42672);
						}

                        return SecureLoader.AssemblyLoader.ReadBootstrapText(42732);
                    }

                    return SecureLoader.AssemblyLoader.ReadBootstrapText(42766);
                }

                if (IsLicensed)
                {
                    if (!HwLocked) {
						return SecureLoader.AssemblyLoader.ReadBootstrapText(42842);
					}

                    if (HwMatch)
                    {
                        return SecureLoader.AssemblyLoader.ReadBootstrapText(42876);
                    }

                    return SecureLoader.AssemblyLoader.ReadBootstrapText(42910);
                }

                return SecureLoader.AssemblyLoader.ReadBootstrapText(42986);
            }
        }

		/// <summary>
		/// Utility function: expiration date
		/// </summary>

		public static string ExpDate {
			get {
				// Licensed copies return a fixed text before any date is computed.
				if (IsLicensed) {
					return SecureLoader.AssemblyLoader.ReadBootstrapText(43112);
				}

				if (!CanExpire) {
					return SecureLoader.AssemblyLoader.ReadBootstrapText(43088);
				}

				// The date is today plus the remaining days: a 30-day licence on day 10 gives a
				// date 20 days ahead. After expiry the difference is negative, so the date lies in
				// the past.
				string s = System.DateTime.Now.Date
					.AddDays(ExpDays - ExpDay).ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(43032));

				if (Expired) {
					return s + SecureLoader.AssemblyLoader.ReadBootstrapText(43038);
				}

				return s + SecureLoader.AssemblyLoader.ReadBootstrapText(43064);
			}
		}

		/// <summary>
		/// Utility function: return diagnostic string
		/// </summary>

		public static string Diag {
			get {
				// Every property re-reads the current licence, so each line reflects the state at
				// the moment it is built.
				string s = "";
				s = s + SecureLoader.AssemblyLoader.ReadBootstrapText(43136)
					+ IsLicensed + System.Environment.NewLine;
                s = s + SecureLoader.AssemblyLoader.ReadBootstrapText(43170)
					+ IsRestricted + System.Environment.NewLine;
                s = s + SecureLoader.AssemblyLoader.ReadBootstrapText(43204)
					+ CanExpire + System.Environment.NewLine;
                s = s + SecureLoader.AssemblyLoader.ReadBootstrapText(43238) 
					+ Expired + System.Environment.NewLine;
                s = s + SecureLoader.AssemblyLoader.ReadBootstrapText(43272) 
					+ HwLocked + System.Environment.NewLine;
                s = s + SecureLoader.AssemblyLoader.ReadBootstrapText(43306)
					+ HwMatch + System.Environment.NewLine;
                s = s + SecureLoader.AssemblyLoader.ReadBootstrapText(43340)
					+ MustBlock + System.Environment.NewLine;
				return s;
			}
		}
	}
}
