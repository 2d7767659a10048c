// Stand-in for Office's shared type library (office.dll, namespace Microsoft.Office.Core), part
// of a host that can't be had here: the command-bar types the Outlook add-in (011) declares
// fields of. It never creates one, so they carry no members.
namespace Microsoft.Office.Core
{
    public interface CommandBar
    {
    }

    public interface CommandBarButton
    {
    }

    public interface CommandBarPopup
    {
    }
}
