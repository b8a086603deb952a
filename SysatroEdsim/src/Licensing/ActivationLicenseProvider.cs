using System;
using System.ComponentModel;

namespace Licensing
{
	[DesignTimeVisible(false)]
	internal partial class ActivationLicenseProvider : LicenseProvider
	{
		/// <summary>
		/// 1 / 2^31.
		/// </summary>
		private const double TwoToMinus31 = 4.656612873077393e-10;

		/// <summary>
		/// 1 / 2^32.
		/// </summary>
		private const double TwoToMinus32 = 2.3283064365386963e-10;

		private const uint MixConstantA = 842502087u;

		private const uint MixConstantB = 3579807591u;

		private const uint MixConstantC = 273326509u;

		private const uint Bit30Mask = 1073741824u;

		/// <summary>
		/// Bit 31 is the sign bit when the value is read as an int.
		/// </summary>
		private const uint Bit31Mask = 2147483648u;

		private const uint StateReady = 1u;

		private const uint StateActive = 2u;

		/// <summary>
		/// Shares value 1 with StateReady, and StateBusy shares 2 with StateActive, so a comparison
		/// on the value alone cannot tell these sets apart.
		/// </summary>
		private const uint StateIdle = 1u;

		private const uint StateBusy = 2u;

		private const uint StateFailed = 3u;

		private const uint StateExpired = 4u;

		/// <summary>
		/// Both locks start null and must be assigned before any lock statement uses them, since
		/// locking on null throws.
		/// </summary>
		internal static object SyncRoot = null;

		internal static object ConfigLock = null;

		private static System.Collections.SortedList RegisteredCategories = null;

		private static System.Collections.SortedList CachedStatus = null;

		private static bool licenseChecked = false;

		private static bool trialExpired = false;

		internal static byte[] PublicKeyBlob = new byte[]
		{
			0x00
		};

		private uint hashStateA;

		private uint hashStateB;

		private uint hashStateC;

		private uint hashStateD;

		private uint hashStateE;

		internal static byte[] LicenseSignature = new byte[0];

		internal static byte[] LicenseHash = null;

		internal static string MachineKey = null;

		private static System.Timers.Timer CheckTimer = null;

		/// <summary>
		/// Starts at MaxValue, so no real time is later than it until a check stores one.
		/// </summary>
		private static System.DateTime LastCheckTime = System.DateTime.MaxValue;

		private static string cachedMachineId = "MACHINE_ID_PLACEHOLDER";

		internal static string LicenseKey2 = null;

		internal static string LicenseOwner = null;

		private static string cachedProductName = "Activesynclib";

		private static bool productChecked = true;

		private static string cachedExpiry = "Syntaxlib";

		private static bool expiryChecked = true;

		private static string cachedEmail = "Luciatable";

		private static bool emailChecked = true;

		private static string cachedHostName = "Diagramming";

		private static bool hostChecked = false;

		private static string cachedAddress = "DotNetAddOn";

		private static bool addressChecked = false;

		private static string cachedSerial = "AdvancedParsing";

		private static bool serialChecked = false;

		private static string cachedFingerprint = null;

		private static bool fingerprintChecked = false;

		[System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "EnableWindow")]
		internal static extern bool EnableWindow(nint p0, bool p1);

		/// <summary>
		/// p2 is the buffer size in characters and should not exceed p1's capacity; a result equal
		/// to p2 means the path was cut short.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetModuleFileName", SetLastError = true)]
		public static extern uint GetModuleFileName(
			[System.Runtime.InteropServices.In] nint p0, 
			[System.Runtime.InteropServices.Out] System.Text.StringBuilder p1, 
			[System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] int p2
		);

		/// <summary>
		/// With GetCurrentProcess this ends the process at once, without running finally blocks.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "TerminateProcess", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		internal static extern bool TerminateProcess(nint p0, int p1);

		[System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetCurrentProcess", CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
		internal static extern nint GetCurrentProcess();

		/// <summary>
		/// Returns the low 32 bits of the size and writes the high part through p1 when p1 is
		/// non-zero.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "GetFileSize", SetLastError = true)]
		private static extern uint GetFileSize(uint p0, nint p1);

		[System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "ReadFile", SetLastError = true)]
		private static extern uint ReadFile(uint p0, byte[] p1, uint p2, ref uint p3, nint p4);

		[System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "CreateFile", SetLastError = true)]
		private static extern uint CreateFile(string p0, uint p1, uint p2, nint p3, uint p4, uint p5, nint p6);

		[System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "CreateFile")]
		private static extern nint CreateFile(string p0, uint p1, int p2, nint p3, int p4, int p5, nint p6);

		[System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
		private static extern bool WriteFile(uint p0, byte[] p1, uint p2, ref uint p3, nint p4);

		[System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
		private static extern bool CloseHandle(uint p0);

		/// <summary>
		/// p1 is the buffer size in bytes; if it is too small the call fails and writes back the
		/// size it needs.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("iphlpapi.dll", EntryPoint = "GetAdaptersInfo", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
		internal static extern int GetAdaptersInfo(nint p0, ref long p1);
	}
}
