namespace Sysatro.Edsim.NumLib.Fitting {

   /// <summary>
   /// Weighting of the residuals in a fit
   /// </summary>
   public enum EWeighting {
      /// <summary>Ordinary least squares, absolute: weight 1</summary>
      OLSA,
      /// <summary>Ordinary least squares, relative: weight 1/Yobs²</summary>
      OLSR,
      /// <summary>Weighted least squares, SD taken at the observed value: weight 1/SD²</summary>
      WLSD,
      /// <summary>Weighted least squares, SD taken at the simulated value: weight 1/SD²</summary>
      WLSS
   }
}
