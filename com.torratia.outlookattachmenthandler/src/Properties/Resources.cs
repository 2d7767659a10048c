using System.Drawing;

namespace OutlookAttachmentHandler.Properties
{
    /// <summary>
    /// The add-in's texts and images: the notice put above a rewritten mail, the list of uploaded
    /// files ({0}), and the scan dialog's two pictures (blank placeholders).
    /// </summary>
    internal static class Resources
    {
        internal static string BodyContent
        {
            get { return "<p>The attachments of this message are delivered by the TorraTia Attachment Handler.</p>"; }
        }

        internal static string UploadedParts
        {
            get { return "<p>Uploaded files:</p>{0}"; }
        }

        internal static Image NoEmails
        {
            get { return new Bitmap(32, 32); }
        }

        internal static Image Loading
        {
            get { return new Bitmap(32, 32); }
        }
    }
}
