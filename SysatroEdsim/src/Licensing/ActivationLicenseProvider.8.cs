using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Sysatro.Dialogs;

namespace Licensing
{
	partial class ActivationLicenseProvider
	{
		/// <summary>
		/// Raised when an activation request to the activation service ends.
		/// </summary>
		internal delegate void ActivateCompletedEventHandler(object sender, ActivateCompletedEventArgs e);

		/// <summary>
		/// No licence is granted through this provider: the licence store holds none.
		/// </summary>
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			return null;
		}

		private partial class ChecksumVerifier
		{
			internal bool AllowUpgrade;

			internal int LaunchLimit;
		}

		// Identifiers of this machine for its fingerprint, from calls that work on every platform.
		static string GetFirstHardwareId() { return Environment.MachineName; }
		static string GetSecondHardwareId() { return Environment.OSVersion.Platform.ToString(); }
		static string GetThirdHardwareId() { return Environment.ProcessorCount.ToString(); }
		static string GetFourthHardwareId() { return Environment.UserDomainName; }
		static string GetFifthHardwareId() { return Environment.Is64BitOperatingSystem.ToString(); }
		static string GetSixthHardwareId()
		{
			var nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
			return nic != null ? nic.GetPhysicalAddress().ToString() : Environment.MachineName;
		}

		/// <summary>
		/// The public key of the licence signatures from its XML text; a text that is no key gives
		/// a key of no use, so that no signature verifies with it.
		/// </summary>
		static RSACryptoServiceProvider LoadPublicKey(string keyText)
		{
			var rsa = new RSACryptoServiceProvider();
			try { rsa.FromXmlString(keyText); }
			catch (Exception) { }
			return rsa;
		}

		static bool VerifySignature(RSACryptoServiceProvider key, byte[] data, byte[] signature)
		{
			try { return key.VerifyData(data, new SHA1CryptoServiceProvider(), signature); }
			catch (Exception) { return false; }
		}

		static void ShowMessage(string message)
		{
			MessageBoxEx.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Licences are kept per user.
		/// </summary>
		static bool IsMachineWide()
		{
			return false;
		}

		/// <summary>
		/// Writes the encrypted licence text as a file in the given folder.
		/// </summary>
		static void WriteLicenseFile(string folder, string name, string text)
		{
			File.WriteAllText(Path.Combine(folder, name), text, Encoding.Unicode);
		}
	}
}
