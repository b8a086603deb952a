namespace Sysatro.Edsim.NumLib.SpecFunc {
   /// <summary>
   ///   The SpecFunc namespace holds classes and methods to calculation special functions
   /// </summary>

   internal class NamespaceDoc {}
}
