// Stand-in for the VSTO runtime's Microsoft.VisualStudio.Tools.Office assembly (part of a host
// that can't be had here): the marker interface the Outlook add-in (011) implements.
namespace Microsoft.VisualStudio.Tools.Office
{
    /// <summary>Marks an Office add-in's entry class.</summary>
    public interface IOfficeEntryPoint
    {
    }
}
