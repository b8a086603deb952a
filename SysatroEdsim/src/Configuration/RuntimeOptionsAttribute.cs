/*
 * Defines an attribute that holds three on/off switches and a description string, each read and
 * written through a matching getter and setter pair.
 */
using FileLib;
using System;
using System.Runtime.InteropServices;

namespace Configuration
{
	/// <summary>
	/// AllowMultiple lets the same target carry several instances with different settings, and
	/// Inherited = false keeps derived classes from picking it up from a base class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = true, Inherited = false), ComVisible(true)]
	internal sealed class RuntimeOptionsAttribute : Attribute
	{
		private bool jitTracking;

		private bool validationEnabled;

		private bool loggingEnabled;

		private string description;

		/// <summary>
		/// Each getter and setter pair reads or writes its field directly, with no checks, so a
		/// getter returns whatever was set last.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public bool GetJitTracking()
		{
			return jitTracking;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetJitTracking(bool value)
		{
			jitTracking = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool GetValidationEnabled()
		{
			return validationEnabled;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetValidationEnabled(bool value)
		{
			validationEnabled = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public string GetDescription()
		{
			return description;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetDescription(string value)
		{
			description = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool GetLoggingEnabled()
		{
			return loggingEnabled;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetLoggingEnabled(bool value)
		{
			loggingEnabled = value;
		}

		/// <summary>
		/// All three switches start on, so an instance whose setters are never called reports every
		/// option as enabled.
		/// </summary>
		public RuntimeOptionsAttribute()
		{
			jitTracking = true;
			validationEnabled = true;
			loggingEnabled = true;
			description = "";
		}
	}
}
