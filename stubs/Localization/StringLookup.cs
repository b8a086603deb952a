// Stand-in written for this project (Edsim), not the vendor's code. It stands for the program's
// hidden string table, Localization.StringLookup, an outside library that no package registry
// serves. It decodes nothing and holds no text: every string getter returns the placeholder
// "id:<number>" (non-empty, distinct per id, no braces, a valid absolute URI) and every flag
// getter returns true. The getters are the names the built code calls.
using System.Globalization;

namespace Localization
{
    public static class StringLookup
    {
        public static string GetString(int id) { return Placeholder(id); }
        public static string iCLF7NRJcZ(int id) { return Placeholder(id); }
        public static string Get(int id) { return Placeholder(id); }

        public static bool GetFlag(int id) { return true; }
        public static bool IsSet(int id) { return true; }
        public static bool sQfF0mVKXS(int id) { return true; }

        private static string Placeholder(int id) { return "id:" + id.ToString(CultureInfo.InvariantCulture); }
    }
}
