namespace Sysatro.Edsim.NumLib {

   /// <summary>
   /// A function of one variable, as the root finders, integrators and minimizers take it
   /// </summary>
   public delegate double FuncProc(double x);

   /// <summary>
   /// Arrays indexed from 1 up to and including n, as the kinetic formulas number them
   /// </summary>
   public static class VBArray {
      public static T[] Dim<T>(int n) { return new T[n + 1]; }
   }
}
