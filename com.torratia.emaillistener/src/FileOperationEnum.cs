namespace com.torratia.emaillistener
{
    /// <summary>
    /// How the Outlook add-in delivers attached files. Its files name the same three modes three
    /// ways: EMAIL/GOOGLE/FTP (compose region and setting), EmailParts/GoogleDocs/FTP (.torratia
    /// attachment) and Download/Upload (send path: Download goes through Google Docs, Upload
    /// through the FTP server); each spelling is the same value.
    /// </summary>
    public enum FileOperationEnum
    {
        EMAIL = 0,
        EmailParts = EMAIL,
        GOOGLE = 1,
        GoogleDocs = GOOGLE,
        Download = GOOGLE,
        FTP = 2,
        Upload = FTP
    }
}
