// Stand-in for the VSTO runtime's Microsoft.VisualStudio.Tools.Applications.Runtime assembly
// (part of a host that can't be had here): only the types the Outlook add-in (011) names.
using System;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>Marks the add-in's startup class; the number orders several of them.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index) { Index = index; }
        public int Index { get; private set; }
    }

    /// <summary>Marks a class the runtime can start (the stand-in starts it through OutlookAddIn.InternalInitialize).</summary>
    public interface IEntryPoint
    {
    }

    /// <summary>Cached data of a document host; an Outlook add-in has none.</summary>
    public interface ICachedDataHost
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
    }
}
