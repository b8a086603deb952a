/*
 * Builds a fingerprint string from six optional identifier sources. For each source it makes an
 * MD5 digest and keeps two of its bytes, each formatted with its own format text. Each flag
 * chooses what is hashed for its slot: the real identifier, or the fingerprint text built so far.
 * Segments are appended in order from first to sixth, with a separator text after each of the
 * first five. The whole build runs under ConfigLock.
 */
#pragma warning disable CA1063,CA1816,CA1001,CA2213,CS8618
namespace Licensing
{
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Drawing.Drawing2D;
    using System.Security.Cryptography;
    using System.Text;
    using System.Management;

    partial class ActivationLicenseProvider:LicenseProvider
    {
        /// <summary>
        /// The parameter order differs from the output order. useFirstId is the fifth argument and
        /// useSecondId is the first, so swapping arguments at a call site changes which source
        /// feeds which segment.
        /// </summary>
        static internal string ComputeFingerprint(bool useSecondId,bool useThirdId,bool useFourthId,bool useFifthId,bool useFirstId,bool useSixthId)
        {
            string fingerprint;
            // Holding ConfigLock serializes this build with any other code that locks the same
            // object, and every identifier getter runs while it is held.
            lock (ConfigLock)
            {
                fingerprint = "";
                // One MD5 instance serves every segment, because ComputeHash hashes each input
                // independently and carries no state from one call to the next.
                MD5 hasher = new MD5CryptoServiceProvider();
                if (useFirstId)
                {
                    // Identifier text is encoded as UTF-16 before hashing, so any code that must
                    // reproduce this fingerprint has to use the same encoding. Only bytes 3 and 11
                    // of the 16-byte digest are kept.
                    byte[] firstHash = hasher.ComputeHash(Encoding.Unicode.GetBytes(GetFirstHardwareId()));
                    fingerprint = firstHash[3].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(47858));
                    fingerprint += firstHash[11].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(47866)) + SecureLoader.AssemblyLoader.ReadBootstrapText(47874);
                }
                else
                {
                    // When the first source is off, the fingerprint starts from a fixed text
                    // rather than a hash, which gives the later fallback steps a defined seed.
                    fingerprint = SecureLoader.AssemblyLoader.ReadBootstrapText(47880);
                }
                if (useSecondId)
                {
                    byte[] secondHash = hasher.ComputeHash(Encoding.Unicode.GetBytes(GetSecondHardwareId()));
                    fingerprint += secondHash[3].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(47894));
                    fingerprint += secondHash[11].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(47902)) + SecureLoader.AssemblyLoader.ReadBootstrapText(47910);
                }
                else
                {
                    // A disabled source hashes the fingerprint accumulated so far, so this segment
                    // depends on every earlier segment. Reordering these blocks or changing an
                    // earlier segment alters every later fallback segment.
                    byte[] secondFallback = hasher.ComputeHash(Encoding.Unicode.GetBytes(fingerprint));
                    fingerprint += secondFallback[6].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(47916));
                    fingerprint += secondFallback[7].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(47924)) + SecureLoader.AssemblyLoader.ReadBootstrapText(47932);
                }
                if (useThirdId)
                {
                    byte[] thirdHash = hasher.ComputeHash(Encoding.Unicode.GetBytes(GetThirdHardwareId()));
                    fingerprint += thirdHash[3].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(47938));
                    fingerprint += thirdHash[11].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(47946)) + SecureLoader.AssemblyLoader.ReadBootstrapText(47954);
                }
                else
                {
                    byte[] thirdFallback = hasher.ComputeHash(Encoding.Unicode.GetBytes(fingerprint));
                    // Each fallback slot reads a fixed byte pair: 6 and 7, then 15 and 7, 2 and
                    // 14, 1 and 9, and 6 and 8. Changing any position changes every fingerprint
                    // that slot produces.
                    fingerprint += thirdFallback[15].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(47960));
                    fingerprint += thirdFallback[7].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(47968)) + SecureLoader.AssemblyLoader.ReadBootstrapText(47976);
                }
                if (useFourthId)
                {
                    byte[] fourthHash = hasher.ComputeHash(Encoding.Unicode.GetBytes(GetFourthHardwareId()));
                    fingerprint += fourthHash[3].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(47982));
                    fingerprint += fourthHash[11].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(47990)) + SecureLoader.AssemblyLoader.ReadBootstrapText(47998);
                }
                else
                {
                    byte[] fourthFallback = hasher.ComputeHash(Encoding.Unicode.GetBytes(fingerprint));
                    fingerprint += fourthFallback[2].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(48004));
                    fingerprint += fourthFallback[14].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(48012)) + SecureLoader.AssemblyLoader.ReadBootstrapText(48020);
                }
                if (useFifthId)
                {
                    byte[] fifthHash = hasher.ComputeHash(Encoding.Unicode.GetBytes(GetFifthHardwareId()));
                    fingerprint += fifthHash[3].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(48026));
                    fingerprint += fifthHash[11].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(48034)) + SecureLoader.AssemblyLoader.ReadBootstrapText(48042);
                }
                else
                {
                    byte[] fifthFallback = hasher.ComputeHash(Encoding.Unicode.GetBytes(fingerprint));
                    fingerprint += fifthFallback[1].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(48048));
                    fingerprint += fifthFallback[9].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(48056)) + SecureLoader.AssemblyLoader.ReadBootstrapText(48064);
                }
                if (useSixthId)
                {
                    byte[] sixthHash = hasher.ComputeHash(Encoding.Unicode.GetBytes(GetSixthHardwareId()));
                    fingerprint += sixthHash[3].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(48070));
                    // No separator follows the sixth segment, so the returned string ends with its
                    // last formatted byte.
                    fingerprint += sixthHash[11].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(48078));
                }
                else
                {
                    byte[] sixthFallback = hasher.ComputeHash(Encoding.Unicode.GetBytes(fingerprint));
                    fingerprint += sixthFallback[6].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(48086));
                    fingerprint += sixthFallback[8].ToString(SecureLoader.AssemblyLoader.ReadBootstrapText(48094));
                }
                // Returning from inside the lock block releases ConfigLock as control leaves it.
                return fingerprint;
            }
        }
    }
}
