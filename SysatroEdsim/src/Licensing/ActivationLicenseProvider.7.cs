/*
 * Enforces trial limits for a licensed component. Three timer-driven reminder classes each watch
 * one limit: a date, a count of elapsed days, or a count of launches. Whenever a reminder's state
 * changes, it re-encrypts the license state and writes it to a registry key, to a file beside the
 * owning assembly, and to a file under the common application data folder. When a limit is
 * reached, the reminder marks the license expired through the installer singleton and stops its
 * timer. Depending on its settings, it then shows a message built from a token template, and can
 * disable the main window and end the process. The reminders serialize on the shared SyncRoot lock
 * and raise each other's LaunchCount through their static Instance fields.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using MetadataResolution;
using SecureLoader;

namespace Licensing
{
    internal partial class ActivationLicenseProvider : LicenseProvider
    {
        /// <summary>
        /// Uses the local-machine hive when IsMachineWide reports a machine-wide setup and the
        /// current-user hive otherwise; every registry save in the reminders goes through this, so
        /// both scopes keep their own copy.
        /// </summary>
        private static RegistryKey GetLicenseRoot()
        {
            return IsMachineWide() ? Registry.LocalMachine : Registry.CurrentUser;
        }

        /// <summary>
        /// Sets the installer's status to Expired and then persists the license text to the store
        /// the installer reports. The two checks are separate ifs, so a storage kind that is
        /// neither LocalFile nor Registry changes only the status.
        /// </summary>
        private static void MarkLicenseExpired()
        {
            LicenseCore.LicenseInstaller installer = LicenseCore.LicenseInstaller.GetInstance();
            installer.SetStatus(LicenseState.LicenseNotifier.Expired);
            if (installer.GetStorageKind() == LicenseStorage.LicenseItem.LocalFile)
            {
                installer.SaveLicenseFile(installer.GetLicenseText());
            }
            if (installer.GetStorageKind() == LicenseStorage.LicenseItem.Registry)
            {
                installer.SaveLicenseRegistry(installer.GetLicenseText());
            }
        }

        /// <summary>
        /// Keeping the timer in a static field keeps it referenced so it is not collected. Its
        /// first tick comes after 90000 ms (90 s) and then every 30000 ms (30 s). Disabling the
        /// main window can fail, for example when the process has no window, and that failure is
        /// ignored.
        /// </summary>
        private static void StartShutdownTimer()
        {
            ReminderTimerHandler.reminderTimer = new Timer(new TimerCallback(new ReminderTimerHandler().OnReminderTick), null, 90000, 30000);
            try
            {
                EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
            }
            catch
            {
            }
        }

        private partial class ExpirationReminder
        {
            /// <summary>
            /// The two byte arrays are handed unchanged to EncryptLicense on every save, together
            /// with licenseInfo.
            /// </summary>
            public ExpirationReminder(ChecksumVerifier payload, ISigner info, Type owner, byte[] data, byte[] key)
            {
                licensePayload = payload;
                licenseInfo = info;
                ownerType = owner;
                licenseData = data;
                keyData = key;
            }

            /// <summary>
            /// Disposes the timer only if one was set, then clears the static Instance so the
            /// elapsed-days reminder stops incrementing this object's LaunchCount.
            /// </summary>
            public void Release()
            {
                if (ReminderTimer != null)
                {
                    ReminderTimer.Dispose();
                }
                Instance = null;
            }

            /// <summary>
            /// Timer callback. It holds SyncRoot so its saves and counter updates do not interleave
            /// with the other reminders' callbacks. It first records forward progress of the clock,
            /// then tests the date limit on every tick.
            /// </summary>
            internal void CheckExpiration(object state)
            {
                lock (SyncRoot)
                {
                    // IssueDate acts as a last-seen time. Only a clock at or past it moves it
                    // forward and saves. If the clock is earlier than the stored value, nothing is
                    // rewritten and the old time is kept for the limit test.
                    if (DateTime.Compare(DateTime.Now, licenseInfo.IssueDate) >= 0)
                    {
                        licenseInfo.IssueDate = DateTime.Now;
                        try
                        {
                            string keyPath = FieldKeys.LookupKey01 + LicenseOwner + AssemblyLoader.ReadBootstrapText(55550);
                            // The key is opened read-only to test whether it exists, created when
                            // missing, and then reopened with write access; only that last handle
                            // is used for SetValue and Close.
                            RegistryKey licenseKey = GetLicenseRoot().OpenSubKey(keyPath, false);
                            if (licenseKey == null)
                            {
                                licenseKey = GetLicenseRoot().CreateSubKey(keyPath);
                            }
                            licenseKey = GetLicenseRoot().OpenSubKey(keyPath, true);
                            if (licenseKey != null)
                            {
                                // Each of the three saves sits in its own empty catch, so a
                                // failure in one, such as no write access to the machine hive,
                                // does not stop the other two.
                                licenseKey.SetValue(AssemblyLoader.ReadBootstrapText(55556), licenseInfo.EncryptLicense(licenseData, keyData));
                                licenseKey.Close();
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            // The copy beside the assembly is skipped when the location string is
                            // empty or names no existing file.
                            string location = AssemblyLoader.GetAssemblyLocation(ownerType.Assembly).ToString();
                            if (location.Length > 0 && File.Exists(location))
                            {
                                WriteLicenseFile(Path.GetDirectoryName(location), LicenseKey2, licenseInfo.EncryptLicense(licenseData, keyData));
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            // FileMode.Create truncates any older copy. The encrypted text is
                            // stored as UTF-16 bytes from Encoding.Unicode.GetBytes, which adds no
                            // byte-order mark.
                            FileStream stream = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + FieldKeys.LookupKey04 + LicenseKey2, FileMode.Create, FileAccess.ReadWrite);
                            byte[] bytes = Encoding.Unicode.GetBytes(licenseInfo.EncryptLicense(licenseData, keyData));
                            stream.Write(bytes, 0, bytes.Length);
                            stream.Close();
                        }
                        catch
                        {
                        }
                    }

                    // Runs whether or not the save above happened. After IssueDate reaches
                    // NextCheck, every later tick counts toward the limit.
                    if (licenseInfo.IssueDate >= licensePayload.NextCheck)
                    {
                        // A tick past the date also counts toward the elapsed-days reminder's
                        // LaunchCount when that reminder exists.
                        if (ElapsedDaysReminder.Instance != null)
                        {
                            ElapsedDaysReminder.Instance.LaunchCount++;
                        }
                        LaunchCount++;
                        // With ValidateChecksum set, the limit trips only when LaunchCount equals
                        // TargetCount. For example, with TargetCount 3 it trips on the third
                        // counted tick. Without it, the first counted tick trips, since
                        // LaunchCount is then at least 1.
                        bool limitReached = licensePayload.ValidateChecksum ? TargetCount == LaunchCount : LaunchCount > 0;
                        if (limitReached)
                        {
                            try
                            {
                                // The license is expired and persisted before the timer is
                                // disposed, so a later message or exit happens with the expired
                                // state already written.
                                MarkLicenseExpired();
                                ReminderTimer.Dispose();
                                if (licensePayload.ValidateDebugger)
                                {
                                    // ActivationUrl is used as a message template; the two tokens
                                    // are replaced by the NextCheck date and the current time.
                                    string message = licensePayload.ActivationUrl;
                                    message = message.Replace(FieldKeys.LookupKey18, licensePayload.NextCheck.ToString());
                                    message = message.Replace(FieldKeys.LookupKey19, DateTime.Now.ToString());
                                    // The shutdown timer is started before ShowMessage, so the
                                    // window disable and the later reminder ticks run while the
                                    // message is shown.
                                    if (licensePayload.ValidateHardware)
                                    {
                                        StartShutdownTimer();
                                    }
                                    ShowMessage(message);
                                }
                                if (licensePayload.ValidateHardware)
                                {
                                    try
                                    {
                                        // Ends the current process with exit code 1 when
                                        // ValidateHardware is set, whether or not a message was
                                        // shown first.
                                        TerminateProcess(GetCurrentProcess(), 1);
                                    }
                                    catch
                                    {
                                    }
                                    return;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tracks days of use. Whole days since the stored ExpiryDate are added to ElapsedDays, and
        /// the license expires once ElapsedDays exceeds ReminderDays.
        /// </summary>
        private class ElapsedDaysReminder
        {
            /// <summary>
            /// Set elsewhere. ExpirationReminder reads it to add to this object's LaunchCount, and
            /// Release clears it.
            /// </summary>
            internal static ElapsedDaysReminder Instance;
            internal Timer ReminderTimer;
            private ChecksumVerifier settings;
            private ISigner state;
            /// <summary>
            /// Compared with LaunchCount only when settings.ValidateChecksum is set.
            /// </summary>
            internal int TargetCount;
            internal int LaunchCount;
            private Type ownerType;
            /// <summary>
            /// Passed unchanged to EncryptLicense on each save; empty until the constructor assigns
            /// the caller's arrays.
            /// </summary>
            private byte[] primaryData = new byte[0];
            private byte[] secondaryData = new byte[0];

            public ElapsedDaysReminder(ChecksumVerifier settings, ISigner state, Type owner, byte[] primary, byte[] secondary)
            {
                this.settings = settings;
                this.state = state;
                ownerType = owner;
                primaryData = primary;
                secondaryData = secondary;
            }

            public void Release()
            {
                if (ReminderTimer != null)
                {
                    ReminderTimer.Dispose();
                }
                Instance = null;
            }

            /// <summary>
            /// Timer callback under SyncRoot. ExpiryDate works as the date of the last count. For
            /// example, with ExpiryDate three days ago at midnight and the clock in the afternoon,
            /// the difference has Days equal to 3, so ElapsedDays goes from 5 to 8 and ExpiryDate
            /// becomes today at midnight.
            /// </summary>
            internal void CheckElapsedDays(object timerState)
            {
                lock (SyncRoot)
                {
                    int previousDays = state.ElapsedDays;
                    // The sum differs from previousDays only when the whole-day difference is
                    // nonzero, so several ticks on the same day save nothing. Math.Abs makes a
                    // clock set back also add days.
                    if (previousDays != state.ElapsedDays + Math.Abs(DateTime.Now.Subtract(state.ExpiryDate).Days))
                    {
                        state.ElapsedDays += Math.Abs(DateTime.Now.Subtract(state.ExpiryDate).Days);
                        DateTime now = DateTime.Now;
                        // Dropping the time of day means the next count measures from midnight, so
                        // a tick just after the following midnight already counts one day.
                        state.ExpiryDate = new DateTime(now.Year, DateTime.Now.Month, DateTime.Now.Day);
                        LicenseCore.LicenseInstaller.GetInstance().SetElapsedDays(state.ElapsedDays);
                        try
                        {
                            string keyPath = FieldKeys.LookupKey01 + LicenseOwner + AssemblyLoader.ReadBootstrapText(55562);
                            RegistryKey licenseKey = GetLicenseRoot().OpenSubKey(keyPath, false);
                            if (licenseKey == null)
                            {
                                licenseKey = GetLicenseRoot().CreateSubKey(keyPath);
                            }
                            licenseKey = GetLicenseRoot().OpenSubKey(keyPath, true);
                            if (licenseKey != null)
                            {
                                licenseKey.SetValue(AssemblyLoader.ReadBootstrapText(55568), state.EncryptLicense(primaryData, secondaryData));
                                licenseKey.Close();
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            string location = AssemblyLoader.GetAssemblyLocation(ownerType.Assembly).ToString();
                            if (location.Length > 0 && File.Exists(location))
                            {
                                WriteLicenseFile(Path.GetDirectoryName(location), LicenseKey2, state.EncryptLicense(primaryData, secondaryData));
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            FileStream stream = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + FieldKeys.LookupKey04 + LicenseKey2, FileMode.Create, FileAccess.ReadWrite);
                            byte[] bytes = Encoding.Unicode.GetBytes(state.EncryptLicense(primaryData, secondaryData));
                            stream.Write(bytes, 0, bytes.Length);
                            stream.Close();
                        }
                        catch
                        {
                        }
                    }

                    // The test is strictly greater, so with ReminderDays 30 it first trips once
                    // ElapsedDays reaches 31.
                    if (state.ElapsedDays > settings.ReminderDays)
                    {
                        if (ExpirationReminder.Instance != null)
                        {
                            ExpirationReminder.Instance.LaunchCount++;
                        }
                        LaunchCount++;
                        // Same rule as in CheckExpiration: exact equality with TargetCount when
                        // ValidateChecksum is set, otherwise the first counted tick.
                        bool limitReached = settings.ValidateChecksum ? TargetCount == LaunchCount : LaunchCount > 0;
                        if (limitReached)
                        {
                            try
                            {
                                MarkLicenseExpired();
                                ReminderTimer.Dispose();
                                if (settings.ValidateClock)
                                {
                                    // Inside this branch ElapsedDays exceeds ReminderDays, so the
                                    // difference is negative and the clamp gives 0. For example,
                                    // 30 minus 31 is -1, which becomes 0.
                                    int daysLeft = settings.ReminderDays - state.ElapsedDays;
                                    if (daysLeft < 0)
                                    {
                                        daysLeft = 0;
                                    }
                                    // ServerUrl is used as the message template; the elapsed days,
                                    // the day limit and the days left replace their tokens.
                                    string message = settings.ServerUrl;
                                    message = message.Replace(FieldKeys.ElapsedDaysToken, state.ElapsedDays.ToString());
                                    message = message.Replace(FieldKeys.DayLimitToken, settings.ReminderDays.ToString());
                                    message = message.Replace(FieldKeys.LookupKey15, daysLeft.ToString());
                                    if (settings.ValidateHardware)
                                    {
                                        StartShutdownTimer();
                                    }
                                    ShowMessage(message);
                                }
                                if (settings.ValidateHardware)
                                {
                                    try
                                    {
                                        TerminateProcess(GetCurrentProcess(), 1);
                                    }
                                    catch
                                    {
                                    }
                                    return;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts timer ticks in state.Edition. Every tick increments the count and saves it, and
        /// the license expires once Edition reaches CacheMinutes.
        /// </summary>
        private class LaunchCountReminder
        {
            internal static LaunchCountReminder Instance;
            internal Timer ReminderTimer;
            private ChecksumVerifier settings;
            private ISigner state;
            private Type ownerType;
            private byte[] primaryData = new byte[0];
            private byte[] secondaryData = new byte[0];

            public void Release()
            {
                if (ReminderTimer != null)
                {
                    ReminderTimer.Dispose();
                }
                Instance = null;
            }

            public LaunchCountReminder(ChecksumVerifier settings, ISigner state, Type owner, byte[] primary, byte[] secondary)
            {
                this.settings = settings;
                this.state = state;
                ownerType = owner;
                primaryData = primary;
                secondaryData = secondary;
            }

            /// <summary>
            /// Unlike the other two callbacks, there is no date or day gate here, so every tick
            /// increments, informs the installer and rewrites all three copies.
            /// </summary>
            internal void CheckLaunchCount(object timerState)
            {
                lock (SyncRoot)
                {
                    state.Edition++;
                    LicenseCore.LicenseInstaller.GetInstance().SetLaunchCount(state.Edition);
                    try
                    {
                        string keyPath = FieldKeys.LookupKey01 + LicenseOwner + AssemblyLoader.ReadBootstrapText(55574);
                        RegistryKey licenseKey = GetLicenseRoot().OpenSubKey(keyPath, false);
                        if (licenseKey == null)
                        {
                            licenseKey = GetLicenseRoot().CreateSubKey(keyPath);
                        }
                        licenseKey = GetLicenseRoot().OpenSubKey(keyPath, true);
                        if (licenseKey != null)
                        {
                            licenseKey.SetValue(AssemblyLoader.ReadBootstrapText(55580), state.EncryptLicense(primaryData, secondaryData));
                            licenseKey.Close();
                        }
                    }
                    catch
                    {
                    }
                    try
                    {
                        string location = AssemblyLoader.GetAssemblyLocation(ownerType.Assembly).ToString();
                        if (location.Length > 0 && File.Exists(location))
                        {
                            WriteLicenseFile(Path.GetDirectoryName(location), LicenseKey2, state.EncryptLicense(primaryData, secondaryData));
                        }
                    }
                    catch
                    {
                    }
                    try
                    {
                        FileStream stream = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + FieldKeys.LookupKey04 + LicenseKey2, FileMode.Create, FileAccess.ReadWrite);
                        byte[] bytes = Encoding.Unicode.GetBytes(state.EncryptLicense(primaryData, secondaryData));
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Close();
                    }
                    catch
                    {
                    }

                    // The test is greater-or-equal, so with CacheMinutes 10 it trips on the tenth
                    // counted tick. The limit steps here are not wrapped in a try, unlike the
                    // other reminders.
                    if (state.Edition >= settings.CacheMinutes)
                    {
                        MarkLicenseExpired();
                        ReminderTimer.Dispose();
                        if (settings.ValidateSeats)
                        {
                            // Edition is at least CacheMinutes here, so this difference is zero or
                            // negative and ends as 0 after the clamp.
                            int launchesLeft = settings.CacheMinutes - state.Edition;
                            if (launchesLeft < 0)
                            {
                                launchesLeft = 0;
                            }
                            // VendorName is used as the message template, with the used count, the
                            // limit and the launches left replacing their tokens.
                            string message = settings.VendorName;
                            message = message.Replace(FieldKeys.UsedLaunchesToken, state.Edition.ToString());
                            message = message.Replace(FieldKeys.LookupKey25, settings.CacheMinutes.ToString());
                            message = message.Replace(FieldKeys.LaunchesLeftToken, launchesLeft.ToString());
                            if (settings.ValidateHardware)
                            {
                                StartShutdownTimer();
                            }
                            ShowMessage(message);
                        }
                        if (settings.ValidateHardware)
                        {
                            try
                            {
                                TerminateProcess(GetCurrentProcess(), 1);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The attribute ties this class to ActivationLicenseProvider, so LicenseManager checks on
        /// it go through that provider. LicenseManager.Validate throws LicenseException when no
        /// valid license is granted. The type to validate is resolved from a metadata token through
        /// TokenResolver.
        /// </summary>
        [LicenseProvider(typeof(ActivationLicenseProvider))]
        private class LicenseValidator
        {
            private void ValidateLicense()
            {
                LicenseManager.Validate(Type.GetTypeFromHandle(TokenResolver.GetTypeHandleFromToken(33554486)));
            }
        }

        /// <summary>
        /// License object carrying the key string supplied at construction. Dispose releases
        /// nothing, and the owner reference is only stored.
        /// </summary>
        private class ProviderLicense : License
        {
            private object owner;
            private string licenseKey;

            public ProviderLicense(object owner, string key)
            {
                this.owner = owner;
                licenseKey = key;
            }

            public override string LicenseKey
            {
                get { return licenseKey; }
            }

            public override void Dispose()
            {
            }
        }

        internal partial class RsaCryptoProvider : RSA
        {
            /// <summary>
            /// Blob type tags paired with the static blobs below.
            /// </summary>
            private const int PublicKeyBlobType = 1;
            private const int PrivateKeyBlobType = 2;

            private static byte[] publicKeyBlob;
            private static byte[] privateKeyBlob;

            /// <summary>
            /// Key size held in bytes. The default of 256 bytes is 2048 bits, and the other
            /// constructor divides bits by 8, so 1024 bits gives 128.
            /// </summary>
            private int keySize;
            private LargeInteger privateExponent;
            private LargeInteger primeP;
            private LargeInteger primeQ;
            private LargeInteger dpExponent;
            private LargeInteger dqExponent;
            private LargeInteger crtCoefficient;
            private LargeInteger publicExponent;
            private LargeInteger modulus;

            public RsaCryptoProvider()
            {
                keySize = 256;
            }

            public RsaCryptoProvider(int keySizeInBits)
            {
                keySize = keySizeInBits / 8;
            }

            /// <summary>
            /// The returned arrays are the same instances held by the LargeInteger fields, and
            /// nothing is copied. The private parts are added only when requested.
            /// </summary>
            public override RSAParameters ExportParameters(bool includePrivateParameters)
            {
                var p = new RSAParameters { Modulus = modulus.Bytes, Exponent = publicExponent.Bytes };
                if (includePrivateParameters)
                {
                    p.D = privateExponent.Bytes; p.P = primeP.Bytes; p.Q = primeQ.Bytes;
                    p.DP = dpExponent.Bytes; p.DQ = dqExponent.Bytes; p.InverseQ = crtCoefficient.Bytes;
                }
                return p;
            }

            /// <summary>
            /// All eight parts are taken from p. A part that is null in p becomes a LargeInteger
            /// over null, and a later export returns that null.
            /// </summary>
            public override void ImportParameters(RSAParameters p)
            {
                modulus = new LargeInteger(p.Modulus); publicExponent = new LargeInteger(p.Exponent);
                privateExponent = new LargeInteger(p.D); primeP = new LargeInteger(p.P); primeQ = new LargeInteger(p.Q);
                dpExponent = new LargeInteger(p.DP); dqExponent = new LargeInteger(p.DQ); crtCoefficient = new LargeInteger(p.InverseQ);
            }

            /// <summary>
            /// A part of the key: its big-endian bytes.
            /// </summary>
            private struct LargeInteger
            {
                /// <summary>
                /// Big-endian bytes are stored by reference, exactly as given to the constructor.
                /// </summary>
                public readonly byte[] Bytes;
                public LargeInteger(byte[] bytes) { Bytes = bytes; }
            }
        }
    }
}
