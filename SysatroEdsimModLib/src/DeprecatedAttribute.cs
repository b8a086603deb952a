/*
 * Marker attribute for classes; it carries no data, may be applied once per class and is not
 * inherited.
 */
using System;
namespace Sysatro.Edsim.ModLib { 
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class DeprecatedAttribute : Attribute {
  public DeprecatedAttribute() { }
  } // DeprecatedAttribute
} // Sysatro.Edsim.ModLib
