/*
 * Compiles C# model source into a class library with the CodeDom C# provider, either one .cs file
 * or every .cs file under a folder. Generate is the single entry point: it picks the mode from the
 * path's attributes. Each mode then loads assembly names and folders from References.cfg through
 * GetReferences, turns them into reference paths with AddExternalReference, compiles, and passes
 * the results to HandleErrors. The outcome is reported through Success and the Errors text, which
 * gathers warnings, compiler errors or an exception message. The text builder is never cleared, so
 * reusing an instance appends to earlier output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.CodeDom.Compiler;
using System.Xml.Linq;
using Sysatro.Edsim.FileLib;

namespace Sysatro.Edsim.ModWrk
{
    public class DllGenerator
    {
        /// <summary>
        /// Path to compile: either a .cs file or a folder whose .cs files form one library. It is
        /// fixed at construction.
        /// </summary>
        private string   file;

        private string   sysPath;  // System path for reference files
        private string   usrPath;  // User path for reference file
        private string   embPath;  // Embedd path for file resource files

        /// <summary>
        /// Filled by GetReferences. Each entry is an assembly name without the .dll extension,
        /// which AddExternalReference appends.
        /// </summary>
        private string[] sysRefs;  // System reference files
        private string[] usrRefs;  // User reference files
        private string[] embRefs;  // Embedded resource files

        /// <summary>
        /// Stays false until a compile finishes without errors. An exception caught in Generate
        /// also sets it to false.
        /// </summary>
        public bool   Success { get; private set; }
        public string Errors  { get { return errors.ToString(); } }
        private StringBuilder errors = new StringBuilder();

        public DllGenerator(string file)
        {
            this.file = file;
        }

        public void Generate()
        {
            // Any exception is caught here and turned into an error message instead of
            // propagating. Examples are a missing path, an unreadable or malformed References.cfg,
            // or a missing System, User or Embed element.
            try
            {
                FileAttributes attr = File.GetAttributes(file);
                // Bitwise test of the Directory flag. A folder selects library mode; anything else
                // is compiled as a single file.
                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    generateLib();
                }
                else
                {
                    generate();
                }
            }
            catch (Exception e)
            {
                errors.AppendLine("Unexpected error: ");
                errors.AppendLine(e.Message);
                Success = false;
            }
        }

        private void generate()
        {
            // read references config
            GetReferences();

            // create compiler parameters
            CompilerParameters parms = new CompilerParameters();
            // These arrays are filled by the GetReferences call just above, so that call must come
            // first. System references are added here and user references after the output
            // settings.
            AddExternalReference(parms, sysRefs, sysPath);
            parms.GenerateInMemory = false;
            parms.WarningLevel = 4;
            parms.IncludeDebugInformation = false;
            parms.GenerateExecutable = false;
            parms.CompilerOptions = "/optimize";
            // Output sits beside the source with only the extension swapped, so Pk.cs gives Pk.dll
            // in the same folder.
            parms.OutputAssembly = Path.ChangeExtension(file, "dll");

            // add user references
            AddExternalReference(parms, usrRefs, usrPath);

            // compile code file
            string[] files = new string[1] { file };
            CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp");
            CompilerResults results = provider.CompileAssemblyFromFile(parms, files);

            // handle errors
            HandleErrors(results);
        }

        private void generateLib()
        {
            DirectoryInfo dir = new DirectoryInfo(file);
            // Collects .cs files from the folder and all its subfolders. All of them go into one
            // compilation, so they must compile together.
            FileInfo[] files = dir.GetFiles("*.cs", SearchOption.AllDirectories);

            // collect .cs files
            List<string> list = new List<string>();
            foreach (FileInfo fi in files)
            {
                list.Add(fi.FullName);
            }
            string[] cs = list.ToArray();

            // create compiler parameters
            CompilerParameters parms = new CompilerParameters();
            parms.GenerateExecutable = false;
            parms.GenerateInMemory = false;
            parms.IncludeDebugInformation = false;
            // The library output is always named ModObj.dll and placed inside the source folder
            // itself.
            parms.OutputAssembly = Path.Combine(file, "ModObj.dll");
            parms.WarningLevel = 4;
            parms.CompilerOptions = "/optimize";

            // read references config
            GetReferences("ModObj");
            // GetReferences removed a user reference named ModObj before these references are
            // added. As a result, the assembly being built is not listed as a reference to its own
            // output name.
            AddExternalReference(parms, sysRefs, sysPath);
            AddExternalReference(parms, usrRefs, usrPath);

            // compiler version
            Dictionary<string, string> option = new Dictionary<string, string>();
            // Requests the v4.0 compiler for library builds. The single-file path creates the
            // provider without options.
            option.Add("CompilerVersion", "v4.0");

            // compile code file
            CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp", option);
            CompilerResults results = provider.CompileAssemblyFromFile(parms, cs);

            // handle errors
            HandleErrors(results);
        }

        private void HandleErrors(CompilerResults results)
        {
            // Warnings are reported only when the build has no errors, and a failed build lists
            // only its errors. A build with warnings still counts as a success.
            if (!results.Errors.HasErrors)
            {
                if (results.Errors.HasWarnings)
                {
                    errors.AppendLine("Warnings:");
                    foreach (CompilerError e in results.Errors)
                    {
                        if (e.IsWarning)
                        {
                            errors.AppendLine(e.ErrorText);
                        }
                    }
                }
                Success = true;
            }
            else
            {
                errors.AppendLine("Errors:");
                foreach (CompilerError e in results.Errors)
                {
                    if (!e.IsWarning)
                    {
                        errors.AppendLine(e.ErrorText);
                    }
                }
                Success = false;
            }
        }

        /// <summary>
        /// References.cfg must hold System, User and Embed elements, each with a Path attribute and
        /// child elements whose text is an assembly name. First() throws if one of them is absent,
        /// and Generate catches that.
        /// </summary>
        private void GetReferences(string exclude = "")
        {
            string cfg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "References.cfg");

            string content = FileExt.ReadFile(cfg);
            XDocument doc = XDocument.Parse(content);

            sysPath = doc.Descendants("System").First().Attribute("Path").Value;
            usrPath = doc.Descendants("User").First().Attribute("Path").Value;
            embPath = doc.Descendants("Embed").First().Attribute("Path").Value;

            List<string> sysList = new List<string>();
            List<string> usrList = new List<string>();
            List<string> embList = new List<string>();

            // Descendants() gathers every nested element under all matching elements. Each child's
            // text becomes one entry, in document order.
            foreach (XElement elem in doc.Descendants("System").Descendants())
            {
                sysList.Add(elem.Value);
            }
            foreach (XElement elem in doc.Descendants("User").Descendants())
            {
                usrList.Add(elem.Value);
            }
            foreach (XElement elem in doc.Descendants("Embed").Descendants())
            {
                embList.Add(elem.Value);
            }

            // List.Remove drops only the first entry equal to the name. A name that is not in the
            // list leaves it unchanged.
            if (exclude != "") usrList.Remove(exclude);

            sysRefs = sysList.ToArray();
            usrRefs = usrList.ToArray();
            embRefs = embList.ToArray();
        }

        private void AddExternalReference(CompilerParameters parms, string[] assemblies, string dir)
        {
            // An empty folder leaves bare names such as System.dll for the compiler to resolve.
            // Otherwise the application base folder and the configured folder are put in front, so
            // folder lib and name Foo give base/lib/Foo.dll.
            if (dir != "") dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir) + Path.DirectorySeparatorChar;

            foreach (string asm in assemblies)
            {
                parms.ReferencedAssemblies.Add(dir + asm + ".dll");
            }
        }

        private void AddEmbeddedResource(CompilerParameters parms, string[] resources, string dir)
        {
            if (dir != "") dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir) + Path.DirectorySeparatorChar;

            foreach (string asm in resources)
            {
                parms.EmbeddedResources.Add(dir + asm + ".dll");
            }
        }
    }
}
