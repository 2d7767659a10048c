/*
 * Request describing a file or directory transfer with its paths, attachment list, size and
 * timestamp.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using com.torratia.emaillibrary;

namespace com.torratia.filetransfer.requestobjects
{
    public class FileRequest : RequestBase
    {
        public String Destination;
        public String SourcePath;
        public List<AttachmentFilePathObject> AttachmentFilePathList;
        /// <summary>
        /// The constructor leaves this unset, so it defaults to File, the enum's first member.
        /// </summary>
        public FileDirectoryType TransferType;
        public XmlNode DirectoryStructure;
        public bool IncludeSize;
        public DateTime LastModifiedDate;
        public long Size;

        /// <summary>
        /// Starts with empty paths, an empty attachment list and the current time, then stores the
        /// name.
        /// </summary>
        public FileRequest(String name)
            : base()
        {
            Destination = "";
            SourcePath = "";
            AttachmentFilePathList = new List<AttachmentFilePathObject>();
            LastModifiedDate = DateTime.Now;
            Name = name;
        }
    }
}
