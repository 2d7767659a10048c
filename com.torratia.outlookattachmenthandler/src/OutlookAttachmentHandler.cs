/*
 * Gives typed access to the form regions of a window, converts a System.Drawing.Image into an OLE
 * picture object, and defines the data passed along with a send-email event. Each region property
 * scans the base items and returns the first one whose runtime type matches exactly. The picture
 * conversion reaches the static helper inherited from AxHost without ever creating an instance.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Interop.Outlook;
using com.torratia.emaillibrary;

namespace com.torratia.outlookattachmenthandler
{
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class WindowFormRegionCollection : Microsoft.Office.Tools.Outlook.FormRegionReadOnlyCollection
    {
        internal com.torratia.outlookattachmenthandler.AttachmentRegion AttachmentRegion1
        {
            get
            {
                foreach (object item in base.Items)
                {
                    // Exact type equality is used, so an instance of a subclass of the region type
                    // would not match here.
                    if (item.GetType() == typeof(com.torratia.outlookattachmenthandler.AttachmentRegion))
                        return ((com.torratia.outlookattachmenthandler.AttachmentRegion)(item));
                }
                // The result is null when no item of this type is in the collection.
                return null;
            }
        }

        internal com.torratia.outlookattachmenthandler.DownloadPartsRegion DownloadPartsRegion1
        {
            get
            {
                foreach (object item in base.Items)
                {
                    if (item.GetType() == typeof(com.torratia.outlookattachmenthandler.DownloadPartsRegion))
                        return ((com.torratia.outlookattachmenthandler.DownloadPartsRegion)(item));
                }
                return null;
            }
        }

        public WindowFormRegionCollection()
        {
        }
    }

    public sealed class ConvertImage : AxHost
    {
        /// <summary>
        /// The constructor is private, so the class cannot be instantiated.
        /// </summary>
        private ConvertImage()
            : base((string)null)
        {
        }
        public static stdole.IPictureDisp Convert(System.Drawing.Image image)
        {
            return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
        }
    }

    public class SendEmailEventArgs
    {
        public MailItem EmailMessage;
        public List<AttachmentFilePathObject> AttachmentFilePathList;
        public string EncryptionKey;

        public SendEmailEventArgs()
        {
            // The list is created up front, so callers can add attachment paths without checking
            // for null.
            AttachmentFilePathList = new List<AttachmentFilePathObject>();
            this.EncryptionKey = "";
        }
    }
}
