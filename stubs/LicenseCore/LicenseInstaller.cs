// Stand-in written for this project (Edsim), not the vendor's code. It stands for LicenseCore,
// the outside licence store (served by no package registry) that Protection and the About box
// ask. It holds no licence and never reports one as valid, whatever is asked: the status is
// never Licensed, and installing a licence always fails. There is no key, setting or bypass.
using System;
using System.Collections;

namespace LicenseState
{
    public enum LicenseNotifier { Unlicensed, Licensed, Invalid, Expired }
}

namespace LicenseStorage
{
    /// <summary>Where a licence is kept.</summary>
    public enum LicenseItem { LocalFile, Registry }
}

namespace Licensing
{
    /// <summary>The kind of a network licence.</summary>
    public enum LicenseItem { Server, Workstation }
}

namespace LicenseCore
{
    public sealed class LicenseInstaller
    {
        private static readonly LicenseInstaller current = new LicenseInstaller();

        private LicenseInstaller() { }

        public static LicenseInstaller GetCurrent() { return current; }
        public static LicenseInstaller GetInstance() { return current; }

        /// <summary>Always throws: this store cannot hold a licence.</summary>
        public static void InstallLicense(string file)
        {
            throw new InvalidOperationException("The licence could not be installed: this build has no licence store.");
        }

        public global::LicenseState.LicenseNotifier GetStatus() { return global::LicenseState.LicenseNotifier.Unlicensed; }
        public bool HasRestrictions() { return false; }
        public bool HasExpiration() { return false; }
        public int GetDaysSinceInstall() { return 0; }
        public int ExpirationDays { get { return 0; } }
        public bool IsHardwareLocked() { return false; }
        public string HardwareID { get { return string.Empty; } }

        /// <summary>No licence, so no licence information: an empty table.</summary>
        public Hashtable GetInfoTable() { return new Hashtable(); }

        /// <summary>Nothing is stored: the status stays unlicensed.</summary>
        public void SetStatus(global::LicenseState.LicenseNotifier status) { }
        public void SetElapsedDays(int days) { }
        public void SetLaunchCount(int count) { }

        /// <summary>No network licence is held, so none is released.</summary>
        public global::Licensing.LicenseItem GetLicenseItem() { return global::Licensing.LicenseItem.Workstation; }
        public void ReleaseServerLicense(string key) { }
        public void ReleaseWorkstationLicense(string key) { }
        public string GetLicenseKey() { return string.Empty; }

        public global::LicenseStorage.LicenseItem GetStorageKind() { return global::LicenseStorage.LicenseItem.LocalFile; }
        public string GetLicenseText() { return string.Empty; }

        /// <summary>Always throws: this store cannot hold a licence.</summary>
        public void SaveLicenseFile(string text) { throw new InvalidOperationException("The licence could not be saved: this build has no licence store."); }
        public void SaveLicenseRegistry(string text) { throw new InvalidOperationException("The licence could not be saved: this build has no licence store."); }
    }
}
