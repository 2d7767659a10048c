using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using com.torratia.emaillibrary;
using com.torratia.emaillistener;
using com.torratia.extension.encryption.attachment;

namespace com.torratia.filetransfer
{
    /// <summary>
    /// File-transfer helpers shared by the reply templates, the FTP and Google wrappers and the
    /// Outlook add-in: licence lookup, splitting attachments into part files and part mails, and
    /// finding, naming and deleting those parts.
    /// </summary>
    public class FileTransfer
    {
        public const long DefaultAttachmentSizeInBytes = 500000;
        public const long MinimumAttachmentSizeInBytes = 100000;
        public const long MaximumAttachmentSizeInBytes = 10000000;

        const string PasswordKey = "ENCRYPTION_KEY16";

        /// <summary>
        /// Returns the licence of the plug-in with this ID. No licence is issued here, so the
        /// state stays Unlicensed.
        /// </summary>
        public static Licensing ValidateLicense(string applicationName, string plugInID)
        {
            Licensing licensing = new Licensing();
            licensing.ComponentID = plugInID;
            return licensing;
        }

        public static string Encrypt(string text)
        {
            return EncryptionHelper.Encrypt(text, PasswordKey, true);
        }

        public static string Decrypt(string text)
        {
            return EncryptionHelper.Decrypt(text, PasswordKey, true);
        }

        public static void AddAttachmentAttribute(XmlDocument document, XmlNode node, string name, string value)
        {
            XMLHelper.AddNameValueAttribute(document, node, name, value);
        }

        /// <summary>
        /// Path in the given folder of the part numbered partNumber (from 1) in the "part" list.
        /// </summary>
        public static string GetAttachmentPartFilePath(XmlNode attachmentParts, int partNumber, string directory)
        {
            return Path.Combine(directory, attachmentParts.ChildNodes[partNumber - 1].Attributes["name"].Value);
        }

        /// <summary>
        /// Cuts a file into pieces of at most maxPartSize bytes, written to the output folder as
        /// {multiPartID}_{n}_{suffix}. Returns their paths in order.
        /// </summary>
        public static string[] SplitFile(string filePath, string multiPartID, string suffix, int maxPartSize, string outputDirectory, out string errorMessage)
        {
            errorMessage = "";
            List<string> parts = new List<string>();
            try
            {
                byte[] buffer = new byte[maxPartSize];
                using (FileStream source = File.OpenRead(filePath))
                {
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        string part = Path.Combine(outputDirectory, string.Format("{0}_{1}_{2}", multiPartID, parts.Count + 1, suffix));
                        using (FileStream target = File.Create(part))
                            target.Write(buffer, 0, read);
                        parts.Add(part);
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            return parts.ToArray();
        }

        /// <summary>
        /// Deletes every file of this multipart ID in the temp folder.
        /// </summary>
        public static void DeleteAttachmentParts(string multiPartID)
        {
            foreach (string file in Directory.GetFiles(ZipHelper.GetTempPath(), multiPartID + "_*"))
            {
                try
                {
                    File.Delete(file);
                }
                catch { }
            }
        }

        /// <summary>
        /// Checks that the temp folder holds every part {multiPartID}_Part_{n}_{total}, and the
        /// attachment info file too when checkInfoFile is set. Missing names are handed back.
        /// </summary>
        public static bool AreAllPartsPresent(string multiPartID, out string[] missingParts, bool checkInfoFile)
        {
            List<string> missing = new List<string>();
            string tempPath = ZipHelper.GetTempPath();
            string[] found = Directory.GetFiles(tempPath, multiPartID + "_Part_*");
            if (found.Length == 0)
                missing.Add(multiPartID + "_Part_1");
            else
            {
                string[] name = Path.GetFileNameWithoutExtension(found[0]).Split('_');
                int total = int.Parse(name[name.Length - 1]);
                for (int i = 1; i <= total; i++)
                {
                    string part = string.Format("{0}_Part_{1}_{2}", multiPartID, i, total);
                    if (Directory.GetFiles(tempPath, part + ".*").Length == 0)
                        missing.Add(part);
                }
            }
            if (checkInfoFile && !File.Exists(Path.Combine(tempPath, multiPartID + "_AttachmentInfo.txt")))
                missing.Add(multiPartID + "_AttachmentInfo.txt");
            missingParts = missing.ToArray();
            return missing.Count == 0;
        }

        public static void SplitOversizeAttachments(RequestSourceType requestSource, string encryptionKey, TorraTiaMailMessage message, string subject, long maximumAttachmentSize, out List<TorraTiaMailMessage> messageParts, string multiPartID)
        {
            SplitOversizeAttachments(requestSource, encryptionKey, message, subject, maximumAttachmentSize, out messageParts, multiPartID, false);
        }

        /// <summary>
        /// When the attachments together exceed maximumAttachmentSize (0 = no limit), they are
        /// joined, encrypted with the key if one is given, and cut into parts of at most that
        /// size, as Base64 text (.txt) when base64Parts is set or as they are (.zip) otherwise.
        /// Each part goes into a copy of the message ("{message subject}Part {n}", header
        /// {subject}:MultiPart:{id}_Part_{n}_{total}); the message itself then carries, beside its own
        /// attached parts, only {id}_AttachmentInfo.txt, listing the files and the parts, and the
        /// header {subject}:MultiPart:{id}_AttachmentInfo.
        /// </summary>
        public static void SplitOversizeAttachments(RequestSourceType requestSource, string encryptionKey, TorraTiaMailMessage message, string subject, long maximumAttachmentSize, out List<TorraTiaMailMessage> messageParts, string multiPartID, bool base64Parts)
        {
            messageParts = new List<TorraTiaMailMessage>();
            List<AttachmentFilePathObject> attachments = message.AttachmentFilePathList;
            long total = 0;
            foreach (AttachmentFilePathObject attachment in attachments)
                total += new FileInfo(attachment.FilePath).Length;
            if (maximumAttachmentSize <= 0 || total <= maximumAttachmentSize)
                return;

            string error;
            string combined = ZipHelper.GetTempFileName(".tot");
            foreach (AttachmentFilePathObject attachment in attachments)
                if (!ZipHelper.ConcatenateFiles(combined, attachment.FilePath, out error))
                    throw new Exception(error);
            if (encryptionKey.Length > 0)
            {
                string encrypted = ZipHelper.GetTempFileName(".enc");
                if (!EncryptionHelper.EncryptFile(combined, encrypted, encryptionKey, out error))
                    throw new Exception(error);
                File.Delete(combined);
                combined = encrypted;
            }
            if (base64Parts)
            {
                File.WriteAllText(combined + ".txt", Convert.ToBase64String(File.ReadAllBytes(combined)));
                File.Delete(combined);
                combined += ".txt";
            }
            string extension = base64Parts ? ".txt" : ".zip";
            string[] parts = SplitFile(combined, multiPartID, "part" + extension, (int)maximumAttachmentSize, ZipHelper.GetTempPath(), out error);
            File.Delete(combined);
            if (error.Length > 0)
                throw new Exception(error);

            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("MultipartInfo");
            document.AppendChild(root);
            XmlElement files = (XmlElement)root.AppendChild(document.CreateElement("attachments"));
            foreach (AttachmentFilePathObject attachment in attachments)
            {
                XmlElement file = (XmlElement)files.AppendChild(document.CreateElement("attachment"));
                AddAttachmentAttribute(document, file, "name", attachment.FileName);
                AddAttachmentAttribute(document, file, "contentlength", new FileInfo(attachment.FilePath).Length.ToString());
            }
            XmlElement partList = (XmlElement)root.AppendChild(document.CreateElement("attachmentparts"));
            for (int i = 0; i < parts.Length; i++)
            {
                string partName = string.Format("{0}_Part_{1}_{2}{3}", multiPartID, i + 1, parts.Length, extension);
                XmlElement part = (XmlElement)partList.AppendChild(document.CreateElement("part"));
                AddAttachmentAttribute(document, part, "name", partName);

                TorraTiaMailMessage mail = new TorraTiaMailMessage();
                mail.SetFromMimeText(message.GetMime());
                mail.DropAttachments();
                mail.Subject = message.Subject + "Part " + (i + 1);
                mail.HeaderData = string.Format("{0}:{1}:{2}", subject, MessageType.Values.MultiPart, Path.GetFileNameWithoutExtension(partName));
                mail.AttachmentFilePathList.Add(new AttachmentFilePathObject(parts[i], partName));
                messageParts.Add(mail);
            }
            string info = ZipHelper.GetTempFileName(".txt");
            File.WriteAllText(info, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(document.OuterXml)));

            attachments.Clear();
            attachments.Add(new AttachmentFilePathObject(info, multiPartID + "_AttachmentInfo.txt"));
            message.HeaderData = string.Format("{0}:{1}:{2}_AttachmentInfo", subject, MessageType.Values.MultiPart, multiPartID);
        }
    }
}
