/*
 * Provides small non-inlined helpers over date comparison, symmetric encryption, text encoding,
 * streams and Base64, plus three nested types for license handling. ISigner turns its fields into
 * alternating name and value text, encrypts it with Rijndael in CBC mode and returns Base64;
 * TryParseLicense runs the same steps in reverse and reads the fields back. ChecksumVerifier holds
 * option defaults and checks a length-prefixed signed blob against a public key. FieldKeys
 * supplies the field names that both directions match on. The CLR fills those names on first
 * access to FieldKeys, so any use of them runs that load first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

using System.Collections;

using Licensing;
using SecureLoader;

namespace Licensing { // license manager
	internal partial class ActivationLicenseProvider : LicenseProvider {
		/// <summary>
		/// Returns a negative number, zero or a positive number as first is earlier than, equal to
		/// or later than second; the comparison uses ticks and ignores DateTimeKind.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int CompareDates(DateTime first, DateTime second) {
			return DateTime.Compare(first, second);
		}

		/// <summary>
		/// True when first equals second or is later, so equal timestamps count as reached.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsOnOrAfter(DateTime first, DateTime second) {
			return first >= second;
		}

		internal static bool ReturnTrue() {
			return true;
		}

		internal static bool ReturnFalse() {
			return false;
		}

		/// <summary>
		/// Takes the algorithm as object and casts it, so anything that is not a SymmetricAlgorithm
		/// throws InvalidCastException; the same cast pattern applies to every object-typed helper
		/// below.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetCipherMode(object algorithm, CipherMode mode) {
			((SymmetricAlgorithm)algorithm).Mode = mode;
		}

		/// <summary>
		/// Key and IV must be byte arrays of sizes the algorithm accepts, otherwise the framework
		/// throws when the encryptor is created.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CreateEncryptor2(object algorithm, object key, object iv) {
			return ((SymmetricAlgorithm)algorithm).CreateEncryptor((byte[])key, (byte[])iv);
		}

		/// <summary>
		/// Returns the UTF-16 little-endian encoding, the same one ISigner uses for its license
		/// text.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetUnicodeEncoding() {
			return System.Text.Encoding.Unicode;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetEncodedBytes(object encoding, object text) {
			return ((System.Text.Encoding)encoding).GetBytes((string)text);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void WriteBytes(object stream, object buffer, int offset, int count) {
			((Stream)stream).Write((byte[])buffer, offset, count);
		}

		/// <summary>
		/// Writes the final padded block; the underlying MemoryStream holds the complete ciphertext
		/// only after this call.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void FlushCryptoStream(object stream) {
			((CryptoStream)stream).FlushFinalBlock();
		}

		/// <summary>
		/// MemoryStream.ToArray still works after the stream is closed, so it can be called before
		/// or after CloseStream.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ToByteArray(object stream) {
			return ((MemoryStream)stream).ToArray();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void CloseStream(object stream) {
			((Stream)stream).Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ToBase64String(object buffer) {
			return System.Convert.ToBase64String((byte[])buffer);
		}

		internal static bool AlwaysTrue() {
			return true;
		}

		internal static bool AlwaysFalse() {
			return false;
		}

		private partial class ChecksumVerifier {

		    /// <summary>
		    /// Every field in this class is a plain mutable default set when an instance is built;
		    /// each string initialised from ReadBootstrapText is read again for every new instance.
		    /// </summary>
		    internal string Prefix = "";

			internal System.Collections.ArrayList Entries = new System.Collections.ArrayList();

			internal bool CheckNetwork = true;

			internal bool CheckClock = true;

			internal bool AllowOffline;

			internal bool AllowDebugger;

			internal bool AllowVirtualMachine;

		    internal string Suffix = "";

			internal bool LogEnabled;

			internal bool ShowWarning = true;

			internal bool RequireSignature;

			internal bool StrictMode;
            
			internal bool UseCache = true;

			internal bool AllowCopy;

			internal bool AllowSharing;
            
		    internal string Salt = "";

			internal bool EnableTimer = true;

			internal bool ForceRefresh;

			internal bool AllowTrial;

		    internal string WarningTitle = AssemblyLoader.ReadBootstrapText(50672);

			internal bool AllowExtension;

		    internal int GraceDays = 28;

			/// <summary>
			/// Reading FieldKeys here triggers the FieldKeys static constructor if it has not
			/// already run.
			/// </summary>
			internal string DefaultKeyName = ActivationLicenseProvider.FieldKeys.DefaultKey;

			internal int RetryCount = 5;

			internal int TimeoutSeconds;

		    internal bool AllowNetworkTime;

			internal bool AllowDemo;

			internal int ReminderDays = 31;

		    internal bool NotifyUser;

			/// <summary>
			/// Set from local time when the instance is built, one day ahead of that moment.
			/// </summary>
			internal System.DateTime NextCheck = System.DateTime.Now.AddDays(1);

			internal bool AutoRenew;

			internal int MaxEntries = 20;

			internal bool AllowRepair;

			internal int WaitSeconds = 10;

			internal bool AllowReset;

			internal int CacheMinutes = 60;

			internal bool AllowMigration;

			internal int Revision = 1;

			internal bool ReportErrors;

			internal bool ValidateChecksum = true;

			internal bool ValidateSignature = true;

			internal bool ValidateExpiry = true;

			internal bool ValidateHardware = true;

			internal bool ValidateNetwork = true;

			internal bool ValidateClock = true;

			internal bool ValidateDebugger = true;

			internal bool ValidateVirtualMachine = true;

			internal bool ValidateIntegrity = true;

			internal bool ValidateFormat = true;

			internal bool ValidateOwner = true;

			internal bool ValidateSeats = true;

			internal bool ValidateProduct;

		    internal string ServerUrl = AssemblyLoader.ReadBootstrapText(50690);

		    internal string ActivationUrl = AssemblyLoader.ReadBootstrapText(51002);

		    internal string ProductCode = AssemblyLoader.ReadBootstrapText(51224);

		    internal string PublicKey = AssemblyLoader.ReadBootstrapText(51652);

		    internal string ProductName = AssemblyLoader.ReadBootstrapText(51922);

		    internal string VendorName = AssemblyLoader.ReadBootstrapText(52096);

		    internal string Message = AssemblyLoader.ReadBootstrapText(52430);

		    internal string ContactEmail = AssemblyLoader.ReadBootstrapText(52484);

			internal System.String Notes = "";

			internal System.String Version = AssemblyLoader.ReadBootstrapText(52646);

			internal System.Collections.Hashtable Cache = new System.Collections.Hashtable();


			/// <summary>
			/// Expects the blob as a little-endian Int32 length L, then L signature bytes, then the
			/// signed data up to the end. For a 100-byte blob with L = 64, the signature is 64
			/// bytes and the data is 100 - 4 - 64 = 32 bytes. A null blob, a negative L or a failed
			/// key load lands in the catch and gives false.
			/// </summary>
			internal bool ValidateLicenseBlob(byte[] blob) {
				try {
				    var stream = new MemoryStream(blob);
				    var reader = new BinaryReader(stream);
				    stream.Position = 0;

				    // The inner ReadInt32 runs first and consumes the four-byte length before the
				    // signature is read.
				    var signature = reader.ReadBytes(reader.ReadInt32());
				    // The data length is everything after the prefix and signature; ReadBytes
				    // returns fewer bytes if the stream ends early.
				    var data = reader.ReadBytes((int)(stream.Length - 4 - signature.Length));
				    reader.Close();

				    // The public key comes from bootstrap text on every call, so the PublicKey
				    // field of this instance plays no part in the check.
				    if (ActivationLicenseProvider.VerifySignature(ActivationLicenseProvider.LoadPublicKey(AssemblyLoader.ReadBootstrapText(52668)), data, signature)) return true;

				    return false;
				} catch {
					return false;
				}
			}
		}

		/// <summary>
		/// Holds the fields of one license and converts them to and from encrypted Base64 text;
		/// serializedPayload is a shared buffer that EncryptLicense rebuilds on each call.
		/// </summary>
		internal class ISigner       {
			internal ulong SerialNumber;

			internal int ElapsedDays;

			internal int ProductVersion;

			/// <summary>
			/// IssueDate and ExpiryDate default to the current local date at midnight until a
			/// parsed license overwrites them.
			/// </summary>
			internal System.DateTime IssueDate = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day);

			internal System.DateTime ExpiryDate = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day);

			/// <summary>
			/// Keeps this fixed early date unless a parsed license supplies one.
			/// </summary>
			internal System.DateTime LastCheckDate = new System.DateTime(1700, 1, 1);

			internal int Edition;

			internal int SeatCount = 1;

			internal int TrialDays;

			internal string OwnerName = "";

			internal bool IsActivated;

			private string serializedPayload = "";

			/// <summary>
			/// Decryption sits outside the try, so bad Base64, a wrong key or IV, or bad padding
			/// throws to the caller instead of returning false; only field parsing errors turn into
			/// false.
			/// </summary>
			internal bool TryParseLicense(string license, byte[] key, byte[] iv) {
				// decrypt it
				var encrypted = System.Convert.FromBase64String(license);

				var rijndael = new RijndaelManaged();
				rijndael.Mode = CipherMode.CBC;

				var decryptor = rijndael.CreateDecryptor(key, iv);

				var buffer = new MemoryStream();
				var cryptoStream = new CryptoStream(buffer, decryptor, CryptoStreamMode.Write);

				cryptoStream.Write(encrypted, 0, encrypted.Length);
				cryptoStream.FlushFinalBlock();

				var plain = buffer.ToArray();
				buffer.Close();
				cryptoStream.Close();

				// The plaintext is read back as UTF-16, which matches the encoding EncryptLicense
				// uses.
				license = System.Text.Encoding.Unicode.GetString(plain, 0, plain.Length);

				// break it up
				try {
					// Pairs are read as name, value, name, value; with 5 parts the loop runs twice
					// and the odd last part is ignored. Unknown names are skipped, and a repeated
					// name overwrites the earlier value.
					var parts = license.Split('|');
					for (var i = 0; i < parts.Length / 2; i++) {
					    var name = parts[i * 2];
					    var value = parts[i * 2 + 1];
						// Name matching is ordinal and case-sensitive against the FieldKeys
						// strings, so the writer must have used exactly the same strings.
						if (name == ActivationLicenseProvider.FieldKeys.ProductVersionKey) {
							ProductVersion = ParseInt(value);
						} else if (name == ActivationLicenseProvider.FieldKeys.EditionKey) {
							Edition = ParseInt(value);
						} else if (name == ActivationLicenseProvider.FieldKeys.SeatCountKey) {
							SeatCount = ParseInt(value);
						} else if (name == ActivationLicenseProvider.FieldKeys.TrialDaysKey) {
							TrialDays = ParseInt(value);
						} else if (name == ActivationLicenseProvider.FieldKeys.SerialNumberKey) {
							SerialNumber = ParseULong(value);
						} else if (name == ActivationLicenseProvider.FieldKeys.IssueDateKey) {
							IssueDate = ParseDate(value);
						} else if (name == ActivationLicenseProvider.FieldKeys.ExpiryDateKey) {
							ExpiryDate = ParseDate(value);
						} else if (name == ActivationLicenseProvider.FieldKeys.LastCheckDateKey) {
							LastCheckDate = ParseDate(value);
						} else if (name == ActivationLicenseProvider.FieldKeys.ActivatedKey) {
							IsActivated = ParseBoolean(value);
						} else if (name == ActivationLicenseProvider.FieldKeys.OwnerNameKey) {
							// ElapsedDays is neither read here nor written by EncryptLicense, so
							// it keeps its in-memory value.
							OwnerName = value;
						}
					}
				} catch {
					return false;
				}
				return true;
			}

			/// <summary>
			/// Returns true only on an exact ordinal match with one bootstrap string; any other
			/// text, including null, gives false.
			/// </summary>
			internal bool ParseBoolean(string text) {
				if (text == AssemblyLoader.ReadBootstrapText(50582)) return true;
				return false;
			}

			/// <summary>
			/// Convert.ToInt32 returns 0 for null and throws on non-numeric or out-of-range text;
			/// TryParseLicense catches that and returns false.
			/// </summary>
			internal int ParseInt(string text) {
				return System.Convert.ToInt32(text);
			}
			internal ulong ParseULong(string text) {
				return System.Convert.ToUInt64(text);
			}
			/// <summary>
			/// Expects at least eight characters: positions 0–3 are the year, 4–5 the month and 6–7
			/// the day. Shorter text or an impossible month or day throws.
			/// </summary>
			internal DateTime ParseDate(string text) {
				var year = text.Substring(0, 4);
				var month = text.Substring(4, 2);
				var day = text.Substring(6, 2);
				return new DateTime(System.Convert.ToInt32(year), System.Convert.ToInt32(month), System.Convert.ToInt32(day));
			}

			/// <summary>
			/// Clearing the buffer first keeps text left by an earlier call out of the new payload.
			/// </summary>
			internal String EncryptLicense(byte[] key, byte[] iv) {
				serializedPayload = "";
				// Encode each set of data into a field.
				AppendField(ActivationLicenseProvider.FieldKeys.ProductVersionKey);
				AppendValue(ProductVersion);
				AppendField(ActivationLicenseProvider.FieldKeys.EditionKey);
				AppendValue(Edition);
				AppendField(ActivationLicenseProvider.FieldKeys.SeatCountKey);
				AppendValue(SeatCount);
				AppendField(ActivationLicenseProvider.FieldKeys.TrialDaysKey);
				AppendValue(TrialDays);
				AppendField(ActivationLicenseProvider.FieldKeys.SerialNumberKey);
				AppendValue(SerialNumber);
				AppendField(ActivationLicenseProvider.FieldKeys.IssueDateKey);
				AppendValue(IssueDate);
				AppendField(ActivationLicenseProvider.FieldKeys.ExpiryDateKey);
				AppendValue(ExpiryDate);
				AppendField(ActivationLicenseProvider.FieldKeys.LastCheckDateKey);
				AppendValue(LastCheckDate);
				AppendField(ActivationLicenseProvider.FieldKeys.ActivatedKey);
				AppendValue(IsActivated);
				AppendField(ActivationLicenseProvider.FieldKeys.OwnerNameKey);
				AppendValue(OwnerName);

				// After this encryption the buffer holds the Base64 ciphertext, not the plain name
				// and value text.
				var payloadBytes = System.Text.Encoding.Unicode.GetBytes(serializedPayload);

				var rijndael = new RijndaelManaged();
				rijndael.Mode = CipherMode.CBC;

				var encryptor = rijndael.CreateEncryptor(key, iv);

				var buffer = new MemoryStream();
				var cryptoStream = new CryptoStream(buffer, encryptor, CryptoStreamMode.Write);

				cryptoStream.Write(payloadBytes, 0, payloadBytes.Length);
				cryptoStream.FlushFinalBlock();

				var encrypted = buffer.ToArray();
				buffer.Close();
				cryptoStream.Close();

				serializedPayload = System.Convert.ToBase64String(encrypted);

				return serializedPayload;
			}

			/// <summary>
			/// A separator goes in front of every name except the first, so the payload never
			/// starts with one.
			/// </summary>
			internal void AppendField(string name) {
				if (serializedPayload.Length > 0) serializedPayload += AssemblyLoader.ReadBootstrapText(50588);
				serializedPayload += name;
			}

			/// <summary>
			/// Each value follows its name after a separator; TryParseLicense can recover the pairs
			/// only if both separators produce the '|' it splits on and no value contains that
			/// character.
			/// </summary>
			internal void AppendValue(object value) {
				serializedPayload += AssemblyLoader.ReadBootstrapText(50594);

				if (value is System.Int32) {
					serializedPayload += ((int)value).ToString();
				} else if (value is System.DateTime) {
					// Year, month and day are each formatted with a bootstrap format string, and
					// the pieces are joined with no separator so that ParseDate can read them by
					// fixed position.
					serializedPayload += ((DateTime)value).Year.ToString(AssemblyLoader.ReadBootstrapText(50600)) + ((DateTime)value).Month.ToString(AssemblyLoader.ReadBootstrapText(50608)) + ((DateTime)value).Day.ToString(AssemblyLoader.ReadBootstrapText(50616));
				} else if (value is System.UInt64) {
					serializedPayload += ((UInt64)value).ToString();
				} else if (value is System.String) {
					serializedPayload += value.ToString();
				} else if (value is System.Boolean) {
				    if ((bool)value) {
						serializedPayload += AssemblyLoader.ReadBootstrapText(50624);
					} else {
						serializedPayload += AssemblyLoader.ReadBootstrapText(50630);
					}
				} else {
					// Any type other than Int32, DateTime, UInt64, String or Boolean throws, which
					// stops the serialization partway through.
					throw (new Exception(AssemblyLoader.ReadBootstrapText(50636)));
				}
			}
		}

		/// <summary>
		/// The field names and other lookup strings are shared across the process and are read from
		/// bootstrap text exactly once.
		/// </summary>
		internal class FieldKeys {
		    internal static string ElapsedDaysToken, DayLimitToken, UsedLaunchesToken, LaunchesLeftToken;
		    internal static string LookupKey01;
		    internal static string LookupKey02;
		    internal static string LookupKey03;
		    internal static string LookupKey04;
		    internal static string LookupKey05;
		    internal static string LookupKey06;
		    internal static string LookupKey07;
		    internal static string LookupKey08;
		    internal static string LookupKey09;
		    internal static string LookupKey10;
		    internal static string LookupKey11;
		    internal static string LookupKey12;
		    internal static string DefaultKey;
		    internal static string LookupKey14;
		    internal static string LookupKey15;
		    internal static string LookupKey16;
		    internal static string LookupKey17;
		    internal static string LookupKey18;
		    internal static string LookupKey19;
		    internal static string LookupKey20;
		    internal static string LookupKey21;
		    internal static string LookupKey22;
		    internal static string LookupKey23;
		    internal static string LookupKey24;
		    internal static string LookupKey25;
		    internal static string ProductVersionKey;
		    internal static string EditionKey;
		    internal static string SeatCountKey;
		    internal static string TrialDaysKey;
		    internal static string SerialNumberKey;
		    internal static string IssueDateKey;
		    internal static string ExpiryDateKey;
		    internal static string OwnerNameKey;
		    internal static string LastCheckDateKey;
		    internal static string ActivatedKey;
		    internal static string LookupKey36;
		    internal static string LookupKey37;

		    /// <summary>
		    /// The CLR runs this constructor once, before the first access to any FieldKeys member,
		    /// so readers always see these fields already assigned.
		    /// </summary>
		    static FieldKeys() {
				LookupKey01 = AssemblyLoader.ReadBootstrapText(49588);
				LookupKey02 = AssemblyLoader.ReadBootstrapText(49634);
				LookupKey03 = AssemblyLoader.ReadBootstrapText(49650);
				LookupKey04 = AssemblyLoader.ReadBootstrapText(49700);
				LookupKey05 = AssemblyLoader.ReadBootstrapText(49740);
				LookupKey06 = AssemblyLoader.ReadBootstrapText(49772);
				LookupKey07 = AssemblyLoader.ReadBootstrapText(49810);
				LookupKey08 = AssemblyLoader.ReadBootstrapText(49852);
				LookupKey09 = AssemblyLoader.ReadBootstrapText(49894);
				LookupKey10 = AssemblyLoader.ReadBootstrapText(49932);
				LookupKey11 = AssemblyLoader.ReadBootstrapText(49970);
				LookupKey12 = AssemblyLoader.ReadBootstrapText(50016);
				DefaultKey = AssemblyLoader.ReadBootstrapText(50050);
				LookupKey14 = AssemblyLoader.ReadBootstrapText(50112);
				LookupKey15 = AssemblyLoader.ReadBootstrapText(50144);
				LookupKey16 = AssemblyLoader.ReadBootstrapText(50170);
				LookupKey17 = AssemblyLoader.ReadBootstrapText(50200);
				LookupKey18 = AssemblyLoader.ReadBootstrapText(50224);
				LookupKey19 = AssemblyLoader.ReadBootstrapText(50262);
				LookupKey20 = AssemblyLoader.ReadBootstrapText(50294);
				LookupKey21 = AssemblyLoader.ReadBootstrapText(50336);
				LookupKey22 = AssemblyLoader.ReadBootstrapText(50372);
				LookupKey23 = AssemblyLoader.ReadBootstrapText(50410);
				LookupKey24 = AssemblyLoader.ReadBootstrapText(50444);
				LookupKey25 = AssemblyLoader.ReadBootstrapText(50480);
				ProductVersionKey = AssemblyLoader.ReadBootstrapText(50508);
				EditionKey = AssemblyLoader.ReadBootstrapText(50514);
				SeatCountKey = AssemblyLoader.ReadBootstrapText(50520);
				TrialDaysKey = AssemblyLoader.ReadBootstrapText(50526);
				SerialNumberKey = AssemblyLoader.ReadBootstrapText(50532);
				IssueDateKey = AssemblyLoader.ReadBootstrapText(50538);
				ExpiryDateKey = AssemblyLoader.ReadBootstrapText(50544);
				OwnerNameKey = AssemblyLoader.ReadBootstrapText(50550);
				LastCheckDateKey = AssemblyLoader.ReadBootstrapText(50556);
				ActivatedKey = AssemblyLoader.ReadBootstrapText(50562);
				LookupKey36 = AssemblyLoader.ReadBootstrapText(50568);
				LookupKey37 = AssemblyLoader.ReadBootstrapText(50576);
			}
		}
	}
}
