/*
 * Moves sets of files between the local machine and an FTP server by extending a Chilkat FTP
 * client. SplitFiles and SplitFilesToBase64String pack the input files into one stream and zip it.
 * They can encrypt it, then cut it into numbered parts and describe the set in a base64 XML info
 * file. UploadFileParts sends those parts to a remote folder, and SaveFileParts moves them into a
 * local one. JoinFiles and JoinFilesFromBase64StringParts rebuild the original files from the
 * parts plus the info file. The directory methods first change to ServerRootDirectory and then
 * into a folder named by _ftpUser. A static abort flag, read through Chilkat's abort-check event,
 * lets any caller cancel transfers on every instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using com.torratia.fileuploaddownload.common;
using com.torratia.logginghandler;
using WINFile = System.IO.File;
using System.IO;
using System.Diagnostics;
using com.torratia.emaillibrary;
using com.torratia.filetransfer;
using com.torratia.extension.encryption.attachment;
using System.Xml;

namespace com.torratia.ftp
{
    /// <summary>
    /// Remote paths below are resolved against the one current directory of this connection, which
    /// many methods change and leave changed, so the order of calls on an instance matters.
    /// </summary>
    public class FTPWrapper : Chilkat.Ftp2, IDisposable
    {
        /// <summary>
        /// Fires when there is an exception uploading a file
        /// </summary>
        public event UploadFileExceptionEventHandler FTPFileExceptionEvent;
        /// <summary>
        /// Fires when getting the count of files parts to upload
        /// </summary>
        public event UploadFileTotalPartsCountEventHandler FTPFileTotalPartsCountEvent;
        /// <summary>
        /// Fires when the uploader has completed uploading a file
        /// </summary>
        public event FileProgressEventHandler FTPProgressEvent;

        /// <summary>
        /// Name of the per-client folder under ServerRootDirectory; the listing, download and
        /// upload methods enter it before their own folder, so remoteDirectory "out" becomes
        /// _ftpUser + "/out".
        /// </summary>
        private string _ftpUser = "torratia";

        /// <summary>
        /// Holds the entry count, files and subfolders alike, of the remote folder that
        /// DownloadDirectory last entered.
        /// </summary>
        private int _numberOfFilesToDownload = 0;

        /// <summary>
        /// Static, so one flag is shared by every FTPWrapper in the process: setting it cancels
        /// Chilkat operations through the abort-check handler and stops the file-by-file loops
        /// between files. Only DownloadDirectoryFileByFile and UploadDirectoryFileByFile reset it
        /// to false, so after an abort it stays set for other methods until one of those runs.
        /// </summary>
        public static bool _abortProcessing = false;

        /// <summary>
        /// Absolute remote starting folder; the directory methods change here first so that the
        /// following relative ChangeRemoteDir into the client folder does not depend on where an
        /// earlier call left the connection.
        /// </summary>
        public string ServerRootDirectory = "/";

        /// <summary>
        /// Aborts the current FTP activity
        /// </summary>
        public static void AbortProcessing()
        {
            // Reaches every instance and any transfer running on another thread, since the flag is
            // static and read from the abort-check callback.
            _abortProcessing = true;
        }

        /// <summary>
        /// Constructor for the Standard FTPWrapper Class
        /// </summary>
        public FTPWrapper()
        {
        
            // Unlocks the Chilkat component with the given code before any other call on it.
            this.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
            // Turns on Chilkat event callbacks; the abort-check subscription on the next line
            // depends on them being raised.
            this.EnableEvents = true;
            this.OnAbortCheck += new Chilkat.Ftp2.AbortCheckEventHandler(FTPWrapper_OnAbortCheck);
        }

        void FTPWrapper_OnAbortCheck(object sender, Chilkat.AbortCheckEventArgs e)
        {
            // Chilkat polls this during long operations; copying the shared flag into e.Abort
            // stops the operation in progress once AbortProcessing has been called.
            e.Abort = _abortProcessing;
        }

        /// <summary>
        /// Determines if the FTP object has an active connection/login to the server
        /// </summary>
        private bool IsLoggedIn
        {
            get
            {
                // Uses the base class's IsConnected as the whole test.
                return this.IsConnected;
            }
        }

        /// <summary>
        /// Determines if the remote ftp directory exists
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public bool FolderExist(string folderName)
        {
            bool exist = false;
            // Probes existence by entering the folder and then returning to the saved directory,
            // so the caller's current remote directory is kept; a folder that exists but cannot be
            // entered counts as missing.
            string current = this.GetCurrentRemoteDir();
            exist = this.ChangeRemoteDir(folderName);

            this.ChangeRemoteDir(current);

            return exist;
        }

        /// <summary>
        /// Creates a directory on the remote server
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="parentFolder"></param>
        public void CreateFolder(string folder,string parentFolder)
        {
            if (!IsLoggedIn)
                throw new ApplicationException("Need to be logged in to create folders.");

            // A non-empty parentFolder moves the connection into it and leaves it there, so the
            // new folder is created inside it and later relative calls also run from it. An empty
            // string keeps the current directory as the parent. A null parentFolder throws on
            // Length, which is why UploadFileParts passes an empty string instead.
            if (parentFolder.Length > 0 && !this.ChangeRemoteDir(parentFolder))
                throw new Exception(string.Format("Could not change to remote folder '{0}'", parentFolder));

            // Creating only when missing makes repeated calls harmless for an existing folder; the
            // created folder is not entered.
            if (!FolderExist(folder))
            {
                if (!this.CreateRemoteDir(folder))
                {
                    // Chilkat keeps the failure detail in LastErrorText, so it becomes the
                    // exception message.
                    throw new Exception(this.LastErrorText);
                }
            }
        }

        /// <summary>
        /// Creates file parts in a temp directory, splitting the receiving file into multiple zip file based of the maximum size allowed, return the file names also
        /// </summary>
        /// <param name="files"></param>
        /// <param name="parentFolder"></param>
        /// <param name="maxFilePartSize"></param>
        /// <param name="multiPartID"></param>
        /// <param name="encryptionKey"></param>
        /// <param name="convertToText">Indicates if the file parts should be encoded to Base64 text</param>
        /// <param name="filePartNames"></param>
        /// <param name="errorMessages"></param>
        /// <returns></returns>
        public bool SaveFileParts(string[] files, string parentFolder, long maxFilePartSize, ref string multiPartID, string encryptionKey, bool convertToText, out string[] filePartNames, out string[] errorMessages)
        {
            errorMessages = null;
            AttachmentFilePathObject[] fileParts = null;
            filePartNames = new string[0];
            // An empty multiPartID is replaced by a new GUID in "N" format (32 hex digits, no
            // hyphens). Being ref, it is handed back so the caller can later pass it as the guid
            // to the join methods.
            if (multiPartID.Length == 0)
            {
                multiPartID = Guid.NewGuid().ToString("N");
            }
            List<string> messageList = new List<string>();
            try
            {
                // Both splitters return the same list layout: numbered data parts followed by the
                // {multiPartID}_AttachmentInfo.txt metadata file. The flag only picks raw zip
                // parts or base64 text parts.
                if (convertToText)
                {
                    SplitFilesToBase64String(files, maxFilePartSize, out fileParts, multiPartID, encryptionKey);
                }
                else
                {
                    SplitFiles(files, maxFilePartSize, out fileParts, multiPartID, encryptionKey);
                }

                // If the chosen splitter stopped early it left fileParts null; this Length access
                // then throws into the outer catch, so the method returns false.
                filePartNames = new string[fileParts.Length];

                for (int i = 0; i < fileParts.Length; i++)
                {
                    filePartNames[i] = fileParts[i].FileName;
                }

                // Parts are gathered in a subfolder named after multiPartID, e.g. parentFolder
                // "out" and ID "abc" give "out/abc" with the platform separator.
                var fixAttachmentDirectory = Path.Combine(parentFolder, multiPartID);
                if (!Directory.Exists(fixAttachmentDirectory))
                {
                    // A failure to create the folder is only recorded; each move below then fails
                    // on its own and adds its own message.
                    try
                    {
                        Directory.CreateDirectory(fixAttachmentDirectory);
                    }
                    catch (Exception ex)
                    {
                        messageList.Add(ex.ToString());
                    }
                }

                foreach (AttachmentFilePathObject info in fileParts)
                {
                    try
                    {
                        // Moving takes each part out of the temp folder the splitter wrote it to,
                        // renaming it to the name reported in filePartNames.
                        File.Move(info.FilePath, Path.Combine(fixAttachmentDirectory, info.FileName));
                    }
                    catch (Exception ex1)
                    {
                        messageList.Add(ex1.ToString());
                    }
                }

                // Returns true whenever the split succeeded, even if some moves failed; those
                // failures are only visible in errorMessages.
                errorMessages = messageList.ToArray();
                return true;

              
            }
            catch (Exception ex)
            {
                messageList.Add("Error in UploadFileParts, please see log for more info");
                Logger.Write(ex.ToString(), TraceEventType.Error);
                errorMessages = messageList.ToArray();
                return false;
            }
        }


        /// <summary>
        /// Splits a file into file parts (zipped up into multiple files) and uploads the parts to the the server
        /// </summary>
        /// <param name="files">Local files to split and upload</param>
        /// <param name="maxFilePartSize">The Maximum Size of the files when split up. Zip files will have this size based upon Chilkat FTP Class</param>
        /// <param name="multiPartID">Object to pass back the new guid used as directory on server for file parts. Pass an ID to use or an empty string to return a newly generated Guid</param>
        /// <param name="encryptionKey">Symmetric Encryption key to encrypt the zip file parts</param>
        /// <param name="errorMessages">Outputed Error messages to log, if needed</param>
        /// <returns></returns>
        public bool UploadFileParts(string[] files, string parentFolder, long maxFilePartSize, ref string multiPartID, string encryptionKey, out string[] errorMessages)
        {
            errorMessages = null;
            AttachmentFilePathObject[] fileParts = null;
            if (multiPartID.Length == 0)
            {
                multiPartID = Guid.NewGuid().ToString("N");
            }
            List<string> messageList = new List<string>();
            try
            {
                
                string folder = multiPartID;

                // With a single input the remote folder is named after that file, extension
                // included (e.g. "report.pdf"). With several inputs it is the multiPartID. The
                // part file names always use multiPartID.
                if (files.Length == 1)
                {
                    System.IO.FileInfo info = new System.IO.FileInfo(files[0]);
                    folder = info.Name;
                }

                // A null parentFolder is mapped to an empty string because CreateFolder reads its
                // Length; with an empty parent the folder is created in the current remote
                // directory.
                if (parentFolder != null)
                {
                    CreateFolder(folder, parentFolder);
                }
                else
                {
                    CreateFolder(folder, "");
                }

                // Uploads always use the base64 text form of the parts.
                SplitFilesToBase64String(files, maxFilePartSize, out fileParts, multiPartID, encryptionKey);
                // The reported count includes the AttachmentInfo file, so three data parts report
                // 4.
                if (FTPFileTotalPartsCountEvent != null)
                {
                    this.FTPFileTotalPartsCountEvent(this, fileParts.Length);
                }

                // Parts go up in list order, so the info file is sent last. A failed part adds its
                // message to messageList and the loop goes on with the next one.
                foreach (var info in fileParts)
                {
                    string subErrorMessage = "";
                    if (!PutInFTPFolder(info.FilePath, info.FileName, folder, out subErrorMessage))
                    {
                        messageList.Add(subErrorMessage);
                    }
                }

                errorMessages = messageList.ToArray();
                // True here only means no exception escaped; parts that failed are listed in
                // errorMessages.
                return true;

              
            }
            catch (Exception ex)
            {
                // Reached also when the folder cannot be created or the split left fileParts null.
                messageList.Add("Error in UploadFileParts, please see log for more info");
                Logger.Write(ex.ToString(), TraceEventType.Error);
                errorMessages = messageList.ToArray();
                return false;
            }

        }

        /// <summary>
        /// Uploads one file into folder, a name relative to the current remote directory, reporting
        /// failure through errorMessage and FTPFileExceptionEvent instead of throwing.
        /// </summary>
        private bool PutInFTPFolder(string localFilePath, string remoteFileName, string folder, out string errorMessage)
        {
            errorMessage = "";
            FileInfo localFileInfo = new FileInfo(localFilePath);

            // FileInfo is used only to take the last segment of the remote directory path, e.g.
            // "/in/abc" gives "abc".
            var current = new FileInfo(this.GetCurrentRemoteDir());

            
            // The case-insensitive name check lets the first part change into folder while later
            // parts, already inside it, skip the change. Any current directory whose last segment
            // equals folder also counts as a match.
            if (String.Compare(current.Name, folder, true) != 0)
            {
                if (!this.ChangeRemoteDir(folder))
                {
                    errorMessage = this.LastErrorText;

                    if (FTPFileExceptionEvent != null)
                    {
                        FTPFileExceptionEvent(this, localFilePath, new Exception(errorMessage));
                    }

                    return false;
                }
            }

            // The remote file gets remoteFileName, not the local temp file's name.
            if (!this.PutFile(localFilePath, remoteFileName))
            {
                errorMessage = this.LastErrorText;

                if (FTPFileExceptionEvent != null)
                {
                    FTPFileExceptionEvent(this, localFilePath, new Exception(errorMessage));
                }

                return false;
            }
            return true;



        }


       
        /// <summary>
        /// Combines Zip File Parts and extracts files from them and returns a generic list of local file paths, name pairs where path is to a copied version of useful part
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="guid"></param>
        /// <param name="deletePartFiles"></param>
        /// <param name="files"></param>
        /// <param name="encryptionKey"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool JoinFilesFromBase64StringParts(string filePath, string guid, bool deletePartFiles, out List<KeyValuePair<string, string>> files, string encryptionKey, out string errorMessage)
        {
            errorMessage = "";
            files = new List<KeyValuePair<string, string>>();

            try
            {

                // The info file name is built from guid, which must be the multiPartID used when
                // the parts were made, e.g. "abc_AttachmentInfo.txt"; a missing file is logged as
                // information and returns false.
                string infoFileName = guid + "_AttachmentInfo.txt";
                if (!WINFile.Exists(Path.Combine(filePath, infoFileName)))
                {
                    errorMessage = string.Format("Attachment File not found:{0}-exiting method", infoFileName);
                    Logger.Write(errorMessage, Categories.CACHE_CATEGORY, 0, 0, TraceEventType.Information);
                    return false;
                }

                XmlDocument document = new XmlDocument();
                string xml = WINFile.ReadAllText(Path.Combine(filePath, infoFileName));
                // The info file holds base64 of the UTF-8 XML the splitters wrote, so it is
                // decoded to bytes and then to text.
                byte[] infoInBytes = Convert.FromBase64String(xml);
                UTF8Encoding encoder = new UTF8Encoding();
                string xmlToLoad = encoder.GetString(infoInBytes);

                // Undoes quoted-printable soft line breaks ("=" at a line end) and the escaped
                // equals sign "=3D" before parsing.
                document.LoadXml(xmlToLoad.Replace("=\r\n", "").Replace("=3D", "="));

                XmlNode attachmentParts = document.SelectSingleNode("//attachmentparts");
                XmlNode attachments = document.SelectSingleNode("//attachments");
                // Both sections are required: attachmentparts gives the part count and order,
                // attachments gives each original file's name and byte length.
                if (attachmentParts == null || attachments == null)
                {
                    errorMessage = string.Format("Attachment data not found in AttachmentInfo file: {0}", Path.Combine(filePath, infoFileName));
                    Logger.Write(errorMessage, TraceEventType.Error);
                    return false;
                }

                int numberOfParts = attachmentParts.ChildNodes.Count;
                string multiPartBuffer = "";
                // Parts are read as part 1 to N, where N is the child count of attachmentparts.
                // The texts are joined before decoding because the split was made on base64 text,
                // so one part alone need not be valid base64.
                for (int counter = 1; counter <= numberOfParts; counter++)
                {
                    //get the uploaded attachment part file
                    string partFilePath = FileTransfer.GetAttachmentPartFilePath(attachmentParts, counter, filePath);
                    multiPartBuffer += WINFile.ReadAllText(partFilePath);
                }

                string tempFile = ZipHelper.GetTempFileName(guid, ".tot");
                // The whole joined payload is held in memory, first as one string and then as one
                // byte array, before being written to the temp file.
                byte[] contentBytes = Convert.FromBase64String(multiPartBuffer);
                System.IO.File.WriteAllBytes(tempFile, contentBytes);

                //Attachment bytes should come in as Base64 Text Files
                if (encryptionKey.Length > 0)
                {
                    // Decryption comes before unzipping because the splitter zipped first and then
                    // encrypted the zip; an empty key means the payload was not encrypted.
                    string encrypFile = ZipHelper.GetTempFileName(guid, ".enc");
                    if (!EncryptionHelper.DecryptFile(tempFile, encrypFile, encryptionKey, out errorMessage))
                    {
                        Logger.Write(errorMessage, new string[] { Categories.CACHE_CATEGORY, Categories.EXCEPTION_CATEGORY }, 0, 0, TraceEventType.Error);
                        return false;
                    }
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch { }
                    // From here on tempFile names the decrypted zip, and the encrypted copy has
                    // been removed.
                    tempFile = encrypFile;
                }

                //Expand the files locally
                string unzippedMultiPartFile = "";
                // The archive holds one entry, named buffer.dat by the splitter, containing all
                // original files back to back; its extracted path comes back in
                // unzippedMultiPartFile.
                if (!ZipHelper.UnZipFile("", tempFile, false, out unzippedMultiPartFile, out errorMessage))
                {
                    Logger.Write(errorMessage, new string[] { Categories.CACHE_CATEGORY, Categories.EXCEPTION_CATEGORY }, 0, 0, TraceEventType.Error);
                    return false;
                }
               

                long offset = 0;
                using (FileStream fs = File.Open(unzippedMultiPartFile, FileMode.Open))
                {
                    fs.Position = 0;
                    // Attachments are cut from the stream in document order by contentlength, e.g.
                    // lengths 100 and 250 give bytes 0-99 and 100-349. This matches the order in
                    // which the splitter concatenated the inputs.
                    foreach (XmlNode attach in attachments)
                    {
                        string name = attach.Attributes["name"].Value;
                        // Convert.ToInt32 limits each file to int range; a larger or missing value
                        // throws into the outer catch.
                        int len = Convert.ToInt32(attach.Attributes["contentlength"].Value);
                        byte[] buffer = new byte[len];
                        fs.Read(buffer, 0, len);
                        // Each result is a new temp .dat file paired with its original name; these
                        // files are left for the caller.
                        string tmpFile = ZipHelper.GetTempFileName(".dat");
                        using (FileStream fstmp = new FileStream(tmpFile, FileMode.Create))
                        {
                            fstmp.Write(buffer, 0, buffer.Length);
                            fstmp.Flush();
                            fstmp.Close();
                        }
                        offset += len;
                        files.Add(new KeyValuePair<string, string>(tmpFile, name));
                    }
                    fs.Close();
                }
                try { File.Delete(unzippedMultiPartFile); }
                catch { }

                try { File.Delete(unzippedMultiPartFile); }
                catch { }

                // With deletePartFiles, FileTransfer.DeleteAttachmentParts removes the parts by
                // guid, only after every file has been rebuilt.
                if (deletePartFiles)
                {
                    FileTransfer.DeleteAttachmentParts(guid);
                }

                return true;
            }
            catch (Exception exc)
            {
                // Any exception, including malformed base64 or XML, ends here; files may already
                // hold some entries.
                Logger.Write(exc.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, TraceEventType.Error);
                errorMessage = "Error while Joining File Parts, please see log for more info";
                return false;
            }
        }
        

        /// <summary>
        /// Combines Zip File Parts and extracts files from them and returns a generic list of local file paths, name pairs where path is to a copied version of useful part
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="guid"></param>
        /// <param name="deletePartFiles"></param>
        /// <param name="files"></param>
        /// <param name="encryptionKey"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool JoinFiles(string filePath, string guid, bool deletePartFiles, out List<KeyValuePair<string, string>> files, string encryptionKey, out string errorMessage)
        {
            errorMessage = "";
            files = new List<KeyValuePair<string, string>>();

            try
            {

                string infoFileName = guid + "_AttachmentInfo.txt";
                if (!WINFile.Exists(Path.Combine(filePath, infoFileName)))
                {
                    errorMessage = string.Format("Attachment File not found:{0}-exiting method", infoFileName);
                    Logger.Write(errorMessage, Categories.CACHE_CATEGORY, 0, 0, TraceEventType.Information);
                    return false;
                }

                XmlDocument document = new XmlDocument();
                string xml = WINFile.ReadAllText(Path.Combine(filePath, infoFileName));
                byte[] infoInBytes = Convert.FromBase64String(xml);
                UTF8Encoding encoder = new UTF8Encoding();
                string xmlToLoad = encoder.GetString(infoInBytes);

                document.LoadXml(xmlToLoad.Replace("=\r\n", "").Replace("=3D", "="));

                XmlNode attachmentParts = document.SelectSingleNode("//attachmentparts");
                XmlNode attachments = document.SelectSingleNode("//attachments");
                if (attachmentParts == null || attachments == null)
                {
                    errorMessage = string.Format("Attachment data not found in AttachmentInfo file: {0}", Path.Combine(filePath, infoFileName));
                    Logger.Write(errorMessage, TraceEventType.Error);
                    return false;
                }

                int numberOfParts = attachmentParts.ChildNodes.Count;
                // Unlike the base64 variant, parts are appended byte for byte into a temp .zip
                // file on disk rather than built up as one string.
                string tempFile = ZipHelper.GetTempFileName(guid, ".zip");
                for (int counter = 1; counter <= numberOfParts; counter++)
                {
                    //get the uploaded attachment part file
                    string partFilePath = FileTransfer.GetAttachmentPartFilePath(attachmentParts, counter, filePath);
                    if (!ZipHelper.ConcatenateFiles(tempFile, partFilePath, out errorMessage))
                    {
                        Logger.Write(errorMessage, new string[] { Categories.CACHE_CATEGORY, Categories.EXCEPTION_CATEGORY }, 0, 0, TraceEventType.Error);
                        return false;
                    }

                    try
                    {
                        // With deletePartFiles each part is removed right after it is appended,
                        // and DeleteAttachmentParts still runs at the end.
                        if (deletePartFiles) File.Delete(partFilePath);
                    }
                    catch { }
                }

                if (encryptionKey.Length > 0)
                {
                    // Decrypts the rebuilt zip into a new temp file when a key is given, since
                    // encryption was applied to the whole zip before splitting.
                    string encrypFile = ZipHelper.GetTempFileName(".enc");
                    if (!EncryptionHelper.DecryptFile(tempFile, encrypFile, encryptionKey, out errorMessage))
                    {
                        Logger.Write(errorMessage, new string[] { Categories.CACHE_CATEGORY, Categories.EXCEPTION_CATEGORY }, 0, 0, TraceEventType.Error);
                        return false;
                    }
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch { }
                    tempFile = encrypFile;
                }

                //Expand the files locally
                string unzippedMultiPartFile = "";
                // Extraction yields the single concatenated buffer; its path is returned in
                // unzippedMultiPartFile.
                if (!ZipHelper.UnZipFile("", tempFile, false, out unzippedMultiPartFile, out errorMessage))
                {
                    Logger.Write(errorMessage, new string[] { Categories.CACHE_CATEGORY, Categories.EXCEPTION_CATEGORY }, 0, 0, TraceEventType.Error);
                    return false;
                }
                // offset is where the next attachment starts in the unzipped buffer, e.g. lengths
                // 40 and 60 copy ranges starting at 0 and 40.
                int offset = 0;
                foreach (XmlNode attach in attachments)
                {
                    string name = attach.Attributes["name"].Value;
                    int len = Convert.ToInt32(attach.Attributes["contentlength"].Value);
                    string tmpFile = ZipHelper.GetTempFileName(".dat");
                    // A failed copy stops the whole join and returns false, leaving temp files
                    // already made in place.
                    if (!ZipHelper.CopyFilePartFromFile(tmpFile, unzippedMultiPartFile, offset, len, out errorMessage))
                    {
                        Logger.Write(errorMessage, TraceEventType.Error);
                        return false;
                    }
                    offset += len;
                    files.Add(new KeyValuePair<string, string>(tmpFile, name));
                }

                try { File.Delete(unzippedMultiPartFile); }
                catch { }

                try { File.Delete(unzippedMultiPartFile); }
                catch { }

                if (deletePartFiles)
                {
                    FileTransfer.DeleteAttachmentParts(guid);
                }

                return true;
            }
            catch (Exception exc)
            {
                Logger.Write(exc.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, TraceEventType.Error);
                errorMessage = "Error while Joining File Parts, please see log for more info";
                return false;
            }
        }


        /// <summary>
        /// Splits A File into Mutliple Zip Files based off a maximum size limit.
        /// </summary>
        /// <param name="filePaths"></param>
        /// <param name="maxFilePartSize"></param>
        /// <param name="filePartPaths"></param>
        /// <param name="encryptionKey">Encrptyion key used to Symetrically encrypt the zip file (optional)</param>
        /// <returns></returns>
        public static void SplitFiles(string[] filePaths, long maxFilePartSize, out AttachmentFilePathObject[] filePartPaths, string multiPartID, string encryptionKey)
        {
            // Fills filePartPaths with the numbered zip parts followed by the info file. A logged
            // failure returns early with filePartPaths still null, except a concatenation failure,
            // which throws.
            string combinedFilePath = "";
            filePartPaths = null;
            List<AttachmentFilePathObject> fileList = new List<AttachmentFilePathObject>();
            // Several inputs are appended into one temp .tot file in array order, the order
            // JoinFiles later slices them back out; a single input is zipped straight from its own
            // path.
            if (filePaths.Length > 1)
            {
                string allFiles = ZipHelper.GetTempFileName(".tot");
                foreach (string s in filePaths)
                {
                    string error = "";
                    if (!ZipHelper.ConcatenateFiles(allFiles, s, out error))
                    {
                        Logger.Write(error, new string[] { Categories.CACHE_CATEGORY, Categories.EXCEPTION_CATEGORY }, 0, 0, TraceEventType.Error);
                        throw new Exception(error);
                    }
                }
                combinedFilePath = allFiles;
            }
            else if (filePaths.Length == 1)
            {
                combinedFilePath = filePaths[0];
            }

            string errorMessage = "";


            string zippedFile = ZipHelper.GetTempFileName(".zip");
            // The combined data becomes a single zip entry named buffer.dat, which the join
            // methods unzip back into one buffer.
            if (!ZipHelper.ZipFile(zippedFile, combinedFilePath, "buffer.dat", false, out errorMessage))
            {
                Logger.Write(errorMessage, new string[] { Categories.CACHE_CATEGORY, Categories.EXCEPTION_CATEGORY }, 0, 0, TraceEventType.Error);
                return ;
            }
            
            //Delete the combined file
            if (filePaths.Length > 1)
            {
                try
                {
                    // Only a temp concatenation is deleted; a single input is the caller's own
                    // file and is kept.
                    File.Delete(combinedFilePath);
                }
                catch { }
            }
            combinedFilePath = zippedFile;

            // Encryption wraps the finished zip, so a join must decrypt before unzipping.
            if (encryptionKey.Length > 0)
            {
                string encrypFile = ZipHelper.GetTempFileName(".enc");
                if (!EncryptionHelper.EncryptFile(combinedFilePath, encrypFile, encryptionKey, out errorMessage))
                {
                    Logger.Write(errorMessage, new string[] { Categories.CACHE_CATEGORY, Categories.EXCEPTION_CATEGORY }, 0, 0, TraceEventType.Error);
                    return ;
                }
                try
                {
                    File.Delete(combinedFilePath);
                }
                catch { }
                combinedFilePath = encrypFile;
            }

            //Split The zip file
            string errorMsg = "";
            // FileTransfer.SplitFile cuts the file into pieces of at most maxFilePartSize bytes in
            // the temp path; the size is narrowed to int for that call.
            string[] zipFileParts = FileTransfer.SplitFile(combinedFilePath, multiPartID, "part.zip", (int)maxFilePartSize, ZipHelper.GetTempPath(), out errorMsg);
            
            // A non-empty message is the only failure signal taken from SplitFile.
            if (errorMsg.Length > 0)
            {
                Logger.Write(errorMsg, new string[] { Categories.CACHE_CATEGORY, Categories.EXCEPTION_CATEGORY }, 0, 0, TraceEventType.Error);
                return;
            }

            //Delete the original ZIP
            try
            {
                File.Delete(combinedFilePath);
            }
            catch { }

            int partNumber = 1;
            foreach (string filePart in zipFileParts)
            {
                string ext = ".zip";
                // Names carry the ID, the 1-based index and the total, e.g. ID "abc" with 3 pieces
                // gives abc_Part_1_3.zip, abc_Part_2_3.zip and abc_Part_3_3.zip.
                string fileName = string.Format("{0}_Part_{1}_{2}", multiPartID, partNumber, zipFileParts.Length);
                fileList.Add(new AttachmentFilePathObject(filePart, fileName + ext));
                partNumber++;
            }

            //Save a metafile
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("MultipartInfo");
            document.AppendChild(root);

            XmlElement attachments = document.CreateElement("attachments");
            root.AppendChild(attachments);

            // contentlength is each original input's size; the join methods slice the unzipped
            // buffer by these lengths, so they must add up to the concatenated data.
            foreach (string s in filePaths)
            {
                FileInfo info = new FileInfo(s);
                XmlElement attachment = document.CreateElement("attachment");
                FileTransfer.AddAttachmentAttribute(document, attachment, "name", info.Name);
                FileTransfer.AddAttachmentAttribute(document, attachment, "contentlength", info.Length.ToString());
                attachments.AppendChild(attachment);
            }

            XmlElement attachmentParts = document.CreateElement("attachmentparts");
            root.AppendChild(attachmentParts);

            // This loop runs before the info file is added to fileList, so attachmentparts lists
            // only data parts and its child count equals the number of parts a join reads.
            foreach (AttachmentFilePathObject info in fileList)
            {
       
                XmlElement attachmentPart = document.CreateElement("part");
                FileTransfer.AddAttachmentAttribute(document, attachmentPart, "name", info.FileName);
                attachmentParts.AppendChild(attachmentPart);
            }

            // The XML is saved to memory, read back as bytes, base64 encoded and written as UTF-8
            // text; the join methods reverse exactly these steps.
            MemoryStream ms = new MemoryStream();
            document.Save(ms);
            ms.Position = 0;
            byte[] docBytes = new byte[ms.Length];
            ms.Position = 0;
            int bytesRead = ms.Read(docBytes, 0, docBytes.Length);
            ms.Close();

            //XML Bytes should come in as Text
            string base64Content = Convert.ToBase64String(docBytes);
            byte[] b64DocContent = System.Text.Encoding.UTF8.GetBytes(base64Content);
            string tempFile = ZipHelper.GetTempFileName("txt");
            File.WriteAllBytes(tempFile, b64DocContent);
            // The info file always goes last and takes the name the join methods look for:
            // multiPartID + "_AttachmentInfo.txt".
            fileList.Add(new AttachmentFilePathObject(tempFile, multiPartID + "_AttachmentInfo.txt"));


            filePartPaths = fileList.ToArray();
        }

        /// <summary>
        /// Splits A File into Mutliple Zip Files based off a maximum size limit and have them as converted to Base64 Text Files.
        /// </summary>
        /// <param name="filePaths"></param>
        /// <param name="maxFilePartSize"></param>
        /// <param name="filePartPaths"></param>
        /// <param name="encryptionKey">Encrptyion key used to Symetrically encrypt the zip file before the base64 conversion (optional)</param>
        /// <returns></returns>
        public static void SplitFilesToBase64String(string[] filePaths, long maxFilePartSize, out AttachmentFilePathObject[] filePartPaths, string multiPartID, string encryptionKey)
        {
            // Follows the SplitFiles pipeline with one more stage: after zipping and optional
            // encryption the file is turned into base64 text, and that text is split into .txt
            // parts.
            string combinedFilePath = "";
            filePartPaths = null;
            List<AttachmentFilePathObject> fileList = new List<AttachmentFilePathObject>();
            // Several inputs are read whole into memory one at a time and written back to back
            // into a temp .tot file. A single input is copied to a temp file, so the later delete
            // of the combined file never touches the caller's file.
            if (filePaths.Length > 1)
            {
                string allFiles = ZipHelper.GetTempFileName(".tot");
                FileStream ws = new FileStream(allFiles, FileMode.Create);

                foreach (string s in filePaths)
                {
                    byte[] result;
                    string error = "";
                    if (!ZipHelper.FileToBuffer(s, out result, out error))
                    {
                        Logger.Write(error, new string[] { Categories.CACHE_CATEGORY, Categories.EXCEPTION_CATEGORY }, 0, 0, TraceEventType.Error);
                    }
                    ws.Write(result, 0, result.Length);
                }
                ws.Flush();
                ws.Position = 0;
                ws.Close();
                // FileStream.Name still gives the path after Close, so the combined file is found
                // again by name.
                combinedFilePath = ws.Name;
            }
            else if (filePaths.Length == 1)
            {
                combinedFilePath = ZipHelper.GetTempFileName(".tot");
                File.Copy(filePaths[0], combinedFilePath, true);
            }

            string errorMessage = "";


            // The zip is written next to the combined file with ".zip" appended, e.g. X.tot
            // becomes X.tot.zip, and the path variable is extended the same way below.
            if (!ZipHelper.ZipFile(combinedFilePath + ".zip", combinedFilePath, "buffer.dat", false, out errorMessage))
            {
                Logger.Write(errorMessage, new string[] { Categories.CACHE_CATEGORY, Categories.EXCEPTION_CATEGORY }, 0, 0, TraceEventType.Error);
                return ;
            }
            //Delete the combined file
            try
            {
                File.Delete(combinedFilePath);
            }
            catch { }

            combinedFilePath += ".zip";


            if (encryptionKey.Length > 0)
            {
                // The encrypted output is a .tmp temp file, which replaces the zip path.
                string encrypFile = ZipHelper.GetTempFileName(".tmp");
                if (!EncryptionHelper.EncryptFile(combinedFilePath, encrypFile, encryptionKey, out errorMessage))
                {
                    Logger.Write(errorMessage, new string[] { Categories.CACHE_CATEGORY, Categories.EXCEPTION_CATEGORY }, 0, 0, TraceEventType.Error);
                    return ;
                }
                try
                {
                    File.Delete(combinedFilePath);
                }
                catch { }
                combinedFilePath = encrypFile;
            }

            //Convert the stream to Base64 Text for attachment
            if (!ZipHelper.ToBase64File(combinedFilePath + ".txt", combinedFilePath, "", out errorMessage))
            {
                Logger.Write(errorMessage, new string[] { Categories.CACHE_CATEGORY, Categories.EXCEPTION_CATEGORY }, 0, 0, TraceEventType.Error);
                return ;
            }

            //Delete the original ZIP
            try
            {
                File.Delete(combinedFilePath);
            }
            catch { }

            // Base64 text of the zip, or of the encrypted zip, now sits at the same path plus
            // ".txt". Splitting this text keeps every part a plain text file, which is why the
            // join concatenates all parts before decoding.
            combinedFilePath += ".txt";




            string msg = "";
            // Cuts the base64 text into pieces of at most maxFilePartSize bytes, with the
            // "part.txt" suffix, in the temp path.
            string[] zipFileParts = FileTransfer.SplitFile(combinedFilePath, multiPartID, "part.txt", (int)maxFilePartSize, ZipHelper.GetTempPath(), out msg);

            if (msg.Length > 0)
            {
                Logger.Write(msg, new string[] { Categories.CACHE_CATEGORY, Categories.EXCEPTION_CATEGORY }, 0, 0, TraceEventType.Error);
                return ;
            }

            //Delete the base64 text file
            try
            {
                File.Delete(combinedFilePath);
            }
            catch { }


            int partNumber = 1;
            foreach (string filePart in zipFileParts)
            {
                string ext = ".txt";

                // Part names follow the SplitFiles pattern with a .txt extension, e.g.
                // abc_Part_2_3.txt.
                string fileName = string.Format("{0}_Part_{1}_{2}", multiPartID, partNumber, zipFileParts.Length);
                fileList.Add(new AttachmentFilePathObject(filePart, fileName + ext));
                partNumber++;
            }

            //Save a metafile
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("MultipartInfo");
            document.AppendChild(root);

            XmlElement attachments = document.CreateElement("attachments");
            root.AppendChild(attachments);

            // Lengths are those of the original inputs, not of the base64 text, because the join
            // slices the decoded and unzipped data.
            foreach (string s in filePaths)
            {
                FileInfo info = new FileInfo(s);
                XmlElement attachment = document.CreateElement("attachment");
                FileTransfer.AddAttachmentAttribute(document, attachment, "name", info.Name);
                FileTransfer.AddAttachmentAttribute(document, attachment, "contentlength", info.Length.ToString());
                attachments.AppendChild(attachment);
            }

            XmlElement attachmentParts = document.CreateElement("attachmentparts");
            root.AppendChild(attachmentParts);

            // Runs before the info file is appended, so only data parts are listed.
            foreach (AttachmentFilePathObject info in fileList)
            {
                XmlElement attachmentPart = document.CreateElement("part");
                FileTransfer.AddAttachmentAttribute(document, attachmentPart, "name", info.FileName);
                attachmentParts.AppendChild(attachmentPart);
            }

            MemoryStream ms = new MemoryStream();
            document.Save(ms);
            ms.Position = 0;
            byte[] docBytes = new byte[ms.Length];
            ms.Position = 0;
            int bytesRead = ms.Read(docBytes, 0, docBytes.Length);
            ms.Close();

            //XML Bytes should come in as Text
            string base64Content = Convert.ToBase64String(docBytes);
            // The info file gets the same base64-in-UTF-8 encoding as in SplitFiles, which
            // JoinFilesFromBase64StringParts decodes.
            byte[] b64DocContent = System.Text.Encoding.UTF8.GetBytes(base64Content);
            string tempFile = ZipHelper.GetTempFileName("txt");
            File.WriteAllBytes(tempFile, b64DocContent);
            fileList.Add(new AttachmentFilePathObject(tempFile, multiPartID + "_AttachmentInfo.txt"));


            filePartPaths = fileList.ToArray();
        }

        /// <summary>
        /// Gets a file list in the directory
        /// </summary>
        /// <param name="remoteDirectory">The directory</param>
        /// <param name="files">THe list of files</param>
        /// <returns>Returns a true or false whether it was successful or not</returns>
        public bool GetFilesInDirectory(string remoteDirectory, out string[] files, out string errorMessage)
        {

            errorMessage = "";
            // files starts empty so it is not null on the failure returns. When not connected the
            // method reconnects first, then starts from ServerRootDirectory so the relative path
            // below does not depend on the previous current directory.
            files = new string[0];
            //Make sure we are still connected to the server
            if (!IsLoggedIn)
                this.Connect();

            //Get to the directory we we need to list
            if (!this.ChangeRemoteDir(ServerRootDirectory))
            {
                errorMessage = this.LastErrorText;
                return false;
            }

            // The target is _ftpUser/remoteDirectory relative to the root just entered.
            if (!this.ChangeRemoteDir(_ftpUser + "/" + remoteDirectory))
            {
                errorMessage = this.LastErrorText;
                return false;
            }

            // NumFilesAndDirs and the index-based getters describe the listing of the directory
            // just entered; subdirectories are skipped, so only file names are returned.
            int count = this.NumFilesAndDirs;
            List<string> fileListTmp = new List<string>();

            for (int i = 0; i < count; i++)
            {

                if (!this.GetIsDirectory(i))
                {
                    fileListTmp.Add(this.GetFilename(i));
                }
            }

            files = fileListTmp.ToArray();

            return true;


        }


        /// <summary>
        /// Download a remote directory one file at a time.  This allows for error handling on each file if an error occurs, the
        /// file being download is done.
        /// <remarks>
        /// This function WILL NOT download subsequent directories.  A FTP directory can not have subdirectories.
        /// </remarks>
        /// </summary>
        /// <param name="remoteDirectory"></param>
        /// <param name="localDirectory"></param>
        public bool DownloadDirectoryFileByFile(string remoteDirectory, string localDirectory, out string errorMessage)
        {
            errorMessage = "";
            // Resetting the shared flag clears any earlier abort so this run can proceed; a later
            // AbortProcessing call still stops it.
            _abortProcessing = false;
            //Make sure we are still connected to the server
            if (!IsLoggedIn)
                this.Connect();

            //Get to the directory we we need to download from
            if (!this.ChangeRemoteDir(ServerRootDirectory))
            {
                errorMessage = this.LastErrorText;
                return false;
            }

            if (!this.ChangeRemoteDir(_ftpUser + "/" + remoteDirectory))
            {
                errorMessage = this.LastErrorText;
                return false;
            }

            int count = this.NumFilesAndDirs;
            for (int i = 0; i < count; i++)
            {
                // Checked before each entry, so an abort stops between files, while a download
                // already running is cut through the abort-check handler.
                if (_abortProcessing)
                {
                    errorMessage = "Aborted";
                    return false;
                }
                if (!this.GetIsDirectory(i))
                {
                    string resourceName = this.GetFilename(i);
                    // Remote names are joined to localDirectory and then checked. A name with ".."
                    // segments, or a rooted name, that resolves outside localDirectory ends the
                    // whole download with false.
                    string localFilePath = Path.Combine(localDirectory, resourceName);

                    if (!IsInsideFolder(localDirectory, localFilePath))
                    {
                        errorMessage = string.Format("Error downloading '{0}'.", resourceName);
                        Logger.Write(errorMessage, TraceEventType.Error);

                        if (this.FTPFileExceptionEvent != null)
                        {
                            this.FTPFileExceptionEvent(this, resourceName, new Exception(errorMessage));
                        }

                        return false;
                    }

                    // GetFile reads resourceName from the current remote directory; the first
                    // failure ends the run and leaves files already fetched in place.
                    if (!this.GetFile(resourceName, localFilePath))
                    {
                        Logger.Write(this.LastErrorText, TraceEventType.Error);
                        errorMessage = string.Format("Error downloading '{0}'.", resourceName);

                        if (this.FTPFileExceptionEvent != null)
                        {
                            this.FTPFileExceptionEvent(this, resourceName, new Exception(errorMessage));
                        }

                        return false;
                    }


                    if (this.FTPProgressEvent != null)
                    {
                        // Progress uses the index before this entry is counted, e.g. the file at
                        // index 3 of 8 entries reports 37 (0.375 truncated). Directories count
                        // toward the total, and a final 100 is sent after the loop.
                        float progress = (float)i / (float)count;
                        int progressValue = (int)(progress * 100);

                        this.FTPProgressEvent(FileTransferModeType.Download, progressValue);

                    }
                }
            }

            if (this.FTPProgressEvent != null)
            {
                this.FTPProgressEvent(FileTransferModeType.Download, 100);
            }

            return true;
        }

        /// <summary>
        /// Tests whether path resolves to a location under baseFolder by comparing full paths; an
        /// empty baseFolder means the process's current directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                string root = Path.GetFullPath(baseFolder.Length == 0 ? "." : baseFolder);
                // The trailing separator keeps a sibling with the same prefix from matching, e.g.
                // root "data/" does not match "data2/f.txt".
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(path);
                // The comparison ignores case; the root folder itself, written without a trailing
                // separator, does not match.
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // A path that cannot be resolved counts as outside.
                return false;
            }
        }

        /// <summary>
        /// Downloads all files from (ONE Directory only) on A scure FTP Host.
        /// </summary>
        /// <param name="remoteDirectory"></param>
        /// <param name="localDirectory"></param>
        public bool DownloadDirectory(string remoteDirectory, string localDirectory, out string errorMessage)
        {
            // Unlike the other directory methods this neither reconnects nor resets the abort
            // flag, so the caller must already be connected.
            errorMessage = "";

            //Get to the directory we we need to download from
            if (!this.ChangeRemoteDir(ServerRootDirectory))
            {
                errorMessage = this.LastErrorText;
                return false;
            }

            if (!this.ChangeRemoteDir(_ftpUser + "/" + remoteDirectory))
            {
                errorMessage = this.LastErrorText;
                return false;
            }

            // The entry count includes subfolders as well as files.
            this._numberOfFilesToDownload = this.NumFilesAndDirs;


            // A missing local folder is created; a failure to create it is reported as the folder
            // not existing.
            if (!Directory.Exists(localDirectory))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(localDirectory);
                }
                catch
                {
                    errorMessage = string.Format("Local directory '{0}' does not exist.", localDirectory);
                    return false;
                }
            }

            // Chilkat's DownloadTree copies the current remote directory, the one just entered,
            // into localDirectory.
            if (!this.DownloadTree(localDirectory))
            {
                errorMessage = this.LastErrorText;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uploads all files from a directory to a remote host.  This function will upload the directory
        /// file by file and will return with any exceptions, when the exception occurs.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool UploadDirectoryFileByFile(string directory, out string errorMessage)
        {
            errorMessage = "";
            _abortProcessing = false;
            //Make sure we are still connected to the server
            if (!IsLoggedIn)
                this.Connect();

            //Get to the root directory
            if (!this.ChangeRemoteDir(ServerRootDirectory))
            {
                errorMessage = this.LastErrorText;
                return false;
            }


            // The remote folder takes the last segment of the local path, so a local folder
            // "batch1" is uploaded into _ftpUser/batch1.
            DirectoryInfo info = new DirectoryInfo(directory);
            string remoteUploadFolder = info.Name;

            // With an empty parent, CreateFolder works in the current directory, which is
            // ServerRootDirectory here; when not connected it throws rather than returning false.
            this.CreateFolder(_ftpUser, "");
            //if the client directoyr doiesnt exist on the remote host then create it
            if (!this.ChangeRemoteDir(_ftpUser))
            {
                errorMessage = this.LastErrorText;
                if (this.FTPFileExceptionEvent != null)
                {
                    this.FTPFileExceptionEvent(this, directory, new Exception(errorMessage));
                }

                return false;
            }

            // Now inside the user folder, so the upload folder is created under it.
            this.CreateFolder(remoteUploadFolder, "");
            //if the client directoyr doiesnt exist on the remote host then create it
            if (!this.ChangeRemoteDir(remoteUploadFolder))
            {
                errorMessage = this.LastErrorText;
                if (this.FTPFileExceptionEvent != null)
                {
                    this.FTPFileExceptionEvent(this, directory, new Exception(errorMessage));
                }

                return false;
            }

            // Only top-level files are taken; subfolders of directory are not uploaded.
            string[] files = System.IO.Directory.GetFiles(directory);
            int number = 0;
            foreach (string file in files)
            {
                if (_abortProcessing)
                {
                    errorMessage = "Aborted";
                    return false;
                }
                // Each file keeps its local name remotely. The first failure stops the run, and
                // files sent before it have already been deleted locally.
                if (!this.PutFile(file, new FileInfo(file).Name))
                {
                    errorMessage = this.LastErrorText;
                    Logger.Write(this.LastErrorText, TraceEventType.Error);

                    if (this.FTPFileExceptionEvent != null)
                    {
                        this.FTPFileExceptionEvent(this, file, new Exception(errorMessage));
                    }

                    return false;
                }
                // The local file is deleted right after its upload succeeds, so a rerun after a
                // failure only sends what is left; a failed delete throws out of this method.
                System.IO.File.Delete(file);

                if (this.FTPProgressEvent != null)
                {
                    // number is incremented after the event, so with 4 files the reports are 0,
                    // 25, 50 and 75, then 100 after the loop.
                    float progress = (float)number / (float)files.Length;
                    int progressValue = (int)(progress * 100);

                    this.FTPProgressEvent(FileTransferModeType.Upload, progressValue);

                }

                number++;
            }

            if (this.FTPProgressEvent != null)
            {
                this.FTPProgressEvent(FileTransferModeType.Upload, 100);

            }

            return true;
        }

        /// <summary>
        /// Uploads all files from a directory to a remote host.   This method creates 
        /// a plan to upload the files from the directory.  A plan is uploaded as well which specifies the 
        /// directory behavior and restarts the upload for the client in the case of failure.
        /// 
        /// A plan is a record of all files from the client location with a status of whether they were uploaded
        /// from the client server to the remote host.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="planLogDirectory"></param>
        /// <returns></returns>
        public bool UploadDirectory(string directory, string planLogDirectory, out string errorMessage)
        {
            errorMessage = "";
            //Make sure we are still connected to the server
            if (!IsLoggedIn)
                this.Connect();

            //Get to the root directory
            if (!this.ChangeRemoteDir(ServerRootDirectory))
            {
                errorMessage = this.LastErrorText;
                if (this.FTPFileExceptionEvent != null)
                {
                    this.FTPFileExceptionEvent(this, directory, new Exception(errorMessage));
                }
                return false;
            }

            DirectoryInfo info = new DirectoryInfo(directory);
            string remoteUploadFolder = info.Name;
            //Check to see if there is a plan and use that log from the last run
            string planLogFile = Path.Combine(planLogDirectory, remoteUploadFolder + ".log");
            // Plan and log are kept per upload folder name, e.g. folder batch1 uses batch1.plan
            // and batch1.log in planLogDirectory. An existing plan from an earlier run is reused,
            // so that run can be resumed.
            string planFile = Path.Combine(planLogDirectory, remoteUploadFolder + ".plan");

            //create the parent directory
            this.CreateFolder(_ftpUser, "");
            //if the client directoyr doiesnt exist on the remote host then create it
            if (!this.ChangeRemoteDir(_ftpUser))
            {
                errorMessage = this.LastErrorText;
                if (this.FTPFileExceptionEvent != null)
                {
                    this.FTPFileExceptionEvent(this, directory, new Exception(errorMessage));
                }
                return false;
            }

            // The upload folder is created inside _ftpUser and entered, because PutPlan works from
            // the current remote directory.
            this.CreateFolder(remoteUploadFolder, "");
            //if the client directoyr doiesnt exist on the remote host then create it
            if (!this.ChangeRemoteDir(remoteUploadFolder))
            {
                errorMessage = this.LastErrorText;
                if (this.FTPFileExceptionEvent != null)
                {
                    this.FTPFileExceptionEvent(this, directory, new Exception(errorMessage));
                }
                return false;
            }

            string plan = "";
            // A new plan comes from Chilkat's CreatePlan for directory and is saved before
            // uploading, so it stays on disk for the next call if this one stops.
            if (!File.Exists(planFile))
            {
                //Create the plan
                plan = this.CreatePlan(directory);
                //Save the plan locally in to the plan Directory
                File.WriteAllText(planFile, plan);
            }
            else
            {
                plan = File.ReadAllText(planFile);
            }

            // PutPlan carries out the plan into the current remote directory and writes its
            // progress to planLogFile.
            if (!this.PutPlan(plan, planLogFile))
            {
                errorMessage = this.LastErrorText;
                if (this.FTPFileExceptionEvent != null)
                {
                    this.FTPFileExceptionEvent(this, directory, new Exception(errorMessage));
                }
                return false;
            }

            try
            {
                // Each log line is split on commas; for lines whose first field is "p", the second
                // field is taken as a local file path and deleted.
                string[] lines = File.ReadAllLines(planLogFile);
                foreach (string line in lines)
                {
                    string[] lineparts = line.Split(',');
                    if (lineparts[0] == "p")
                    {
                        try
                        {
                            File.Delete(lineparts[1]);
                        }
                        catch{}
                    }
                }
                // Plan and log are removed only after the cleanup loop, so an exception before
                // this point leaves them for a later run. Such exceptions are swallowed and the
                // method still returns true.
                File.Delete(planLogFile);
                File.Delete(planFile);

            }
            catch{}

            return true;
        }

        #region IDisposable Members

        /// <summary>
        /// Explicit implementation, so it runs only through an IDisposable reference or a using
        /// block; it disconnects the base connection and does nothing else.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Disconnect();
        }

        #endregion
    }
}
