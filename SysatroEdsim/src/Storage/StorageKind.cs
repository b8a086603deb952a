/*
 * Enumerates three storage kinds, valued 0, 1 and 2 by declaration order since none are assigned.
 */
using FileLib;
using System.Reflection;

namespace Storage
{
	internal enum StorageKind
	{
		[Obfuscation(Exclude = true, StripAfterObfuscation = false)]
		Inbuilt,
		[Obfuscation(Exclude = true, StripAfterObfuscation = false)]
		ExternalAssembly,
		[Obfuscation(Exclude = true, StripAfterObfuscation = false)]
		HDD
	}
}
