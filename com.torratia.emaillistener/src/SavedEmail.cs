/*
 * Represents an outgoing email kept for later sending, together with the server, credentials and
 * sender to use. It round-trips through a small XML file: ToXML builds a MessageInfo root holding
 * an EmailServer element and a Message element that lists attachments, and the path constructor
 * reads those back. The message itself lives in a separate file named by MessagePath and is loaded
 * with LoadEml. SendState, ResponseMessages and MessageException hold the outcome of a send
 * attempt.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Chilkat;
using com.torratia.emaillibrary;

namespace com.torratia.emaillistener
{
    public class SavedEmail
    {
        public TorraTiaMailMessage EmailMessage;
        public String FromEmailAddress;
        public String ServerAddress;
        public Int32 ServerPort;
        public Boolean UseSSL;
        public String UserID;
        public String Password;
        public String MessagePath;
        public String ServerDataPath;
        /// <summary>
        /// No constructor sets this, so a new instance starts at UnSent, the enum's first and zero
        /// value.
        /// </summary>
        public SendStateType SendState;
        public enum SendStateType
        {
            UnSent,
            Success,
            Failed
        };
        public List<String>ResponseMessages;
        public Exception MessageException;

        public SavedEmail(TorraTiaMailMessage message)
        {
            EmailMessage = new TorraTiaMailMessage();
            FromEmailAddress = "";
            ServerAddress = "";
            UserID = "";
            Password = "";
            MessagePath = "";
            ServerDataPath = "";
            ResponseMessages = new List<string>();
            EmailMessage = message;
        }

        public SavedEmail(String xmlDocumentPath)
        {
            EmailMessage = new TorraTiaMailMessage();
            FromEmailAddress = "";
            ServerAddress = "";
            UserID = "";
            Password = "";
            MessagePath = "";
            ServerDataPath = "";
            ResponseMessages = new List<string>();
            XmlDocument  xmlDocument = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the file refers
            // to.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(xmlDocumentPath);
            // The XPath '//' form takes the first matching element anywhere in the document; a
            // missing element or attribute makes the lookups below throw NullReferenceException.
            XmlNode emailServerNode = xmlDocument.SelectSingleNode("//EmailServer");
            XmlNode messageNode = xmlDocument.SelectSingleNode("//Message");
            XmlNodeList attachmentDataNodes = xmlDocument.GetElementsByTagName("Attachment");
            ServerAddress = emailServerNode.Attributes["HostName"].Value;
            // Int32.Parse throws FormatException on non-numeric text; Convert.ToBoolean accepts
            // the 'True' or 'False' that ToXML writes, ignoring case.
            ServerPort = Int32.Parse(emailServerNode.Attributes["Port"].Value);
            UseSSL = Convert.ToBoolean(emailServerNode.Attributes["UseSSL"].Value);
            UserID = emailServerNode.Attributes["UserID"].Value;
            Password = emailServerNode.Attributes["Password"].Value;
            // The file holds the Common.Encrypt form written by ToXML, while the field keeps the
            // decrypted value, so the two calls must be inverses for a save and load to
            // round-trip.
            Password = Common.Decrypt(Password);
            FromEmailAddress = emailServerNode.Attributes["FromEmailAddress"].Value;
            MessagePath = messageNode.Attributes["MessageFilePath"].Value;
            // Records the XML file's own path, which is distinct from MessagePath, the path of the
            // message file.
            ServerDataPath = xmlDocumentPath;
            EmailMessage.LoadEml(messageNode.Attributes["MessageFilePath"].Value);

            // Every Attachment element in the document is added in document order after the
            // message is loaded; FilePath is passed first and FileName second.
            foreach (XmlNode attachmentNode in attachmentDataNodes)
            {
                EmailMessage.AttachmentFilePathList.Add(new AttachmentFilePathObject(attachmentNode.Attributes["FilePath"].Value, attachmentNode.Attributes["FileName"].Value));
            }
        }

        /// <summary>
        /// MessagePath and ServerDataPath stay empty here, so ToXML writes an empty MessageFilePath
        /// unless the caller sets MessagePath first.
        /// </summary>
        public SavedEmail(String fromEmailAddress, String serverAddress, int serverPort, bool useSSL, String userID, String password, TorraTiaMailMessage message)
        {
            EmailMessage = new TorraTiaMailMessage();
            FromEmailAddress = "";
            ServerAddress = "";
            UserID = "";
            Password = "";
            MessagePath = "";
            ServerDataPath = "";
            ResponseMessages = new List<string>();
            FromEmailAddress = fromEmailAddress;
            ServerAddress = serverAddress;
            ServerPort = serverPort;
            UseSSL = useSSL;
            UserID = userID;
            Password = password;
            EmailMessage = message;
        }

        /// <summary>
        /// Builds the document in memory without an XML declaration and does not save it. For
        /// example, ServerPort 465 and UseSSL true become Port="465" and UseSSL="True", which the
        /// path constructor parses back.
        /// </summary>
        public XmlDocument ToXML()
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlNode messageInfoNode = xmlDocument.CreateElement("MessageInfo");
            xmlDocument.AppendChild(messageInfoNode);
            XmlNode emailServerNode = xmlDocument.CreateElement("EmailServer");
            messageInfoNode.AppendChild(emailServerNode);
            AddAttribute(xmlDocument, emailServerNode, "HostName", ServerAddress);
            AddAttribute(xmlDocument, emailServerNode, "Port", ServerPort.ToString());
            AddAttribute(xmlDocument, emailServerNode, "UseSSL", UseSSL.ToString());
            AddAttribute(xmlDocument, emailServerNode, "UserID", UserID);
            AddAttribute(xmlDocument, emailServerNode, "Password", Common.Encrypt(Password));
            AddAttribute(xmlDocument, emailServerNode, "FromEmailAddress", FromEmailAddress);
            XmlElement messageNode = xmlDocument.CreateElement("Message");
            messageInfoNode.AppendChild(messageNode);
            AddAttribute(xmlDocument, messageNode, "MessageFilePath", MessagePath);
            XmlElement attachmentData = xmlDocument.CreateElement("AttachmentData");
            messageNode.AppendChild(attachmentData);

            // AttachmentData is written even when the list is empty; the reader then simply finds
            // no Attachment tags.
            foreach (AttachmentFilePathObject attachmentFilePathObject in EmailMessage.AttachmentFilePathList)
            {
                XmlElement attachmentNode = xmlDocument.CreateElement("Attachment");
                attachmentData.AppendChild(attachmentNode);
                AddAttribute(xmlDocument, attachmentNode, "FileName", attachmentFilePathObject.FileName);
                AddAttribute(xmlDocument, attachmentNode, "FilePath", attachmentFilePathObject.FilePath);
            }

            return xmlDocument;
        }
        /// <summary>
        /// Creates the attribute through the document that owns parentNode, because an attribute
        /// must belong to the same document as the node it is appended to.
        /// </summary>
        public void AddAttribute(XmlDocument xmlDocument, XmlNode parentNode, String name, String data)
        {
            XmlAttribute attribute = xmlDocument.CreateAttribute(name);
            attribute.Value = data;
            parentNode.Attributes.Append(attribute);
        }
    }
}
