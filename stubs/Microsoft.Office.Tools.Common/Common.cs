// Stand-in for the VSTO runtime's Microsoft.Office.Tools.Common assembly (part of a host that
// can't be had here): the task-pane types the Outlook add-in (011) declares fields of, and the
// ribbon collection its Globals derives from.
namespace Microsoft.Office.Tools
{
    /// <summary>A control docked beside an Office window.</summary>
    public class CustomTaskPane
    {
    }

    /// <summary>The add-in's task panes.</summary>
    public class CustomTaskPaneCollection : System.Collections.ObjectModel.Collection<CustomTaskPane>
    {
    }
}

namespace Microsoft.Office.Tools.Common
{
    // The add-in imports this namespace without using a type from it.
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>The add-in's ribbons; the Outlook add-in has none, so a window's collection is empty.</summary>
    public class RibbonReadOnlyCollection
    {
        protected T GetRibbonContextCollection<T>(object context) where T : RibbonReadOnlyCollection, new()
        {
            return new T();
        }
    }
}
