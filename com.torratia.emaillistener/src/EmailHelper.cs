using System.Text.RegularExpressions;

namespace com.torratia.emaillistener
{
    public static class EmailHelper
    {
        /// <summary>
        /// Drops the 32-digit temp-file GUID prefix (as ZipHelper.GetTempFileName makes them) that
        /// a stored attachment name carries, e.g. "0f..9a_report.pdf" gives "report.pdf".
        /// </summary>
        public static string RemoveTempPortionFromAttachmentName(string attachmentName)
        {
            if (attachmentName == null) { return ""; }
            return Regex.Replace(attachmentName, "[0-9a-fA-F]{32}_", "");
        }
    }
}
