/*
 * Checks a work model for the objects and time settings a host application needs, adding one line
 * per failed check to an error or a warning text. The mwpharm flag chooses between two sets of
 * checks, and the model counts as compatible only when no error line was written. Warnings never
 * change the result.
 */
using System.Text;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using System.Linq;

namespace Sysatro.Edsim.MwpLib
{
    public static class Utility
    {
        /// <summary>
        /// True if a model can be used with MwPharm++.
        /// Additional errros and warnings are returned in "errors" and "warnings")
        /// Set mwpharm to false to check for ModelIt compatibility instead.
        /// </summary>
        public static bool IsModelCompatible(TWorkModel model, out string errors, out string warnings, bool mwpharm = true)
        {
            // Errors and warnings are kept in separate builders because only the error text
            // decides the returned value.
            StringBuilder sberr = new StringBuilder();
            StringBuilder sbwarn = new StringBuilder();

            // General check
            if (mwpharm)
            {
                if (model.FindObject<BPatient>("P", false) == null) sberr.AppendLine("ERROR : A TPatient object named 'P' is missing (one required).");
                if (model.FindObject<TPolyMon>("PK", false) == null) sberr.AppendLine("ERROR : A TPolyMon object named 'PK' is missing (one required).");
            }
            // Compartments
            if (mwpharm)
            {
               // With mwpharm set, the compartment must be found under the name C01 with the false
               // argument. Otherwise the call on the next branch, which passes true, is used
               // instead.
               if (model.FindObject<TCompartment>("C01", false) == null) sberr.AppendLine("ERROR : A TCompartment object named 'C01' is missing (one required)).");
            }
            else
            {
                if (model.FindObject<TCompartment>("C01", true) == null) sberr.AppendLine("ERROR : Missing TCompartment object (one or more required using any name).");
            }

            // Reference object
            if (model.FindObject<TReference>("R01", true) == null) sberr.AppendLine("ERROR : Missing TReference object (one or more required using any name).");
            // Integrator
            if (mwpharm)
            {
                // A missing AUC integrator or TOT body only adds a warning, so the model can still
                // pass.
                if (model.FindObject<TIntegrator>("AUC", false) == null) sbwarn.AppendLine("WARNING : Please connect a TIntegrator object named AUC to central compartment C01 (optional).");
            }
            // Total Body object
            if (mwpharm)
            {
                if (model.FindObject<TBody>("TOT", true) == null) sbwarn.AppendLine("WARNING : Please add a TBody object named TOT to the model (optional).");
            }

            // Observation input and output
            if(model.FindObject<BInput>(null, true) == null) sberr.AppendLine("ERROR : Missing TInput object (one or more required using any name).");
            if(model.FindObject<BOutput>(null, true) == null) sberr.AppendLine("ERROR : Missing TOutput object (one or more required using any name).");

            // Time unit must be hours
            if (mwpharm)
            {
                // A simulation time unit whose factor is not 1.0 yields only a warning, since the
                // message says the host will enforce hours.
                if (model.Sys.Tsim.Unit.Factor != 1.0) sbwarn.AppendLine("WARNING: Simulation time must be set to hours (MwPharm++ will enforce this)");
                // Every time-quantity event constant on objects with events must have a unit
                // factor of 1.0, except constants of type Tnul. A constant in another time unit
                // becomes an error.
                foreach (TObject o in model.Objects.Values.Where(o => o.hasEvents))
                    foreach (TEvtConstant e in o.EvtConstants.Values.Where(e => e.Quantity.Name == TQuantity.Time.Name))
                        if ( e.Unit.Factor != 1.0 && e.ConType != EvtConstantType.Tnul) 
                            sberr.AppendLine($"ERROR : Non-standard time unit ({e.Unit.Name}) in constant [{e.FullName}]. Must be set to hours");
            }

            // Return results
            errors = sberr.ToString();
            warnings = sbwarn.ToString();
            // A model that has warnings but no errors still returns true.
            return sberr.Length == 0;
        }
    }
}
