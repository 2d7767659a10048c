/*
 * Wraps the Google Documents List API in one class that logs in with a username and password,
 * finds folders and documents by listing them all and filtering on titles, and moves files in both
 * directions. For a multipart upload, SplitFilesToBase64String concatenates the input, zips it,
 * optionally encrypts it, base64-encodes it and splits it into part files plus a base64 XML
 * description, and UploadFile then sends each part into a folder. For retrieval, the code
 * downloads those documents with retries, and JoinFilesFromBase64StringParts reverses the chain
 * and cuts the result back into the original files using their recorded lengths. Login must run
 * first: it sets LoggedIn, the DocumentsService in _service and the DocumentsRequest in _request
 * that the downloads use. The folder and document helpers instead build a new DocumentsRequest
 * from the stored username and password on every call. The static _abortProcessing flag is shared
 * by all instances and is read only by UploadDirectoryFileByFile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using Google.GData.Client;
using Google.GData.Documents;
using Google.GData.Extensions;
using Google.GData.AccessControl;
using Google.Documents;

using com.torratia.emaillibrary;
using com.torratia.extension.encryption.attachment;
using com.torratia.filetransfer;

namespace com.torratia.google
{
    /// <summary>
    /// An instance holds one session. Most members either check LoggedIn or use _service and
    /// _request, which stay null until Login succeeds. Upload, download and delete methods report
    /// failure through a false result with out messages and the logging handler. The folder helpers
    /// (CreateFolder, MoveDocument, GetDocuments, GetFolders) instead throw ApplicationException
    /// when not logged in.
    /// </summary>
    public class GoogleWrapper
    {


        /// <summary>
        /// Event is fired whenever a Upload or Download of a Document is performed (RetrieveFiles, UploadDirectoryFileByFile)
        /// Type indicates if this event is related to Acquire or Send Operation
        /// </summary>
        public event com.torratia.fileuploaddownload.common.FileProgressEventHandler CloudProgressEvent;

        /// <summary>
        /// Raised by UploadFile after each successful upload, with this wrapper as sender and the
        /// local path of the file that was sent.
        /// </summary>
        public event com.torratia.fileuploaddownload.common.UploadFileEventHandler UploadFileEvent;

        /// <summary>
        /// UploadFile raises this after its last retry fails, passing the original exception.
        /// UploadFileParts and UploadDirectoryFileByFile raise it again for the same file with a
        /// new Exception built from the error text, so subscribers can see one failure twice.
        /// </summary>
        public event com.torratia.fileuploaddownload.common.UploadFileExceptionEventHandler UploadFileExceptionEvent;

        public event com.torratia.fileuploaddownload.common.UploadFileTotalPartsCountEventHandler UploadFileTotalPartsCountEvent;

        /// <summary>
        /// Raised by UploadFileParts once per part after that part's upload attempt, whether it
        /// succeeded or not, with the Upload mode and a whole-number percentage.
        /// </summary>
        public event com.torratia.fileuploaddownload.common.FileProgressEventHandler FileProgressEvent;
        #region Members

        //Need to know the name of the Application
        private string _applicationName;
        //User Login Information
        private string _username;
        /// <summary>
        /// Together with _username, these values feed a new RequestSettings in every folder and
        /// document helper. _service keeps the credentials it was given at Login, so changing them
        /// through the properties affects only the helpers.
        /// </summary>
        private string _password;
        //Our Interface to the Google Service
        private DocumentsService _service;
        //The Google Request Factory
        protected IGDataRequestFactory factory;
        //The Entry
        private DocumentEntry _newEntry;

        /// <summary>
        /// Built in Login from the service's credentials. It performs every download in
        /// RetrieveFile and RetrieveFiles, so those methods need a completed Login even though they
        /// do not test LoggedIn themselves.
        /// </summary>
        private DocumentsRequest _request;

        //Defines how many times "Upload file" will be tried before failing
        private int numberRetriesOnDocumentUpload = 25;

        /// <summary>
        /// Written only by CreateFolder(string), which turns exceptions into a false result and
        /// leaves the message here.
        /// </summary>
        public string LastErrorMessage = "";

        /// <summary>
        /// Becomes true in Login once the test query succeeds. Logout and a failed authentication
        /// set it back to false.
        /// </summary>
        public bool LoggedIn;

        /// <summary>
        /// Static, so a call to AbortProcessing affects an UploadDirectoryFileByFile loop running
        /// on any instance.
        /// </summary>
        public static bool _abortProcessing;
        #endregion

        #region Properties

        public string Username { get { return _username; } set { _username = value; } }
        public string Password { get { return _password; } set { _password = value; } }


        #endregion

        #region Methods
        /// <summary>
        /// Sets the shared flag. UploadDirectoryFileByFile clears it when it starts, so an abort
        /// only stops a loop that is already running, before its next file.
        /// </summary>
        public static void AbortProcessing()
        {
            _abortProcessing = true;
        }
        #region Constructor and Destructor

        /// <summary>
        /// The application name goes to the DocumentsService, to every RequestSettings, and to the
        /// user agent of the lazily created Factory. The "TorraTia" default set a line earlier is
        /// replaced by the argument.
        /// </summary>
        public GoogleWrapper(string applicationName)
        {
            this.Username = "";
            this.Password = "";
            this._applicationName = "TorraTia";
            this.numberRetriesOnDocumentUpload = 25;
            this.LastErrorMessage = "";
            this._applicationName = applicationName;
        }
        /// <summary>
        /// Keeps the "TorraTia" application name. Credentials stay empty until Login or the
        /// properties set them.
        /// </summary>
        public GoogleWrapper()
        {
            this.Username = "";
            this.Password = "";
            this._applicationName = "TorraTia";
            this.numberRetriesOnDocumentUpload = 25;
            this.LastErrorMessage = "";

        }

        /// <summary>
        /// The finalizer calls Logout only while logged in. Logout just clears local fields and
        /// sends nothing to the server.
        /// </summary>
        ~GoogleWrapper()
        {
            if (LoggedIn == true)
            {
                Logout();
            }
        }
        #endregion


        /// <summary>
        /// Return the request factory for this manager. By default
        /// creates an instance of <see cref="GDataLoggingRequestFactory"/>.
        /// To support multiple services, assign a factory with unique user agent string to each miner.
        /// </summary>
        public IGDataRequestFactory Factory
        {
            // Creates a GDataLoggingRequestFactory on first read, with the application name as
            // both arguments, and returns the same instance afterwards. Login configures the
            // DocumentsService's own RequestFactory and does not use this one.
            get
            {
                if (factory == null)
                {
                    GDataLoggingRequestFactory logFactory = new GDataLoggingRequestFactory(_applicationName, _applicationName);
                    factory = logFactory;
                }
                return (factory);
            }
        }


        #region Login/Logout

        /// <summary>
        /// Returns true at once when already logged in, without looking at the new arguments.
        /// Otherwise it stores the credentials, builds a new DocumentsService, attaches the trace
        /// handlers, turns off KeepAlive on the service's request factory, and then sends a
        /// one-entry document query so that the credentials meet a real request. Only
        /// AuthenticationException is caught; it yields false, a null _service and the full
        /// exception text. Any other exception reaches the caller.
        /// </summary>
        public bool Login(string username, string password, out string errorMessage)
        {
            errorMessage = "";

            if (LoggedIn == true)
            {
                return true;
            }
            try
            {
                _username = username;
                _password = password;

                Trace.WriteLine("Logging in...");
                _service = new DocumentsService(_applicationName);

                (_service as Service).AsyncOperationCompleted += new AsyncOperationCompletedEventHandler(completeHandler);
                (_service as Service).AsyncOperationProgress += new AsyncOperationProgressEventHandler(progressHandler);

                GDataRequestFactory requestFactory = (GDataRequestFactory)_service.RequestFactory;
                // Turns off connection reuse for requests made through this service's factory.
                requestFactory.KeepAlive = false;

                

                _service.setUserCredentials(_username, _password);
                DocumentsListQuery query = new DocumentsListQuery();
                query.NumberToRetrieve = 1;
                // The smallest list request. Bad credentials raise AuthenticationException here,
                // before LoggedIn is set.
                _service.Query(query);

                LoggedIn = true;


                // Downloads use this request object, so it must be built only after the service
                // has authenticated.
                RequestSettings settings = new RequestSettings(_applicationName,_service.Credentials);
                _request = new DocumentsRequest(settings);

                Trace.WriteLine("Login Succeeded");
                return true;
            }
            catch (AuthenticationException ex)
            {
                Trace.WriteLine("Login Failed!");
                LoggedIn = false;
                _service = null;

                errorMessage = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Traces the percentage of the service's asynchronous operations. The handler is attached
        /// in Login.
        /// </summary>
        private void progressHandler(object sender, AsyncOperationProgressEventArgs e)
        {
            Trace.WriteLine(e.ProgressPercentage.ToString());
        }

        /// <summary>
        /// Traces completion of the service's asynchronous operations. The handler is attached in
        /// Login.
        /// </summary>
        private void completeHandler(object sender, AsyncOperationCompletedEventArgs e)
        {
            Trace.WriteLine("Completed");
        }


        /// <summary>
        /// Only clears local state. After this, methods that check LoggedIn refuse to run, and a
        /// new Login builds a fresh service.
        /// </summary>
        public void Logout()
        {
            LoggedIn = false;
            _service = null;

        }


        public void Test()
        {

        }
        #endregion
        #region Directory Methods
        /// <summary>
        /// Deletes a specific folder
        /// </summary>
        /// <param name="folderTitle"></param>
        /// <returns></returns>
        public bool DeleteFolder(string folderTitle, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                // FindFolder matches titles exactly, ignoring case, and only the first match is
                // deleted. No match still counts as success and returns true.
                Document[] folders = FindFolder(folderTitle);
                if (folders.Length > 0)
                {
                    Trace.WriteLine("Deleting: " + folders[0].Title);
                    folders[0].DocumentEntry.Delete();
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = "Unable to Delete Folder: " + folderTitle;
                com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                return false;
            }
        }

        /// <summary>
        /// Delete all files off the site.
        /// </summary>
        public bool DeleteAllDocuments(out string[] errorMessages)
        {
            errorMessages = null;
            List<string> newErrors = new List<string>();
            try
            {
                // One failed delete does not stop the loop. Each failure adds "Could not delete
                // document: <title>" and the loop goes on to the next entry.
                Google.GData.Client.Feed<Document> files = GetDocuments();
                if (files.Entries.Count() > 0)
                {
                    foreach (Document file in files.Entries)
                    {
                        try
                        {
                            Trace.WriteLine("Deleting: " + file.Title);
                            file.DocumentEntry.Delete();
                        }
                        catch (Exception ex)
                        {
                            string errorMessage = "Could not delete document: " + file.Title;
                            newErrors.Add(errorMessage);
                            com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                            Trace.WriteLine(errorMessage);
                        }
                    }
                }
                // True only when every delete succeeded. An empty feed gives an empty array and
                // true.
                errorMessages = newErrors.ToArray();
                return newErrors.Count == 0;
            }
            catch (Exception ex)
            {
                // Reached when listing the documents fails. The error array then holds only this
                // message.
                newErrors.Add("Unable to Delete All Documents");
                com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                errorMessages = newErrors.ToArray();
                return false;
            }
        }

        /// <summary>
        /// Delete all folders off the site.
        /// </summary>
        public bool DeleteAllFolders(out string[] errorMessages)
        {
            errorMessages = null;
            List<string> newErrors = new List<string>();
            try
            {
                // Follows the same pattern as DeleteAllDocuments, applied to the folder feed.
                Google.GData.Client.Feed<Document> folders = GetFolders();
                if (folders.Entries.Count() > 0)
                {
                    foreach (Document folder in folders.Entries)
                    {
                        try
                        {
                            Trace.WriteLine("Deleting: " + folder.Title);
                            folder.DocumentEntry.Delete();
                        }
                        catch (Exception ex)
                        {
                            string errorMessage = "Could not delete folder: " + folder.Title;
                            newErrors.Add(errorMessage);
                            com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                            Trace.WriteLine(errorMessage);
                        }
                    }
                }
                errorMessages = newErrors.ToArray();
                // True only when every folder delete succeeded. An empty feed gives an empty array
                // and true.
                return newErrors.Count == 0;
            }
            catch (Exception ex)
            {
                newErrors.Add("Unable to Delete All Folders");
                com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                errorMessages = newErrors.ToArray();
                return false;
            }
        }

        public bool DeleteDocuments(string multiPartID, out string [] errorMessages)
        {
            errorMessages = null;
            List<string> newErrors = new List<string>();
            try
            {
                // Wrapping the ID in stars makes FindDocument do a case-sensitive substring match.
                // For "ab12", this deletes "ab12_Part_1_3.txt", "ab12_AttachmentInfo.txt" and any
                // other title that contains "ab12".
                string expression = "*" + multiPartID + "*";
                Document[] docs = this.FindDocument(expression);
                if (docs.Length > 0)
                {
                    foreach (Document doc in docs)
                    {
                        try
                        {
                            Trace.WriteLine("Deleting: " + doc.Title);
                            doc.DocumentEntry.Delete();
                        }
                        catch (Exception ex)
                        {
                            string errorMessage = "Could not delete document: " + doc.Title;
                            newErrors.Add(errorMessage);
                            com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                            Trace.WriteLine(errorMessage);
                        }
                    }
                }
                errorMessages = newErrors.ToArray();
                // True only when every matching document was deleted. No match gives an empty
                // array and true.
                return errorMessages.Length == 0;
            }
            catch(Exception ex)
            {
                newErrors.Add("Unable to Delete Documents with MultiPartID: " + multiPartID);
                com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                errorMessages = newErrors.ToArray();
                return false;
            }

        }

        /// <summary>
        /// Deletes a specific document
        /// </summary>
        /// <param name="documentTitle"></param>
        /// <returns></returns>
        public bool DeleteDocument(string documentTitle,out string errorMessage)
        {
            errorMessage = "";
            try
            {
                // Without a star the title match is exact and ignores case; with one it is a
                // substring match. Either way only the first document found is deleted, and
                // finding none returns true.
                Document[] docs = FindDocument(documentTitle);
                if (docs.Length > 0)
                {
                    Trace.WriteLine("Deleting: " + docs[0].Title);
                    docs[0].DocumentEntry.Delete();
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = "Unable to Delete Document: " + documentTitle;
                com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                return false;
            }
        }
        public string AddACLRole(AclRole role, AclScope scope, Document document, Uri uri)
        {
            // Create an AclEntry and set its properties.
            AclEntry entry = new AclEntry();
            entry.Role = role;
            entry.Scope = scope;
                       try
                {
                    Service tempService = new Service("writely",_applicationName);
                    tempService.setUserCredentials(Username, Password);
                    GDataRequestFactory factory = (GDataRequestFactory)tempService.RequestFactory;
                    factory.KeepAlive = false;
                    factory.CustomHeaders.Add("If-Match: " + _newEntry.Etag);

                    GDataGAuthRequestFactory fac = (GDataGAuthRequestFactory)tempService.RequestFactory;
                    
                    fac.ProtocolMajor = 3;

                    tempService.Insert(uri, entry);
                    FeedQuery feedQuery = new FeedQuery();
                    feedQuery.Uri = uri;
                    
                    AclQuery query = new AclQuery();
                    query.Uri = uri;
                    AtomFeed service = _service.Query(query);
                    
                    AclFeed feed = new AclFeed(uri, _service);
                    feed.Feed = service.Feed;
                    
                    feed.Insert(entry);
                    service.Insert(entry);
                    service.Publish();
                }
            catch(Exception ex)
            {
                // Errors are passed on, so SetPermissions stops at the first rule not added.
                throw new ApplicationException("Unable to add access rule: " + ex.Message, ex);
            }

            return "";
        }

        private static string grabErrors(Stream stream)
        {
            string tempstr = "";
            byte[] buffer = new byte[4096];
            int read;
            while ((read = stream.Read(buffer, 0, 4096)) > 0)
                tempstr = System.Text.Encoding.ASCII.GetString(buffer, 0, read);

            return tempstr;
        }

        /// <summary>
        /// Combines directory and name, then resolves both to full paths and requires the file path
        /// to lie under the directory. With directory "C:\out", the name "a.txt" passes, while
        /// "..\x.txt" resolves to "C:\x.txt" and throws IOException. A rooted name such as "D:\x"
        /// makes Path.Combine return the name alone, so it fails the same check. An empty directory
        /// stands for the current directory.
        /// </summary>
        private static string GetPathInDirectory(string directory, string name)
        {
            string combined = Path.Combine(directory, name);
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            // The trailing separator keeps "C:\out" from accepting "C:\outside\a.txt", which would
            // otherwise pass the StartsWith test.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? Path.Combine(".", name) : combined);
            // The prefix test ignores case.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(string.Format("File name '{0}' is outside of directory '{1}'", name, directory));
            }
            // Returns the combined path as given, not the resolved full path that was checked.
            return combined;
        }

        /// <summary>
        /// Sets permissions to specific emails and documents
        /// </summary>
        /// <param name="documentName">Name of The Document you are setting the Permissions too</param>
        /// <param name="emailAddresses">emails of the users you would like to Add Permissions too.</param>
        /// <param name="roleString">What type of individual is it (CHECK GOOGLE API DOCUMENTATION FOR COMPLETE LIST)</param>
        /// <param name="aclString">What is the Access to the files (CHECK GOOGLE API DOCUMENTATION FOR COMPLETE LIST)</param>
        public void SetPermissions(string documentName, string[] emailAddresses, string roleString, string aclString)
        {

            // FindDocument's rules apply to documentName: a star means substring, otherwise an
            // exact title ignoring case. No match does nothing.
            Document[] doc = FindDocument(documentName);
            if (doc.Length > 0)
            {
                foreach (Document doct in doc)
                {
                    // Every rule gets the writer role. roleString becomes the scope type and each
                    // email address the scope value.
                    AclRole role = new AclRole("writer");

                    foreach (string emailAddy in emailAddresses)
                    {
                        AclScope scope = new AclScope();
                        scope.Type = roleString;
                        scope.Value = emailAddy;
                        // A new Uri is parsed for each address. An aclString that is not an
                        // absolute URI throws UriFormatException before any rule is added.
                        Uri uri = new Uri(aclString);

                        // AddACLRole throws ApplicationException on failure. That exception is not
                        // caught here, so the remaining addresses and documents are skipped.
                        this.AddACLRole(role, scope, doct, uri);
                    }
                }
            }
        }

        public DocumentsFeed GetDocs()
        {

            DocumentsListQuery query = new DocumentsListQuery();
            // Queries through _service, which Login sets, so this needs a completed Login.
            // LoggedIn is not checked.
            DocumentsFeed feed = _service.Query(query);

            return feed;
        }
        #endregion

        #region Directory Upload/Download Methods

        /// <summary>
        /// Uploads the files of a directory in parts into a folder of the same name, optionally with its sub directories.
        /// </summary>
        /// <param name="directory">Local directory to upload</param>
        /// <param name="parentFolder">Folder that the directory folder is created in</param>
        /// <param name="includeChildDirectories">Also upload the sub directories</param>
        /// <param name="maxFilePartSize">Maximum size of a file part</param>
        /// <param name="encryptionKey">Key used to encrypt the files, empty for none</param>
        /// <param name="filesACL">Access control lists of the uploaded parts</param>
        /// <param name="errorMessages">Any errors that were thrown</param>
        /// <returns>Success of the Process</returns>
        public bool UploadDirectory(string directory, string parentFolder, bool includeChildDirectories, long maxFilePartSize, string encryptionKey, out List<KeyValuePair<string, string>> filesACL, out string[] errorMessages)
        {
            filesACL = new List<KeyValuePair<string, string>>();
            errorMessages = null;
            Document[] parentFolders = null;
            List<string> responseErrors = new List<string>();
            // A missing local directory fails before any request is sent.
            if (!Directory.Exists(directory))
            {
                responseErrors.Add(string.Format("Directory '{0}' does not exist", directory));
                errorMessages = responseErrors.ToArray();
                return false;
            }
            try
            {
                Document parent = null;
                // A null parentFolder puts the directory folder at the root. Otherwise the first
                // folder with that title is the parent, and a missing one fails with a message.
                if (parentFolder != null)
                {
                    parentFolders = FindFolder(parentFolder);
                    if (parentFolders.Length == 0)
                    {
                        responseErrors.Add(string.Format("Unable to find parent folder '{0}'", parentFolder));
                        errorMessages = responseErrors.ToArray();
                        return false;
                    }
                    parent = parentFolders[0];
                }
                // Only the directory's own files go into this upload. Sub directories are handled
                // by the recursion below.
                string[] files = Directory.GetFiles(directory);
                string dirName = new DirectoryInfo(directory).Name;
                // An existing folder of the same name in the parent is reused rather than duplicated.
                CreateFolder(dirName, parent);

                List<KeyValuePair<string, string>> aclList = null;
                string[] uploadErrors = null;
                string multiPartID = "";
                // multiPartID starts empty, so UploadFileParts draws a new GUID for each
                // directory. It creates its own folder inside dirName, named after that ID (or
                // after the file when there is only one) and holding the parts. RetrieveDirectory
                // later reads that layout.
                if (!UploadFileParts(files, dirName, maxFilePartSize, ref multiPartID, encryptionKey, out aclList, out uploadErrors))
                {
                    foreach (string error in uploadErrors)
                    {
                        responseErrors.Add(error);
                    }
                }
                else
                {
                    // The part ACLs are added only when UploadFileParts succeeded completely.
                    // After a partial failure, the ACLs of the parts that did upload are not
                    // returned.
                    foreach (KeyValuePair<string, string> acl in aclList)
                    {
                        filesACL.Add(acl);
                    }
                }

                if (includeChildDirectories)
                {
                    foreach (string childDirectory in Directory.GetDirectories(directory))
                    {
                        List<KeyValuePair<string, string>> childACL = new List<KeyValuePair<string, string>>();
                        string[] childErrors = null;
                        // The child resolves its parent by the title dirName, which FindFolder
                        // matches against every folder in the account. The first folder with that
                        // title becomes the parent.
                        if (!UploadDirectory(childDirectory, dirName, includeChildDirectories, maxFilePartSize, encryptionKey, out childACL, out childErrors))
                        {
                            foreach (string error in childErrors)
                            {
                                responseErrors.Add(error);
                            }
                        }
                        else
                        {
                            foreach (KeyValuePair<string, string> acl in childACL)
                            {
                                filesACL.Add(acl);
                            }
                        }
                    }
                }
                // True only when this directory and every included child reported no errors.
                errorMessages = responseErrors.ToArray();
                return responseErrors.Count == 0;
            }
            catch (Exception ex)
            {
                com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                responseErrors.Add("Unable to Upload Directory, please see log for more info");
                errorMessages = responseErrors.ToArray();
                return false;
            }
        }

        /// <summary>
        /// The parts keep the order of the chain: concatenate (or copy a single file), zip as entry
        /// "buffer.dat", encrypt when encryptionKey is not empty, base64-encode, and split. A zip,
        /// encryption, base64 or split failure is logged and returns with filePartPaths null. A
        /// concatenation failure throws. On success, the array holds the parts followed by the
        /// description file. For ID "ab12" and three parts: "ab12_Part_1_3.txt",
        /// "ab12_Part_2_3.txt", "ab12_Part_3_3.txt", then "ab12_AttachmentInfo.txt".
        /// </summary>
        public void SplitFilesToBase64String(string[] filePaths, long maxFilePartSize, out AttachmentFilePathObject[] filePartPaths, string multiPartID, string encryptionKey)
        {
            string tempPath = "";
            filePartPaths = null;
            List<AttachmentFilePathObject> attachmentFileParts = new List<AttachmentFilePathObject>();
            if (filePaths.Length > 1)
            {
                //Concatenate to one File
                string newfile = ZipHelper.GetTempFileName(".tot");
                // Files are appended in array order. The description below lists them in the same
                // order, and the join cuts them back out at running offsets, so the two orders
                // must match.
                foreach (string file in filePaths)
                {
                    string error = "";
                    if (!ZipHelper.ConcatenateFiles(newfile, file, out error))
                    {
                        com.torratia.logginghandler.Logger.Write(error, new string[2]
                {
                  com.torratia.logginghandler.Categories.CACHE_CATEGORY,
                  com.torratia.logginghandler.Categories.EXCEPTION_CATEGORY
                }, 0, 0, TraceEventType.Error);
                        // Thrown from inside the loop, so files appended so far stay in the
                        // temporary .tot file.
                        throw new Exception(error);
                    }
                }
                tempPath = newfile;
            }
            else if (filePaths.Length == 1)
            {
                //Use solo file
                tempPath = ZipHelper.GetTempFileName(".tot");
                File.Copy(filePaths[0], tempPath, true);
            }
            //Zip The file
            string zipError = "";
            // The zip is written beside the input as "<tempPath>.zip". The input is then removed
            // and tempPath moves to the zip.
            if (!ZipHelper.ZipFile(tempPath + ".zip", tempPath, "buffer.dat", false, out zipError))
            {
                com.torratia.logginghandler.Logger.Write(zipError, new string[2]
                {
                com.torratia.logginghandler.Categories.CACHE_CATEGORY,
                com.torratia.logginghandler.Categories.EXCEPTION_CATEGORY
                }, 0, 0, TraceEventType.Error);
                return;
            }
            try
            {
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
            catch
            {
                //Ignore this
            }
            tempPath += ".zip";

            // An empty key skips encryption. The join makes the same choice from the key it is
            // given, so both sides must use the same key or both none.
            if (encryptionKey.Length > 0)
            {
                //Encrypt
                string encryptedPath = ZipHelper.GetTempFileName(".enc");
                string encryptError = "";
                if (!EncryptionHelper.EncryptFile(tempPath, encryptedPath, encryptionKey, out encryptError))
                {
                    com.torratia.logginghandler.Logger.Write(encryptError, new string[2]
                {
                  com.torratia.logginghandler.Categories.CACHE_CATEGORY,
                  com.torratia.logginghandler.Categories.EXCEPTION_CATEGORY
                }, 0, 0, TraceEventType.Error);
                    return;
                }
                try
                {
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                    }
                }
                catch
                {
                    //Ignore, nothing to be done, will delete in temp, not a security concern
                }
                tempPath = encryptedPath;
            }

            List<string> newErrors = new List<string>();
            //Convert to String
            string base64Error = "";
            // The base64 text goes to "<tempPath>.txt". After this step every later file is plain
            // text, which is what the document service receives.
            if (!ZipHelper.ToBase64File(tempPath + ".txt", tempPath, "", out base64Error))
            {
                com.torratia.logginghandler.Logger.Write(base64Error, new string[2]
                {
                com.torratia.logginghandler.Categories.CACHE_CATEGORY,
                com.torratia.logginghandler.Categories.EXCEPTION_CATEGORY
                }, 0, 0, TraceEventType.Error);
                return;
            }

            try
            {
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
            catch
            {
                //Ignore, nothing to be done, will delete in temp, not a security concern
            }

            tempPath += ".txt";

            //Divide File
            string splitError = "";

            // maxFilePartSize is narrowed to int here, so it has to fit in Int32. The split writes
            // its parts into the ZipHelper temp path.
            string[] partFiles = com.torratia.filetransfer.FileTransfer.SplitFile(tempPath, multiPartID, "part.txt", (int)maxFilePartSize, ZipHelper.GetTempPath(), out splitError);
            // Any text in splitError counts as a split failure, and the method returns with filePartPaths
            // still null.
            if (splitError.Length > 0)
            {
                com.torratia.logginghandler.Logger.Write(splitError, new string[2]
            {
              com.torratia.logginghandler.Categories.CACHE_CATEGORY,
              com.torratia.logginghandler.Categories.EXCEPTION_CATEGORY
            }, 0, 0, TraceEventType.Error);
                return;
            }
            try
            {
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
            catch
            {
                //Ignore, nothing to be done, will delete in temp, not a security concern
            }


            // Numbering starts at 1, and the count of parts is written into every name. The join
            // walks the parts from 1 up to the count of part nodes in the description.
            int partNumber = 1;
            foreach (string filePath in partFiles)
            {
                string ext = ".txt";
                string fileName = string.Format("{0}_Part_{1}_{2}", multiPartID, partNumber, partFiles.Length);
                attachmentFileParts.Add(new AttachmentFilePathObject(filePath, fileName + ext));
                ++partNumber;
            }


            //Create MIME File Information

            XmlDocument xmlDocument = new XmlDocument();
            XmlElement root = xmlDocument.CreateElement("MultipartInfo");
            xmlDocument.AppendChild(root);
            XmlElement attachments = xmlDocument.CreateElement("attachments");
            root.AppendChild(attachments);
            // Each source file is recorded with its name and its byte length before compression.
            // The join later copies exactly that many bytes per file from the unzipped stream.
            foreach (string filePath in filePaths)
            {
                FileInfo fileInfo = new FileInfo(filePath);
                XmlElement attachment = xmlDocument.CreateElement("attachment");
                com.torratia.filetransfer.FileTransfer.AddAttachmentAttribute(xmlDocument, attachment, "name", fileInfo.Name);
                com.torratia.filetransfer.FileTransfer.AddAttachmentAttribute(xmlDocument, attachment, "contentlength", fileInfo.Length.ToString());
                attachments.AppendChild(attachment);
            }
            // The parts are listed by their upload names, in split order.
            XmlElement attachmentParts = xmlDocument.CreateElement("attachmentparts");
            root.AppendChild(attachmentParts);
            foreach (AttachmentFilePathObject attachmentFilePathObject in attachmentFileParts)
            {
                XmlElement attachmentPart = xmlDocument.CreateElement("part");
                com.torratia.filetransfer.FileTransfer.AddAttachmentAttribute(xmlDocument, attachmentPart, "name", attachmentFilePathObject.FileName);
               
                attachmentParts.AppendChild(attachmentPart);
            }

            // The XML is saved to memory and its bytes are base64-encoded, so the description file
            // holds only base64 text. The join decodes the same two layers.
            MemoryStream memoryStream = new MemoryStream();
            xmlDocument.Save(memoryStream);
            memoryStream.Position = 0L;
            byte[] buffer = new byte[memoryStream.Length];
            memoryStream.Position = 0L;
            memoryStream.Read(buffer, 0, buffer.Length);
            memoryStream.Close();
            string base64Content = Convert.ToBase64String(buffer);


            // Base64 text is ASCII, so its UTF-8 bytes match its characters one to one.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(base64Content);
            string tempFile = com.torratia.emaillibrary.ZipHelper.GetTempFileName("txt");
            File.WriteAllBytes(tempFile, bytes);

            // The join looks for exactly "<guid>_AttachmentInfo.txt" in the folder it reads from,
            // so this upload name must not change.
            attachmentFileParts.Add(new AttachmentFilePathObject(tempFile, multiPartID.ToString() + "_AttachmentInfo.txt"));
            filePartPaths = attachmentFileParts.ToArray();
        }

        /// <summary>
        /// Retrieves the files of every sub folder of googleFolder into the localDirectory.
        /// </summary>
        /// <param name="googleFolder">Folder on Google Docs</param>
        /// <param name="localDirectory">Attachment Directory</param>
        /// <param name="overWrite">Overwrite existing local files</param>
        /// <param name="encryptionKey">Key used to decrypt the files, empty for none</param>
        /// <param name="errorMessages">Any errors that were thrown</param>
        /// <returns>Success of the Process</returns>
        public bool RetrieveDirectory(string googleFolder, string localDirectory,bool overWrite, string encryptionKey, out string[] errorMessages)
        {
            errorMessages = null;
            // A missing local directory fails before any request is sent.
            if (!Directory.Exists(localDirectory))
            {
                errorMessages = new string[1];
                errorMessages[0] = string.Format("Local Directory {0} does not exist", localDirectory);
                return false;
            }
            bool success = true;
            List<string> responseErrors = new List<string>();
            try
            {
                // Only the first folder with this title is used as the root of the scan.
                Document[] folders = this.FindFolder(googleFolder);
                if (folders.Length == 0)
                {
                    responseErrors.Add(string.Format("Folder '{0}' not found", googleFolder));
                    success = false;
                }
                else
                {
                    // Each folder that lists that root's Self link among its ParentFolders is
                    // treated as one uploaded set, which matches the layout UploadDirectory
                    // creates. Its title goes to RetrieveFiles with no ID and no cache directory,
                    // so parts go through the temp path and joined files keep their recorded
                    // names.
                    foreach (Document doc in this.GetFolders().Entries)
                    {
                        if (doc.DocumentEntry.IsFolder && doc.ParentFolders.Contains(folders[0].Self))
                        {
                            string errorMessage = "";
                            List<KeyValuePair<string, string>> finalFiles = new List<KeyValuePair<string, string>>();
                            // A failing subfolder adds its message and sets the result to false,
                            // but the remaining subfolders are still retrieved.
                            if (!this.RetrieveFiles(doc.Title, "", "", localDirectory, null, overWrite, out finalFiles, encryptionKey, out errorMessage))
                            {
                                success = false;
                                responseErrors.Add(errorMessage);
                            }
                        }
                    }
                }
                errorMessages = responseErrors.ToArray();
                return success;
            }
            catch (Exception ex)
            {
                com.torratia.logginghandler.Logger.Write(ex.ToString());
                responseErrors.Add("Error in Retrieving Directory, please see log for more info");
                errorMessages = responseErrors.ToArray();
                return false;
            }
        }

        /// <summary>
        /// Retrieves the Documents whose title contains fileName into the specified localDirectory.
        /// </summary>
        /// <param name="localDirectory">Directory on your Local Drive to store the Google Docs</param>
        /// <returns></returns>
        public bool RetrieveFile(string fileName, string localDirectory, string localName, out string errorMessage)
        {
            errorMessage = "";
            bool retrieved = false;
            if (!Directory.Exists(localDirectory))
            {
                errorMessage = string.Format("Local Directory {0} does not exist", localDirectory);
                return false;
            }
            try
            {
                Google.GData.Client.Feed<Document> documents = GetDocuments();
                // An account with no documents fails with a message.
                if (documents.Entries.Count<Document>() == 0)
                {
                    errorMessage = "No documents were found";
                    return false;
                }
                foreach (Document doc in documents.Entries)
                {
                    // The match is a case-sensitive substring test, and every matching document is
                    // downloaded. When localName is given, all matches write to that one path, so
                    // the last one downloaded is the file left there.
                    if (doc.Title.Contains(fileName))
                    {
                        string localPath = "";
                        if (localName.Length > 0)
                        {
                            localPath = Path.Combine(localDirectory, localName);
                        }
                        else
                        {
                            // Without localName, the document title becomes the file name, kept
                            // inside localDirectory by GetPathInDirectory.
                            localPath = GetPathInDirectory(localDirectory, doc.Title);
                        }
                        Trace.WriteLine("Retrieving: " + doc.Title);
                        Stream responseStream = null;
                        // Downloads reuse the upload retry count: 25 attempts by default, with no
                        // wait between them. A dot goes to the console for each failed attempt.
                        int triesLeft = numberRetriesOnDocumentUpload;
                        while (triesLeft > 0)
                        {
                            try
                            {
                                responseStream = this._request.Download(doc, Document.DownloadType.original);
                                Trace.WriteLine("Success:" + doc.Title);
                                triesLeft = 0;
                            }
                            catch (Exception ex)
                            {
                                --triesLeft;
                                if (triesLeft <= 0)
                                {
                                    Trace.WriteLine("");
                                    errorMessage = "Unable to download document: " + doc.Title;
                                    com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                                    return false;
                                }
                                Console.Write(".");
                            }
                        }
                        // Both streams are closed when the copy ends or a read throws.
                        using (responseStream)
                        using (FileStream fileStream = new FileStream(localPath, FileMode.Create))
                        {
                            // The loop copies 2048 bytes at a time. The final Read returns 0, the
                            // Write of zero bytes adds nothing, and the loop ends.
                            int count = 2048;
                            byte[] buffer = new byte[count];
                            int bytesRead;
                            do
                            {
                                bytesRead = responseStream.Read(buffer, 0, count);
                                fileStream.Write(buffer, 0, bytesRead);
                            }
                            while (bytesRead > 0);
                            fileStream.Flush();
                            fileStream.Close();
                        }
                        retrieved = true;
                    }
                }
                // True when at least one title matched. If none matched, the result is false with
                // an empty errorMessage.
                return retrieved;
            }
            catch (Exception ex)
            {
                com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                errorMessage = "Unable to Retrieve file, please see log for more info.";
                return false;
            }
        }

        /// <summary>
        /// Works with the multipartID docs, finds all the various sefgments that make up that document and reconstructs the file to the File Location
        /// mirrors what the fileTransfer codebase would do.
        /// </summary>
        /// <param name="multiPartID">ID of the file that we are searching for</param>
        /// <param name="localDirectory">The Ending Directory that files are joined too once everything is completed.</param>
        /// <returns></returns>
        public bool RetrieveFile(string multiPartID, string localDirectory, string localName,bool overWrite, string encryptionKey,out string errorMessage)
        {
            errorMessage = "";
            if (!Directory.Exists(localDirectory))
            {
                errorMessage = string.Format("Local Directory {0} does not exist", localDirectory);
                return false;
            }
            try
            {
                Google.GData.Client.Feed<Document> documents = GetDocuments();
                if (documents.Entries.Count<Document>() == 0)
                {
                    errorMessage = "No documents were found";
                    return false;
                }
                foreach (Document doc in documents.Entries)
                {
                    // Every document whose title contains the ID is downloaded into the ZipHelper
                    // temp path, including the parts and the description file of that set.
                    if (doc.Title.Contains(multiPartID))
                    {
                        string partPath = "";
                        partPath = GetPathInDirectory(ZipHelper.GetTempPath(), doc.Title);
                        // As in RetrieveFiles, a title with no extension gets ".txt", the
                        // extension the join looks the parts up with.
                        if (new FileInfo(partPath).Extension.Length == 0)
                        {
                            partPath += ".txt";
                        }
                        Trace.WriteLine("Retrieving: " + doc.Title);
                        Stream responseStream = null;
                        int triesLeft = numberRetriesOnDocumentUpload;
                        while (triesLeft > 0)
                        {
                            try
                            {
                                responseStream = this._request.Download(doc, Document.DownloadType.original);
                                Trace.WriteLine("Success:" + doc.Title);
                                triesLeft = 0;
                            }
                            catch (Exception ex)
                            {
                                --triesLeft;
                                if (triesLeft <= 0)
                                {
                                    Trace.WriteLine("");
                                    errorMessage = "Unable to download document: " + doc.Title;
                                    com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                                    return false;
                                }
                                Console.Write(".");
                            }
                        }
                        using (responseStream)
                        using (FileStream fileStream = new FileStream(partPath, FileMode.Create))
                        {
                            int count = 2048;
                            byte[] buffer = new byte[count];
                            int bytesRead;
                            do
                            {
                                bytesRead = responseStream.Read(buffer, 0, count);
                                fileStream.Write(buffer, 0, bytesRead);
                            }
                            while (bytesRead > 0);
                            fileStream.Flush();
                            fileStream.Close();
                        }
                    }
                }
                string[] missingParts = null;
                // FileTransfer.AreAllPartsPresent decides from the ID whether the set is complete.
                // The message lists the missing names, separated by commas; missing "x" and "y"
                // give "...Missing:x, y".
                if (!FileTransfer.AreAllPartsPresent(multiPartID, out missingParts, false))
                {
                    errorMessage = string.Format("All Parts are not present '{0}' -  Missing:", multiPartID);
                    int ctr = 0;
                    foreach (string missingPart in missingParts)
                    {
                        if (ctr != 0)
                            errorMessage += ", ";
                        errorMessage += missingPart;
                        ++ctr;
                    }
                    return false;
                }

                List<KeyValuePair<string, string>> finalFiles = new List<KeyValuePair<string, string>>();
                errorMessage = "";
                // The message is cleared first, so any text left by the join means failure. Part
                // files are deleted once the join has used them.
                JoinFilesFromBase64StringParts(ZipHelper.GetTempPath(), multiPartID, true, out finalFiles, encryptionKey, out errorMessage);
                if(errorMessage.Length > 0)
                { return false; }

                foreach (KeyValuePair<string, string> file in finalFiles)
                {
                    string sFile = "";
                    // A null or empty name falls back to the document's own name.
                    if (localName != null && localName.Length > 0)
                    {
                        sFile = Path.Combine(localDirectory, localName);
                    }
                    else
                    {
                        sFile = GetPathInDirectory(localDirectory, file.Value);
                    }
                    // The method stops at the first existing file when overWrite is false. Files
                    // copied before it stay in place.
                    if (File.Exists(sFile))
                    {
                        if (overWrite)
                        {
                            File.Copy(file.Key, sFile, true);
                            continue;
                        }
                        errorMessage = string.Format("File '{0}' already exists, did not overwrite", sFile);
                        return false;
                    }
                    File.Copy(file.Key, sFile, true);
                }

                return true;
            }
            catch (Exception ex)
            {
                com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                errorMessage = "Unable to Retrieve file, please see log for more info.";
                return false;
            }
        }

        /// <summary>
        /// Works with the multiPartID attribute, finds a file for each part it needs, and then reconstructs the file in the
        /// localCacheDirectory.
        /// </summary>
        /// <param name="googleFolder">Folder on Google Docs</param>
        /// <param name="multiPartID">Attachment ID</param>
        /// <param name="localCacheDirectory">Temp Directory on local</param>
        /// <param name="localDirectory">Attachment Directory</param>
        /// <param name="errorMessage">Any errors that were thrown</param>
        /// <returns>Success of the Process</returns>
        public bool RetrieveFiles(string googleFolder,string multiPartID, string localCacheDirectory, string localDirectory,string localName,bool overWrite,out List<KeyValuePair<string, string>> finalFiles, string encryptionKey, out string errorMessage)
        {
            errorMessage = "";
            finalFiles = new List<KeyValuePair<string, string>>();
            if (!Directory.Exists(localDirectory))
            {
                errorMessage = string.Format("Local Directory {0} does not exist", localDirectory);
                return false;
            }
            try
            {
                List<string> mpids = new List<string>();
                Document [] folders = null;
                // A non-empty folder name has to match a folder title, ignoring case, or the
                // method fails before any download.
                if(googleFolder.Length > 0)
                {
                      folders = this.FindFolder(googleFolder);
                      if (folders.Length == 0)
                      {
                          errorMessage = string.Format("Folder '{0}' not found.", googleFolder);
                          return false;
                      }
                }
                Document[] docs = null;
                if(googleFolder.Length == 0)
                {
                    // Without a folder, every document whose title contains multiPartID is
                    // fetched. With a folder, every document in the first folder of that name is
                    // fetched and multiPartID is not used.
                    docs = this.FindDocument(multiPartID +"*");
                }
                else
                {
                    //First, find all the Document parts.
                    docs = this.GetDocuments(folders[0]);
                }

                int ctr = 0;
                //Retrieve the Documents locally
                foreach (Document document in docs)
                {
                    // Titles that split at '_' into exactly four pieces count as parts.
                    // "ab12_Part_1_3.txt" gives "ab12", "Part", "1" and "3.txt", so "ab12" is
                    // recorded once however many parts share it. The description file
                    // "ab12_AttachmentInfo.txt" splits into two, so it is downloaded but adds no
                    // ID. An ID that itself contains '_' splits differently, and its set is not
                    // joined.
                    string[] parts = document.Title.Split('_');
                    if(parts.Length == 4)
                    {
                        if (!mpids.Contains(parts[0]))
                        {
                            mpids.Add(parts[0]);
                        }
                    }


                    string partPath = "";
                    // An empty cache directory sends the downloads to the ZipHelper temp path.
                    // Each title is checked to stay inside the chosen folder.
                    if(localCacheDirectory.Length == 0)
                    {
                        partPath = GetPathInDirectory(ZipHelper.GetTempPath(), document.Title);
                    }
                    else
                    {
                        partPath = GetPathInDirectory(localCacheDirectory, document.Title);
                    }
                    Trace.WriteLine("Retrieving: " + document.Title);
                    Stream responseStream = null;
                    int triesLeft = this.numberRetriesOnDocumentUpload;
                    while (triesLeft > 0)
                    {
                        try
                        {
                            responseStream = this._request.Download(document, Document.DownloadType.original);
                            Trace.WriteLine("Success:" + document.Title);
                            triesLeft = 0;
                        }
                        catch (Exception ex)
                        {
                            --triesLeft;
                            if (triesLeft <= 0)
                            {
                                Trace.WriteLine("");
                                errorMessage = "Unable to download document: " + document.Title;
                                com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                                return false;
                            }
                            Console.Write(".");
                        }
                    }
                    // A title with no extension gets ".txt" before the file is created, because
                    // the join looks parts up by that extension.
                    FileInfo info = new FileInfo(partPath);
                    if(info.Extension.Length == 0)
                    {
                        partPath += ".txt";
                    }
                    using (responseStream)
                    using (FileStream fileStream = new FileStream(partPath, FileMode.Create))
                    {
                        int count = 2048;
                        byte[] buffer = new byte[count];
                        int bytesRead;
                        do
                        {
                            bytesRead = responseStream.Read(buffer, 0, count);
                            fileStream.Write(buffer, 0, bytesRead);
                        }
                        while (bytesRead > 0);
                        fileStream.Flush();
                        fileStream.Close();
                    }

                    // Progress counts documents, not bytes. After 3 of 8 downloads, 3/8 = 0.375
                    // gives 37, since the cast drops the fraction.
                    ctr++;
                    if (this.CloudProgressEvent != null)
                    {
                        float percent = (float)ctr / (float)docs.Length;
                        int prog = (int)(percent *100);
                        this.CloudProgressEvent(com.torratia.fileuploaddownload.common.FileTransferModeType.Download, prog);
                    }
                }

                // Each multipart ID is joined on its own. finalFiles is replaced for each ID, so
                // when a folder holds two sets it ends with only the files of the second.
                foreach (string mpid in mpids)
                {
                    //Create the Local File
                    List<KeyValuePair<string, string>> finalFilesTemp = new List<KeyValuePair<string, string>>();
                    errorMessage = "";
                    // The join reads from the folder the downloads above went to: the temp path
                    // when localCacheDirectory is empty.
                    JoinFilesFromBase64StringParts(localCacheDirectory.Length == 0 ? ZipHelper.GetTempPath() : localCacheDirectory,mpid,true,out finalFilesTemp, encryptionKey, out errorMessage);
                    if(errorMessage.Length > 0)
                    { return false; }

                    finalFiles = finalFilesTemp;

                    // The paths are compared as strings. When they are equal, nothing is copied,
                    // and finalFiles holds the temporary .dat paths the join produced.
                    if (localCacheDirectory != localDirectory)
                    {
                        foreach (KeyValuePair<string, string> file in finalFilesTemp)
                        {

                            string sFile = "";
                            if (localName != null &&localName.Length > 0)
                            {
                                sFile = Path.Combine(localDirectory, localName);
                            }
                            else
                            {
                                sFile = GetPathInDirectory(localDirectory, file.Value);
                            }
                            if (File.Exists(sFile))
                            {
                                if (overWrite)
                                {
                                    File.Copy(file.Key, sFile, overWrite);
                                }
                                else
                                {
                                    errorMessage = string.Format("File '{0}' already exists, did not overwrite", sFile);
                                    return false;
                                }
                            }
                            else
                            {
                                File.Copy(file.Key, sFile, true);
                            }
                        }
                    }
                }


                return true;
            }
            catch(Exception ex)
            {
                com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                errorMessage = "Unable to retrieve files, please see log for more info";
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the original files of one multipart set from the folder that holds its
        /// downloaded parts. The steps are: read the description file, concatenate the parts in
        /// order, decode from base64, decrypt when a key is given, unzip, and cut the result into
        /// files by the recorded lengths. On success, files maps each extracted temporary path to
        /// its original name. On failure, errorMessage describes the failure and the result is
        /// false.
        /// </summary>
        public bool JoinFilesFromBase64StringParts(string filePath, string guid, bool deletePartFiles,out List<KeyValuePair<string,string>> files, string encryptionKey,out string errorMessage)
        {
            errorMessage = "";
            files = new List<KeyValuePair<string, string>>();
            try
            {
                // The description file is expected in filePath under the name it is written with,
                // "<guid>_AttachmentInfo.txt". If it is missing, the method returns false with a
                // message, before anything is joined.
                string infoFileName = guid + "_AttachmentInfo.txt";
                if (!File.Exists(Path.Combine(filePath, infoFileName)))
                {
                    errorMessage = string.Format("Attachment File not found:{0}-exiting method", infoFileName);
                    com.torratia.logginghandler.Logger.Write(errorMessage, com.torratia.logginghandler.Categories.CACHE_CATEGORY, 0, 0, TraceEventType.Information);
                    return false;
                }
                    XmlDocument xmlDocument = new XmlDocument();
                    // With no resolver, LoadXml fetches no external DTDs or entities.
                    xmlDocument.XmlResolver = null;
                    string base64Info = File.ReadAllText(Path.Combine(filePath, infoFileName));

                    byte[] data = Convert.FromBase64String(base64Info);

                    UTF8Encoding utf = new UTF8Encoding();
                    string xml = utf.GetString(data);
                    // The removals undo quoted-printable soft line breaks ("=\r\n") and encoded
                    // equals signs ("=3D"), in case the description passed through such an
                    // encoding.
                    xmlDocument.LoadXml(xml.Replace("=\r\n", "").Replace("=3D", "="));

                    XmlNode attachmentParts = xmlDocument.SelectSingleNode("//attachmentparts");
                    XmlNode attachments = xmlDocument.SelectSingleNode("//attachments");

                    // Both node lists are needed: the parts give the join order and the
                    // attachments give the slice lengths.
                    if (attachmentParts == null || attachments == null)
                    {
                        errorMessage = string.Format("Attachment data not found in AttachmentInfo file: {0}", Path.Combine(filePath, infoFileName));
                        com.torratia.logginghandler.Logger.Write(errorMessage, TraceEventType.Error);
                        return false;
                    }
                    // The count of part nodes sets how many parts are read. Part numbering starts
                    // at 1, as in the names from SplitFilesToBase64String.
                    int count = attachmentParts.ChildNodes.Count;
                    // Any earlier file at this name is removed before the parts are joined into
                    // it.
                    string newFile = ZipHelper.GetTempFileName(guid,".tot");

                    if(File.Exists(newFile))
                    {
                        File.Delete(newFile);
                    }
                    
                    for (int i = 1; i <= count; i++)
                    {
                        string attFilePath = com.torratia.filetransfer.FileTransfer.GetAttachmentPartFilePath(attachmentParts, i, filePath);
                        // The helper's message is returned as it stands, and no later cleanup
                        // runs.
                        if (!com.torratia.emaillibrary.ZipHelper.ConcatenateTextFiles(newFile, attFilePath, out errorMessage))
                        {
                            return false;
                        }
                    }
                    // Part files are removed, when asked, only after every part has been appended. A failed
                    // concatenation above leaves them on disk, so the join can run again.
                    for (int i = 1; i <= count; i++)
                    {
                        string attFilePath = com.torratia.filetransfer.FileTransfer.GetAttachmentPartFilePath(attachmentParts, i, filePath);
                        try
                        {
                            if (deletePartFiles) File.Delete(attFilePath);
                        }
                        catch
                        {
 
                        }
                    }

                    //Delete the Attachment Info file
                    try
                    {
                        // From here on, a failure returns false with the description file already
                        // removed, so a second call stops at the missing-file check.
                        File.Delete(Path.Combine(filePath, infoFileName));
                    }
                    catch
                    { }

                    string outFile = "";
                    // The decoded output path comes back in outFile. The concatenated base64 text
                    // is removed on success and on failure alike.
                    if (!ZipHelper.FromBase64File(newFile, out outFile,out errorMessage))
                    {
                        try
                        {
                            File.Delete(newFile);
                        }
                        catch
                        { }

                        return false;
                    }
                    try
                    {
                        File.Delete(newFile);
                    }
                    catch
                    { }

                    // The decrypted output reuses the name of the concatenation file, which was
                    // deleted above. Without a key the decoded file itself is the zip, so the
                    // unzip step below reads newFile in both cases.
                    if (encryptionKey.Length == 0)
                    {
                        newFile = outFile;
                    }
                    else
                    {
                        // The decrypted zip is written to newFile and the undecrypted file is
                        // removed either way.
                        if (!EncryptionHelper.DecryptFile(outFile, newFile, encryptionKey, out errorMessage))
                        {
                            try
                            {
                                File.Delete(outFile);
                            }
                            catch
                            { }
                            return false;
                        }
                        try
                        {
                            File.Delete(outFile);
                        }
                        catch
                        { }
                    }

                    string realFile = "";
                    // realFile receives the path of the unzipped content: the concatenated
                    // originals as one stream.
                    if (!ZipHelper.UnZipFile("", newFile, false, out realFile, out errorMessage))
                    {
                        com.torratia.logginghandler.Logger.Write(errorMessage, new string[2]
                        {
                      com.torratia.logginghandler.Categories.CACHE_CATEGORY,
                      com.torratia.logginghandler.Categories.EXCEPTION_CATEGORY
                        }, 0, 0, TraceEventType.Error);
                        //Delete the Unzipped File
                        try
                        {
                            File.Delete(newFile);
                        }
                        catch
                        { }
                        return false;
                    }
                    //Delete the Zipped File
                    try
                    {
                        File.Delete(newFile);
                    }
                    catch
                    { }

                    // Files are cut in description order at running offsets. For "a.txt" of 100
                    // bytes and "b.txt" of 250, "a.txt" is bytes 0 to 99 and "b.txt" starts at 100
                    // with 250 bytes.
                    int startIndex = 0;
                    foreach (XmlNode node in attachments)
                    {
                        string name = node.Attributes["name"].Value;
                        // A recorded length above Int32.MaxValue makes Convert.ToInt32 throw, and
                        // the outer catch turns that into the generic join message.
                        int length = Convert.ToInt32(node.Attributes["contentlength"].Value);
                        string extractedFile = ZipHelper.GetTempFileName(".dat");

                        if (!ZipHelper.CopyFilePartFromFile(extractedFile, realFile, startIndex, length, out errorMessage))
                        {
                            com.torratia.logginghandler.Logger.Write(errorMessage, TraceEventType.Error);
                            return false;
                        }
                        startIndex += length;
                        files.Add(new KeyValuePair<string, string>(extractedFile, name));
                    }
                    try
                    {
                        File.Delete(realFile);
                    }
                    catch
                    {
                    }

                    //Delete the Real File
                    try
                    {
                        File.Delete(realFile);
                        
                    }
                    catch
                    { }

                    if (deletePartFiles)
                    {
                       // Also asks FileTransfer to remove the parts stored under this guid.
                       com.torratia.filetransfer.FileTransfer.DeleteAttachmentParts(guid);
                    }

                    return true;
                
            }
            catch (Exception ex)
            {
                // Any other exception is logged under the exception category, and the caller
                // receives the generic message.
                com.torratia.logginghandler.Logger.Write(ex.ToString(), com.torratia.logginghandler.Categories.EXCEPTION_CATEGORY, 0, 0, TraceEventType.Error);
                errorMessage = "Error while Joining File Parts, please see log for more info";
                return false;
            }
        }

        public bool UploadFileParts(string[] files, string parentFolder, long maxFilePartSize, ref string multiPartID, string encryptionKey, out List<KeyValuePair<string, string>> aclList, out string[] errorMessages)
        {
            errorMessages = null;
            AttachmentFilePathObject[] attPaths = null;
            // An empty ID is replaced by a new GUID in "N" format (32 hex digits with no
            // separators) and handed back through the ref argument, so the caller learns the ID
            // the parts are named with.
            if (multiPartID.Length == 0)
            {
                multiPartID = Guid.NewGuid().ToString("N");
            }
            List<string> responseErrors = new List<string>();
            aclList = new List<KeyValuePair<string, string>>();
            try
            {
                string dirName = multiPartID;
                // A single file gets a folder named after the file. Several files get a folder
                // named after the ID.
                if (files.Length == 1)
                {
                    FileInfo info = new FileInfo(files[0]);
                    dirName = info.Name;
                }
                if (parentFolder != null)
                {
                    // The new folder goes under the first folder titled parentFolder. If there is
                    // no such folder, indexing the empty array throws, and the outer catch returns
                    // the generic error.
                    CreateFolder(dirName, FindFolder(parentFolder)[0]);
                }
                else
                {
                    CreateFolder(dirName, "");
                }

                // When splitting fails, attPaths stays null, the foreach below throws
                // NullReferenceException, and the method returns false through the outer catch.
                SplitFilesToBase64String(files, maxFilePartSize, out attPaths, multiPartID, encryptionKey);
                string acl = "";
                int ctr = 0;
                foreach (AttachmentFilePathObject file in attPaths)
                {
                    string errorMessage = "";
                    // Each part goes into the folder named dirName. UploadFile looks that folder
                    // up by title.
                    if (!UploadFile(file.FilePath, file.FileName, dirName, out acl, out errorMessage))
                    {
                        responseErrors.Add(errorMessage);
                        if (UploadFileExceptionEvent != null)
                        {
                            this.UploadFileExceptionEvent(this, file.FilePath, new Exception(errorMessage));
                        }
                    }
                    else
                    {
                        // Each successful part is paired with the access control list link of its
                        // uploaded document.
                        aclList.Add(new KeyValuePair<string, string>(file.FileName, acl));
                    }
                    if (this.FileProgressEvent != null)
                    {
                        float percent = (float)ctr / (float)files.Length;
                        int prog = (int)(percent * 100);
                        this.FileProgressEvent(com.torratia.fileuploaddownload.common.FileTransferModeType.Upload, prog);
                    }
                    ctr++;
                }
                errorMessages = responseErrors.ToArray();

                // The result is false when any part failed. errorMessages lists those failures.
                return responseErrors.Count == 0;
            }
            catch (Exception ex)
            {
                responseErrors.Add("Error in UploadFileParts, please see log for more info");
                com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                errorMessages = responseErrors.ToArray();
                return false;
            }
        }

        /// <summary>
        /// Uploads only files in a directory to Google Docs Server. The Directory is automatically placed in the TorraTia->cache folder.
        /// Note nothing is encoded unlike the other functions.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool UploadDirectoryFileByFile(string directory, out string errorMessage)
        {
            errorMessage = "";
            // Clearing the shared flag here means only AbortProcessing calls made during this loop
            // stop it.
            _abortProcessing = false;
            CreateFolder("TorraTia","");
            CreateFolder("cache", "TorraTia");
            // The target path is TorraTia/cache/<directory name>, created level by level from the
            // root.
            CreateFolder(new DirectoryInfo(directory).Name, "cache");
            // Only the directory's own files are sent, each unchanged and under its own file name.
            string[] files = Directory.GetFiles(directory);
            
            int ctr = 0;
            foreach (string file in files)
            {
                // The flag is checked before each file. Files already uploaded stay uploaded and
                // have already been deleted locally.
                if (_abortProcessing)
                {
                    errorMessage = "Aborted";
                    return false;
                }
                string acl = "";
                // The first failure ends the method. Files handled before it were uploaded and
                // removed from the local directory.
                if (!UploadFile(file, new FileInfo(file).Name, new DirectoryInfo(directory).Name, out acl, out errorMessage))
                {
                    com.torratia.logginghandler.Logger.Write(errorMessage, TraceEventType.Error);
                    if (UploadFileExceptionEvent != null)
                    {
                        this.UploadFileExceptionEvent(this, file, new Exception(errorMessage));
                    }
                    return false;
                }
                //Delete the File
                try
                {
                    // Each file is removed locally once its upload succeeds, so a completed run
                    // leaves the source directory without its files.
                    File.Delete(file);
                }
                catch
                {
                    //Nothing we can do, the file doesn't need to be deleted manually anyways.
                }
                if (this.CloudProgressEvent != null)
                {
                    // The percentage is taken before ctr grows, so four files report 0, 25, 50 and
                    // 75, and the closing call below sends 100.
                    float percent = (float)ctr / (float)files.Length;
                    int prog = (int)(percent * 100);
                    this.CloudProgressEvent(com.torratia.fileuploaddownload.common.FileTransferModeType.Upload, prog);
                }
                ctr++;
            }
            if (this.CloudProgressEvent != null)
            {
                
                    this.CloudProgressEvent(com.torratia.fileuploaddownload.common.FileTransferModeType.Upload, 100);
            }

            return true;
        }

        /// <summary>
        /// Runs the same split as UploadFileParts but sends nothing to the server. It moves the
        /// parts and the description file into "&lt;parentFolder&gt;/&lt;multiPartID&gt;" and
        /// returns their names. The result is true even when a directory or move error was
        /// recorded, so callers must check errorMessages. A split failure leaves attPaths null and
        /// ends in the catch with false.
        /// </summary>
        public bool SaveFileParts(string[] files, string parentFolder, long maxFilePartSize, ref string multiPartID, string encryptionKey, out string[] filePartNames, out string[] errorMessages)
        {
            errorMessages = null;

            AttachmentFilePathObject[] attPaths = null;
            if (multiPartID.Length == 0)
            {
                multiPartID = Guid.NewGuid().ToString("N");
            }
            List<string> responseErrors = new List<string>();
            filePartNames = new string[0];
            try
            {
                this.SplitFilesToBase64String(files, maxFilePartSize, out attPaths, multiPartID, encryptionKey);
                // The names include the description file, which comes last.
                filePartNames = new string[attPaths.Length];
                for (int i = 0; i < attPaths.Length; ++i)
                    filePartNames[i] = attPaths[i].FileName;

                string path = Path.Combine(parentFolder, multiPartID);
                if (!Directory.Exists(path))
                {
                    try
                    {
                        // A directory that cannot be created is recorded and the moves are still
                        // tried. Each move then records its own failure.
                        Directory.CreateDirectory(path);
                    }
                    catch(Exception ex)
                    {
                        responseErrors.Add(ex.ToString());
                    }
                }
                foreach (AttachmentFilePathObject file in attPaths)
                {
                    try
                    {

                        // File.Move throws when the destination already exists, and that case is
                        // recorded as an error like any other.
                        System.IO.File.Move(file.FilePath, Path.Combine(path, file.FileName));
                    }
                    catch(Exception ex)
                    {
                        responseErrors.Add(ex.ToString());
                    }
                }
                errorMessages = responseErrors.ToArray();
                return true;
            }
            catch (Exception ex)
            {
                responseErrors.Add("Error in UploadFileParts, please see log for more info");
                com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                errorMessages = responseErrors.ToArray();
                return false;
            }
        }

        #endregion

        #region Upload/Download Methods


        /// <summary>
        /// Uploads a single File to Google Docs Server.
        /// </summary>
        /// <param name="fileName">File You would like to Upload</param>
        /// <param name="documentName">Name of what the file will be on the Google Docs Server</param>
        /// <param name="parentFolder">Folder that you would like to are uploading too</param>
        /// <param name="accessControlList">Setting the Permissions of the file(s)</param>
        /// <param name="errorMessage">Error that was created</param>
        /// <returns></returns>
        public bool UploadFile(string fileName, string documentName, string parentFolder, out string accessControlList, out string errorMessage)
        {
            accessControlList = "";
            errorMessage = "";
            // This fails through the result, not an exception, when Login has not succeeded.
            if (LoggedIn == false)
            {
                errorMessage = "Need to be logged in to upload documents.";
                return false;
            }
            try
            {
                // An empty document name is treated as null. The folder move below then takes the
                // name from the local file.
                if ((documentName != null) && (documentName.Length == 0))
                {
                    documentName = null;
                }

                Trace.WriteLine("Uploading file: " + documentName);
                // Each upload is tried up to numberRetriesOnDocumentUpload times, 25 by default.
                // Setting triesLeft to 0 after a success ends the loop.
                int triesLeft = this.numberRetriesOnDocumentUpload;
                while (triesLeft > 0)
                {
                    try
                    {

                        // _newEntry is shared instance state holding the most recent upload.
                        // AddACLRole reads its Etag, and the lines below read its access control
                        // list link.
                        _newEntry = _service.UploadDocument(fileName, documentName);
                        Trace.WriteLine("Success:" + documentName);

                        //Allow the Event to Fire
                        if(this.UploadFileEvent != null)
                        {
                            this.UploadFileEvent(this, fileName);
                        }
                        triesLeft = 0;
                    }
                    catch (Exception ex)
                    {
                        --triesLeft;
                        if (triesLeft <= 0)
                        {
                            Trace.WriteLine("");
                            Trace.WriteLine("Error:" + documentName);
                            errorMessage = string.Format("Unable to upload document '{0}'", documentName);
                            com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);

                            //Allow the Event to Fire
                            if (this.UploadFileExceptionEvent != null)
                            {
                                this.UploadFileExceptionEvent(this, fileName, ex);
                            }

                            return false;
                        }
                        Console.Write(".");
                    }
                }

                // Parsing the link throws when it is missing or malformed, and the outer catch
                // returns a failure even though the upload itself succeeded.
                Uri uri = new Uri(_newEntry.AccessControlList);


                
                // The folder and the document are both found by title. The first folder with the
                // parent's title is the target. The document is looked up by its name without the
                // extension, so "ab12_Part_1_3.txt" is searched as "ab12_Part_1_3", and the first
                // match is moved.
                if(parentFolder != null && parentFolder.Length > 0)
                {
                    //HACK:This is a workaround for a documented google bug, Moving a document on upload
                    //doesn't ACTUALLY move the file, requires a second pass.

                        Document [] folders = this.FindFolder(parentFolder);
                        if (folders.Length > 0)
                        {
                            //Move the Document Again

                            if (documentName == null)
                            {
                                //Get it from the file
                                FileInfo info = new FileInfo(fileName);
                                documentName = info.Name;
                            }
                            FileInfo info1 = new FileInfo(documentName);


                            string name = info1.Name.Replace(info1.Extension, "");

                            Document[] doc = this.FindDocument(name);
                            if (doc.Length > 0)
                            {
                                this.MoveDocument(folders[0], doc[0]);
                            }
                        }
                }
                

                // The caller receives the link of the uploaded document's access control list.
                accessControlList = _newEntry.AccessControlList;
                return true;
            }
            catch (Exception ex)
            {
                com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                errorMessage = "Failed to Upload File, See Log for more info";
                return false;
            }

            
        }

        #endregion

        #region Folder/Document Manipulation Functions


        /// <summary>
        /// Makes sure the full path to the directory exists, will create it if it doesn't.
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public bool EnsureFullPath(string fullPath, out string errorMessage)
        {
            errorMessage = "";

            try
            {
                // The path is split on the platform's directory separator only. Empty pieces and
                // pieces holding the volume separator are skipped. On Windows, "C:\a\b" creates or
                // reuses "a" at the root, then "b" inside it.
                string[] parts = fullPath.Split(Path.DirectorySeparatorChar);

                Document lastFolder = null;

                foreach (string part in parts)
                {
                    if (!part.Contains(Path.VolumeSeparatorChar) && part.Length > 0)
                    {
                        // Each piece's parent is the folder returned for the previous piece. The
                        // first piece has a null parent, which means the root.
                        lastFolder = this.CreateFolder(part, lastFolder);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                com.torratia.logginghandler.Logger.Write(ex.ToString(), TraceEventType.Error);
                string error = "Unable to EnsureFullPath for: " + fullPath;
                System.Diagnostics.Trace.WriteLine(error);
                errorMessage = error;
                return false;
            }


        }

        /// <summary>
        /// Creates or reuses a folder at the root. Exceptions become false, with their text in
        /// LastErrorMessage.
        /// </summary>
        public bool CreateFolder(string folderName)
        {
            try
            {
                Document document = CreateFolder(folderName, "");
                return document != null ? true : false;
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                return false;
            }

        }
        /// <summary>
        /// Reuses a folder with this title whose parent matches, or creates one. An empty parent
        /// name means the root. A null name throws at the Length check. Every FolderExist and
        /// FindFolder call fetches the full folder list, so one call can list the folders several
        /// times. If no folder titled parentFolderName exists, this throws ApplicationException.
        /// </summary>
        public Document CreateFolder(string folderName, string parentFolderName)
        {
            Document loadFolder = null;
            if (LoggedIn == false)
            {
                throw new ApplicationException("Need to be logged in to create folders.");
            }
            if (FolderExist(folderName) == true)
            {
                Document[] folders = FindFolder(folderName);

                foreach (Document folder in folders)
                {
                    if (parentFolderName.Length == 0)
                    {
                        if (folder.ParentFolders.Count == 0)
                        {
                            loadFolder = folder;
                            break;
                        }
                    }
                    else
                    {
                        // ParentFolders holds the parents' links, so it is matched against the link
                        // of every folder with the parent's name.
                        if (FindFolder(parentFolderName).Any(parent => folder.ParentFolders.Contains(parent.Self)))
                        {
                            loadFolder = folder;
                            break;
                        }
                    }

                }
            }

            if (loadFolder == null)
            {
                if (parentFolderName.Length == 0)
                {
                    // A Document with no Title stands for the root in the Document overload, so
                    // the new folder stays unparented.
                    Document blankFolder = new Document();
                    loadFolder = CreateFolder(folderName, blankFolder);
                }
                else
                {
                    Document[] folders = FindFolder(parentFolderName);

                    if (folders.Length == 0)
                        throw new ApplicationException("Parent Folder not found");

                    // Creation uses the first folder with the parent's title, even though the
                    // match above accepts any folder with that title.
                    loadFolder = CreateFolder(folderName, folders[0]);
                }
            }

            return loadFolder;
        }

        /// <summary>
        /// Returns the first folder with this title under the given parent, or creates one. A new
        /// folder is created first at the root and then moved under the parent, and the moved
        /// document is returned.
        /// </summary>
        public Document CreateFolder(string folderName, Document parentFolder)
        {
            Document loadFolder = null;
            if (LoggedIn == false)
            {
                throw new ApplicationException("Need to be logged in to create folders.");
            }
            if (FolderExist(folderName) == true)
            {
                Document[] folders = FindFolder(folderName);

                foreach (Document folder in folders)
                {
                    // A null parent, or one with a null Title, stands for the root, so only
                    // folders with no parents match.
                    if (parentFolder == null || parentFolder.Title == null)
                    {
                        if (folder.ParentFolders.Count == 0)
                        {
                            loadFolder = folder;
                            break;
                        }
                    }
                    else
                    {
                        // ParentFolders holds the parents' links.
                        if (folder.ParentFolders.Contains(parentFolder.Self))
                        {
                            loadFolder = folder;
                            break;
                        }
                    }
                }
            }
            if (loadFolder == null)
            {
                // Folder operations use a new request built from the stored username and password
                // rather than _request.
                RequestSettings rs = new RequestSettings(_applicationName, _username, _password);
                DocumentsRequest dr = new DocumentsRequest(rs);

                Document newFolder = new Document();
                newFolder.Type = Document.DocumentType.Folder;
                newFolder.Title = folderName;

                Document newFolderCreated = dr.CreateDocument(newFolder);
                
                Trace.WriteLine("Created Folder: " + newFolderCreated.Title);

                if (parentFolder != null && parentFolder.Title != null)
                {
                    loadFolder = dr.MoveDocumentTo(parentFolder, newFolderCreated);
                }
                else
                {
                    loadFolder = newFolderCreated;
                }

            }
            return loadFolder;

        }



        /// <summary>
        /// Moves one document into a folder through a new request built from the stored
        /// credentials, and returns the document the service reports after the move.
        /// </summary>
        public Document MoveDocument(Document folder, Document document)
        {
            Document movedDocument = null;
            if (LoggedIn == false)
            {
                throw new ApplicationException("Need to be logged in to create folders.");
            }
            RequestSettings rs = new RequestSettings(_applicationName, _username, _password);
            DocumentsRequest dr = new DocumentsRequest(rs);

            movedDocument = dr.MoveDocumentTo(folder, document);
            Trace.WriteLine(string.Format("'{0}' moved to folder '{1}'",document.Title,folder.Title));
            return movedDocument;
        }

        /// <summary>
        /// Deletes the given folder through a new request built from the stored credentials.
        /// Failures are not caught here.
        /// </summary>
        public void DeleteFolder(Document folder)
        {
            if (LoggedIn == false)
            {
                throw new ApplicationException("Need to be logged in to delete folders.");
            }
            RequestSettings rs = new RequestSettings(_applicationName, _username, _password);
            DocumentsRequest dr = new DocumentsRequest(rs);
            Trace.WriteLine("Deleting: " + folder.Title);
            dr.Delete<Document>(folder);
        }

        /// <summary>
        /// Each call fetches the document feed through a new request built from the stored
        /// credentials. The feed's entries are read by FindDocument, DeleteAllDocuments and both
        /// RetrieveFile overloads.
        /// </summary>
        public Feed<Document> GetDocuments()
        {
            Feed<Document> feed = null;
            if (LoggedIn == false)
            {
                throw new ApplicationException("Need to be logged in to get documents.");
            }
            RequestSettings rs = new RequestSettings(_applicationName, _username, _password);
            DocumentsRequest dr = new DocumentsRequest(rs);
            feed = dr.GetDocuments();
            return feed;
        }

        /// <summary>
        /// Fetches the folder feed the same way. FindFolder, FolderExist and DeleteAllFolders all
        /// rely on it.
        /// </summary>
        public Feed<Document> GetFolders()
        {
            Feed<Document> feed = null;
            if (LoggedIn == false)
            {
                throw new ApplicationException("Need to be logged in to get folders.");
            }
            RequestSettings rs = new RequestSettings(_applicationName, _username, _password);
            DocumentsRequest dr = new DocumentsRequest(rs);
            feed = dr.GetFolders();
            return feed;
        }

        /// <summary>
        /// Returns the contents of one folder as an array, fetched through a new request.
        /// </summary>
        public Document[] GetDocuments(Document folder)
        {
            Feed<Document> feed = null;
            if (LoggedIn == false)
            {
                throw new ApplicationException("Need to be logged in to get documents in folders.");
            }
            RequestSettings rs = new RequestSettings(_applicationName, _username, _password);
            DocumentsRequest dr = new DocumentsRequest(rs);
            feed = dr.GetFolderContent(folder);
            return feed.Entries.ToArray();
        }

        /// <summary>
        /// Merges the contents of every folder with this title, ignoring case. No such folder gives
        /// an empty array.
        /// </summary>
        public Document[] GetDocuments(string folderName)
        {
            List<Document> docs = new List<Document>();

            Document[] folders = FindFolder(folderName);

            foreach (Document folder in folders)
            {
                Document[] fileFolder = GetDocuments(folder);

                foreach (Document file in fileFolder)
                {
                    docs.Add(file);
                }
            }

            return docs.ToArray();
        }

        public bool FolderExist(string folderName)
        {
            // Fetches the full folder list on each call.
            Document[] folders = FindFolder(folderName);
            if (folders.Length > 0)
            {
                return true;
            }
            return false;
        }

        public Document[] FindFolder(string folderName)
        {
            List<Document> foundFolders = new List<Document>();
            Feed<Document> folders = GetFolders();
            foreach (Document folder in folders.Entries)
            {
                // The title must match exactly, ignoring case. No match gives an empty array, and
                // duplicate titles all appear.
                if (string.Compare(folder.Title, folderName, true) == 0)
                {
                    foundFolders.Add(folder);
                }
            }
            return foundFolders.ToArray();
        }

        public Document[] FindDocument(string documentName)
        {
            List<Document> foundDocuments = new List<Document>();
            Feed<Document> documents = GetDocuments();
            foreach (Document document in documents.Entries)
            {
                // A star anywhere turns on substring matching: every star is removed and the rest
                // must appear in the title, with case significant. "ab*" matches any title
                // containing "ab", and "*" alone leaves an empty string, which every title
                // contains. Without a star, the title must match exactly, ignoring case.
                if (documentName.Contains("*"))
                {
                    string newDocName = documentName.Replace("*", "");
                    if(document.Title.Contains(newDocName))
                    {
                        foundDocuments.Add(document);
                    }
                }
                else if (string.Compare(document.Title, documentName, true) == 0)
                {
                    foundDocuments.Add(document);
                }
            }
            return foundDocuments.ToArray();
        }
        #endregion

       

        /// <summary>
        /// Returns the titles FindDocument finds for fileName, so the same star rules apply. No
        /// match is still a success with an empty array. Errors return the full exception text.
        /// </summary>
        public bool GetFilesMatchingName(string fileName,out string []filesFound, out string errorMessage)
        {
            errorMessage = "";
            filesFound = new string[0];
            try
            {
                Document[] documents = this.FindDocument(fileName);
                filesFound = new string[documents.Length];

                int ctr = 0;
                foreach (Document document in documents)
                {
                    filesFound[ctr] = document.Title;
                    ctr++;
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.ToString();
                return false;
            }
        }
        /// <summary>
        /// Returns the titles of the documents in every folder with this title. No such folder
        /// gives an empty array and true. Errors return the full exception text.
        /// </summary>
        public bool GetFilesInDirectory(string directory, out string[] filesFound, out string errorMessage)
        {
            errorMessage = "";
            filesFound = new string[0];
            try
            {
                Document[] documents = this.GetDocuments(directory);
                filesFound = new string[documents.Length];

                int ctr = 0;
                foreach (Document document in documents)
                {
                    filesFound[ctr] = document.Title;
                    ctr++;
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.ToString();
                return false;
            }
        }
        #endregion

    }
}
