using System;
using System.Collections.Generic;
using System.IO;

namespace com.torratia.emaillistener
{
    /// <summary>
    /// One attachment handed to the attachment plug-ins: a file (AttachmentFileLocation) or a
    /// stream (ContentStream). A plug-in replaces the content and reports a failure in
    /// AttachmentException.
    /// </summary>
    public class AttachmentItem
    {
        public string Name;
        public string RawName;
        public string AttachmentFileLocation;
        public Stream ContentStream;
        public bool IsEncrypted;
        public Exception AttachmentException;

        public AttachmentItem(string name, string attachmentFileLocation)
        {
            RawName = name;
            Name = EmailHelper.RemoveTempPortionFromAttachmentName(name);
            AttachmentFileLocation = attachmentFileLocation;
        }

        public bool HasException
        {
            get { return AttachmentException != null; }
        }
    }

    public class AttachmentItemList : List<AttachmentItem>
    {
    }
}
