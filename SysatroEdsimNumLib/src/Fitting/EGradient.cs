namespace Sysatro.Edsim.NumLib.Fitting {

   /// <summary>
   /// Differentiation controls
   /// </summary>
   
   public enum EGradient {   
      /// <summary>
      /// Independent variable
      /// </summary>
      DSDY=0,
   
      /// <summary> 
      /// Dependent variable (one matrix row for each data) 
      /// </summary>
      DODY=1, 
   
      /// <summary>
      /// Parameter set
      /// </summary>
      DODP=2
   }
   
}
