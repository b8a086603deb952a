// Stand-in written for this project (Edsim), not the vendor's code. It stands for the C# language
// add-on, the .NET project resolver and the shared DisposableObject of ActiproSoftware
// SyntaxEditor, an outside library that no package registry serves. IntelliPrompt and the
// resolver do nothing here: the event is never raised and no reference is loaded.
using System;

namespace ActiproSoftware.ComponentModel
{
    public abstract class DisposableObject : IDisposable
    {
        public void Dispose() { }
    }
}

namespace ActiproSoftware.SyntaxEditor.Addons.CSharp
{
    public class CSharpSyntaxLanguage : SyntaxLanguage
    {
        /// <summary>Never raised: there is no member list.</summary>
        public event IntelliPromptMemberListPreFilterEventHandler SyntaxEditorIntelliPromptMemberListPreFilter
        {
            add { }
            remove { }
        }
    }
}

namespace ActiproSoftware.SyntaxEditor.Addons.DotNet.Dom
{
    /// <summary>Makes its cache folder when given its path; loads, caches and prunes nothing.</summary>
    public class DotNetProjectResolver : ActiproSoftware.ComponentModel.DisposableObject
    {
        private string cachePath;
        public string CachePath { get { return cachePath; } set { cachePath = value; System.IO.Directory.CreateDirectory(value); } }
        public void AddAllAssembliesInAppDomainAsExternalReferences() { }
        public void AddExternalReference(string path) { }
        public void PruneCache() { }
    }
}
