namespace Sysatro.Edsim.NumLib.Matrix {
   /// <summary>
   ///     The Matrix namespace holds classes and methods to perform matrix algebra
   /// </summary>

   internal class NamespaceDoc {}
   
}
