/*
 * Static constructor that gives the provider's shared locks, sorted tables, byte buffers, cached
 * strings and their checked flags a set starting state before any static member is used.
 */
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Licensing
{
	internal partial class ActivationLicenseProvider : LicenseProvider
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		static ActivationLicenseProvider()
		{
			SyncRoot = new object();
			// There is a separate lock from SyncRoot, so holding one does not block code that
			// locks the other.
			ConfigLock = new object();
			// SortedList keeps entries ordered by key and throws on a duplicate key passed to Add.
			RegisteredCategories = new SortedList();
			CachedStatus = new SortedList();
			licenseChecked = false;
			trialExpired = false;
			PublicKeyBlob = new byte[0];
			LicenseSignature = new byte[32];
			LicenseHash = new byte[16];
			MachineKey = "";
			cachedMachineId = null;
			LicenseKey2 = "";
			LicenseOwner = "";
			cachedProductName = "";
			// Each cached string is paired with a flag that starts false.
			productChecked = false;
			cachedExpiry = "";
			expiryChecked = false;
			cachedEmail = "";
			emailChecked = false;
			cachedHostName = "";
			hostChecked = false;
			cachedAddress = "";
			addressChecked = false;
			cachedSerial = "";
			serialChecked = false;
			cachedFingerprint = "";
			fingerprintChecked = false;
		}
	}
}
