namespace Sysatro.Edsim.NumLib.Fitting {
   /// <summary>
   ///     The Fitting namespace holds classes and methods to perform
   ///     regression
   /// </summary>

   internal class NamespaceDoc {}
}
