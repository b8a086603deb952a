/*
 * Encrypts a string with a Rijndael transform in CBC mode and returns the ciphertext as Base64
 * text, reading the input's bytes through a Unicode encoding first.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Licensing
{
    internal partial class ActivationLicenseProvider : LicenseProvider
    {
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string DecryptString(string value)
		{
			byte[] key = new byte[32];
			byte[] iv = new byte[16];

			RijndaelManaged rijndael = new RijndaelManaged();
			SetCipherMode(rijndael, CipherMode.CBC);
			ICryptoTransform transform = (ICryptoTransform)CreateEncryptor2(rijndael, key, iv);

			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);

			byte[] data = (byte[])GetEncodedBytes(GetUnicodeEncoding(), value);
			WriteBytes(cryptoStream, data, 0, data.Length);
			// The last cipher block has to reach the memory stream before its bytes are copied out
			// below, so this flush must come first.
			FlushCryptoStream(cryptoStream);

			byte[] encrypted = (byte[])ToByteArray(memoryStream);
			CloseStream(memoryStream);
			CloseStream(cryptoStream);

			// Base64 lets the binary ciphertext be kept and passed around as text.
			return (string)ToBase64String(encrypted);
		}
	}
}
