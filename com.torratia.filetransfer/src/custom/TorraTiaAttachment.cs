/*
 * Holds the description of a multipart transfer and moves it to and from an XML file. A sender
 * builds it from the original file paths, sets the remaining public fields, and calls
 * ToXMLFilePath to get a temporary .torratia file. A receiver calls ReadTorraTiaAttachment to fill
 * the same fields back from that file. The password passes through FileTransfer.Encrypt when saved
 * and FileTransfer.Decrypt when read. The other values are stored as they stand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using com.torratia.emaillibrary;
using com.torratia.emaillistener;

namespace com.torratia.filetransfer.custom
{
    /// <summary>
    /// The .torratia attachment of a mail whose files went out in parts: how they were sent, the
    /// multipart ID, the part names, the files with their sizes, where the parts are (the FTP
    /// server as an FTPServers XML, or the Google Docs account) and the sender's key if one was
    /// set. The password is kept encrypted in the file.
    /// </summary>
    public class TorraTiaAttachment
    {
        /// <summary>
        /// Pairs of file name, without its folder, and length in bytes, kept in the order given.
        /// Duplicates are allowed.
        /// </summary>
        private readonly List<KeyValuePair<string, long>> _files = new List<KeyValuePair<string, long>>();

        public string MultiPartID = "";
        public string FTPServerXML = "";
        public int FTPServerID;
        public string UserName = "";
        public string Password = "";
        public string EncryptionKey = "";
        /// <summary>
        /// Starts as an empty array rather than null, so the FilePart loop in ToXMLFilePath runs
        /// zero times when no parts were set.
        /// </summary>
        public string[] FilePartNames = new string[0];
        /// <summary>
        /// Saved by its name and read back with Enum.Parse, so a name that is not a member makes
        /// the read fail.
        /// </summary>
        public FileOperationEnum FileOperationType;

        public TorraTiaAttachment()
        {
        }

        /// <param name="files">Paths of the original files; their names and sizes are kept.</param>
        public TorraTiaAttachment(string multiPartID, string ftpServerXML, int ftpServerID, string userName, string password, string[] files)
        {
            MultiPartID = multiPartID;
            // Null arguments become "" so the attribute writes, and the Password.Length check in
            // ToXMLFilePath, never meet null.
            FTPServerXML = ftpServerXML ?? "";
            FTPServerID = ftpServerID;
            UserName = userName ?? "";
            Password = password ?? "";
            // files must not be null. For example, a path to a 2048-byte file a.pdf is stored as
            // ("a.pdf", 2048). A path to a missing file makes FileInfo.Length throw, so the
            // constructor throws.
            foreach (string file in files)
            {
                FileInfo info = new FileInfo(file);
                _files.Add(new KeyValuePair<string, long>(info.Name, info.Length));
            }
        }

        /// <summary>File names and sizes in bytes.</summary>
        public IEnumerable<KeyValuePair<string, long>> Files
        {
            // Returns the live list, which ReadTorraTiaAttachment clears and refills.
            get { return _files; }
        }

        /// <summary>Writes the attachment to a new temporary .torratia file and returns its path.</summary>
        public string ToXMLFilePath(out string errorMessage)
        {
            errorMessage = "";
            try
            {
                XmlDocument document = new XmlDocument();
                XmlElement root = document.CreateElement("TorraTiaAttachment");
                document.AppendChild(root);
                XMLHelper.AddNameValueAttribute(document, root, "MultiPartID", MultiPartID);
                XMLHelper.AddNameValueAttribute(document, root, "FileOperationType", FileOperationType.ToString());
                XMLHelper.AddNameValueAttribute(document, root, "FTPServerID", FTPServerID.ToString());
                XMLHelper.AddNameValueAttribute(document, root, "UserName", UserName);
                // An empty password is stored as an empty attribute without encrypting it.
                // ReadTorraTiaAttachment checks the length the same way before decrypting.
                XMLHelper.AddNameValueAttribute(document, root, "Password", Password.Length > 0 ? FileTransfer.Encrypt(Password) : "");
                XMLHelper.AddNameValueAttribute(document, root, "EncryptionKey", EncryptionKey);
                // The server XML goes in as element text rather than an attribute, and it is read
                // back through InnerText.
                XMLHelper.AddElement(document, root, "FTPServerXML", FTPServerXML);
                foreach (KeyValuePair<string, long> file in _files)
                {
                    XmlElement element = XMLHelper.AddElement(document, root, "File", "");
                    XMLHelper.AddNameValueAttribute(document, element, "Name", file.Key);
                    XMLHelper.AddNameValueAttribute(document, element, "Size", file.Value.ToString());
                }
                foreach (string part in FilePartNames)
                {
                    XMLHelper.AddElement(document, root, "FilePart", part);
                }
                // Each call creates a new temporary file. Nothing here deletes it, so it stays
                // until the caller removes it.
                string path = ZipHelper.GetTempFileName(".torratia");
                document.Save(path);
                return path;
            }
            catch (Exception ex)
            {
                // Any failure is reported as "" plus the message, so callers test for an empty
                // path.
                errorMessage = ex.Message;
                return "";
            }
        }

        /// <summary>
        /// Overwrites the fields in document order. If a step throws, the fields set before it keep
        /// their new values, and false is returned.
        /// </summary>
        public bool ReadTorraTiaAttachment(string path, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(path);
                XmlElement root = document.DocumentElement;
                // GetAttribute returns "" for a missing attribute, so a missing MultiPartID reads
                // as "". A missing FTPServerID, however, makes Int32.Parse throw, and the call
                // returns false.
                MultiPartID = root.GetAttribute("MultiPartID");
                FileOperationType = (FileOperationEnum)Enum.Parse(typeof(FileOperationEnum), root.GetAttribute("FileOperationType"));
                FTPServerID = Int32.Parse(root.GetAttribute("FTPServerID"));
                UserName = root.GetAttribute("UserName");
                string password = root.GetAttribute("Password");
                Password = password.Length > 0 ? FileTransfer.Decrypt(password) : "";
                EncryptionKey = root.GetAttribute("EncryptionKey");
                // When the FTPServerXML element is absent the indexer returns null, and the
                // resulting exception makes the call return false.
                FTPServerXML = root["FTPServerXML"].InnerText;
                // The list is cleared first so that reading into an existing object replaces its
                // files instead of adding to them.
                _files.Clear();
                foreach (XmlElement element in root.SelectNodes("File"))
                {
                    _files.Add(new KeyValuePair<string, long>(element.GetAttribute("Name"), Int64.Parse(element.GetAttribute("Size"))));
                }
                List<string> parts = new List<string>();
                foreach (XmlElement element in root.SelectNodes("FilePart"))
                {
                    parts.Add(element.InnerText);
                }
                FilePartNames = parts.ToArray();
                return true;
            }
            catch (Exception ex)
            {
                // Prefixed so callers can show the message as it stands.
                errorMessage = "Invalid TorraTia attachment: " + ex.Message;
                return false;
            }
        }
    }
}
