using System;
using System.Linq;
using System.Security.Policy;
using System.IO;

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModFit;

using ReflectionHelper = Sysatro.Edsim.ModLib.ReflectionHelper;

namespace Sysatro.Edsim.ModWrk
{
    public class DllLoader
    {
        private string    file;
        private TWorkModel model;
        private AppDomain appDomain;

        public TWorkModel Model { get { return model; } }

        public DllLoader(string file)
        {
            this.file = file;
        }

        /// <summary>
        /// The temporary domain is always unloaded, even when loading fails.
        /// </summary>
        public void Load()
        {
            try
            {
                load();
            }
            finally
            {
                if (appDomain != null)
                {
                   AppDomain.Unload(appDomain);
                   appDomain = null;
                }
            }
        }

        private void load()
        {
            //--------------------------------------------
            // create instance of model object from .Dll
            //--------------------------------------------

            // unique application name
            string appName = "Edsim" + Guid.NewGuid().ToString();

            // create separate application domain
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationName = appName;
            // The new domain finds the program's libraries in the program folder (Mono leaves the
            // base unset otherwise).
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            appDomain = AppDomain.CreateDomain(appName, null, setup);

            // construct model object
            string name = "Sysatro.Edsim.Model." + Path.GetFileNameWithoutExtension(file);
            // The model is created in the other domain, so its type must be serializable or a
            // MarshalByRefObject for the cast to work.
            TWorkModel obj1 = (TWorkModel)appDomain.CreateInstanceFrom(file, name).Unwrap();
            obj1.Build(true);

            //--------------------------------------------
            // create model from serialized XML string
            //--------------------------------------------
            
            string xml  = obj1.GetXML();
            model = TWorkModel.CreateFromXMLString(xml);
        }
    }
}
