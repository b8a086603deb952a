// Stand-in for MindFusion (MindFusion.Licensing and the placeholder namespaces MindFusion.Common,
// MindFusion.Common.WinForms), written for this project. No key is needed or checked.
namespace MindFusion.Licensing
{
    public static class LicenseManager
    {
        public static void AddLicense(string key) { }
    }
}

namespace MindFusion.Common
{
    internal static class Placeholder { }
}

namespace MindFusion.Common.WinForms
{
    internal static class Placeholder { }
}
