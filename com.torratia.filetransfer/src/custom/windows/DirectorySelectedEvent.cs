/*
 * Callback signatures passing the sender and an integer ID of a directory or email address.
 */
namespace com.torratia.filetransfer.custom.windows
{
    public delegate void DirectorySelectedEvent(object source, int directoryID);
    public delegate void DirectorySetToHomeEvent(object source, int directoryID);
    public delegate void EmailAddressSelectedEvent(object source, int emailAddressID);
}
