namespace com.torratia.emaillibrary
{
    /// <summary>
    /// Values shared by the library, the listener and the file-transfer plug-ins. The file-transfer
    /// subjects mark request and reply messages (in the subject or in HeaderData), so none of them
    /// may contain another, and none may hold ':' because HeaderData is split on it.
    /// </summary>
    public static class Constants
    {
        /// <summary>The zip component's unlock code: a placeholder.</summary>
        public static string ChilkatCodeZIP = "YOUR_CHILKAT_UNLOCK_CODE";
        public static string FileTransferSubject = "TorraTia File Request";
        public static string OutlookFileTransferSubject = "TorraTia Outlook File Request";
        public static string FileTransferReplySubject = "TorraTia File Reply";
        public static string FileTransferWebReplySubject = "TorraTia Web File Reply";
    }

    public class MessageType
    {
        public enum Values
        {
            MultiPart
        }
    }
}
