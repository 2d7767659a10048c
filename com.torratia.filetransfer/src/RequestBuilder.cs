/*
 * Gathers FilePutRequest objects in memory and turns them into an XmlDocument on demand. Callers
 * add requests, call ToXmlDocument, and may call Clear to reuse the builder for another mail.
 */
using System.Collections.Generic;
using System.Xml;
using com.torratia.filetransfer.requestobjects;

namespace com.torratia.filetransfer
{
    /// <summary>
    /// Collects the file requests of one outgoing mail and writes them as the request document
    /// (a Requests element with one FilePutRequest element per file) that goes with the mail.
    /// </summary>
    public class RequestBuilder
    {
        /// <summary>
        /// Keeps requests in the order they were added. Nothing checks for a repeated ID, so a
        /// request added twice is written twice.
        /// </summary>
        private readonly List<FilePutRequest> _filePutRequests = new List<FilePutRequest>();

        /// <summary>
        /// Returns the live list, not a copy. Calling AddFilePutRequest or Clear while a caller
        /// enumerates it makes the enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerable<FilePutRequest> FilePutRequests
        {
            get { return _filePutRequests; }
        }

        public void AddFilePutRequest(FilePutRequest request)
        {
            _filePutRequests.Add(request);
        }

        public void Clear()
        {
            _filePutRequests.Clear();
        }

        /// <summary>
        /// Builds a new document on every call from the current list. An empty list yields just an
        /// empty Requests root.
        /// </summary>
        public XmlDocument ToXmlDocument()
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("Requests");
            document.AppendChild(root);
            foreach (FilePutRequest request in _filePutRequests)
            {
                XmlElement element = document.CreateElement("FilePutRequest");
                XMLHelper.AddNameValueAttribute(document, element, "ID", request.ID);
                XMLHelper.AddNameValueAttribute(document, element, "Name", request.Name);
                // Non-string values are written with ToString, so a reader has to parse them back
                // using the same formatting.
                XMLHelper.AddNameValueAttribute(document, element, "TransferType", request.TransferType.ToString());
                XMLHelper.AddNameValueAttribute(document, element, "EmailAttachmentSizeInBytes", request.EmailAttachmentSizeInBytes.ToString());
                XMLHelper.AddNameValueAttribute(document, element, "IncludeSize", request.IncludeSize.ToString());
                XMLHelper.AddNameValueAttribute(document, element, "OverWrite", request.OverWrite.ToString());
                root.AppendChild(element);
            }
            return document;
        }
    }
}
