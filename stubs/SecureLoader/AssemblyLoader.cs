// Stand-in written for this project (Edsim), not the vendor's code. It stands for
// SecureLoader.AssemblyLoader, the outside library (served by no package registry) that holds
// the program's hidden start-up texts. It decodes nothing and holds no text: ReadBootstrapText
// returns the placeholder "id:<number>" (non-empty, distinct per id, no braces, a valid
// absolute URI).
using System.Globalization;
using System.Reflection;

namespace SecureLoader
{
    public static class AssemblyLoader
    {
        public static string ReadBootstrapText(int id) { return "id:" + id.ToString(CultureInfo.InvariantCulture); }

        /// <summary>The file an assembly was loaded from.</summary>
        public static string GetAssemblyLocation(Assembly assembly) { return assembly.Location; }
    }
}
