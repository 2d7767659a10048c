/*
 * Decides whether a sender's e-mail address may perform a file-transfer request on a folder, using
 * a typed dataset held in one static field and saved as three XML files under the roaming
 * application-data folder. FileTransferData loads that dataset on first use, and LoadData rebuilds
 * it from disk. Address rows are matched by account and address, their directory rows by folder
 * containment, and the permission rows under a matching directory by enum value.
 * CreateDefaultPermissions and DeleteEmailAddresses change the cached dataset and write it back.
 * ResetData deletes the files but leaves the cached copy in memory.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using com.torratia.filetransfer.custom.data;
using com.torratia.logginghandler;
using static com.torratia.emaillistener.Licensing;

namespace com.torratia.filetransfer
{
    /// <summary>
    /// Static permission store and checker; every member shares the cached dataset in sData.
    /// </summary>
    public class Permissions
    {
        /// <summary>
        /// Permission codes stored as Permission.ID and EmailAddressPermissions.PermissionID. File
        /// codes run from 0 to 5 and directory codes from 10 to 15, so the two ranges do not
        /// overlap.
        /// </summary>
        public enum TransferPermissionType
        {
            File_Retrieve = 0,
            File_Post = 1,
            File_Delete = 2,
            File_Rename = 3,
            File_Copy = 4,
            File_Find = 5,
            Dir_Retrieve = 10,
            Dir_Post = 11,
            Dir_Delete = 12,
            Dir_Rename = 13,
            Dir_Copy = 14,
            Dir_Create = 15
        }

        /// <summary>
        /// Root settings folder under roaming application data; the three file paths below are
        /// built on it.
        /// </summary>
        static string sSettingsFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\TorraTia.com";
        /// <summary>
        /// Permission catalog file, written by LoadData the first time it runs and no catalog file
        /// exists yet.
        /// </summary>
        public static string PermissionOptions = System.IO.Path.Combine(sSettingsFolderPath, @"FileTransferPermissionsOptions.xml");
        /// <summary>
        /// Address file, holding the e-mail address rows written together with their child tables.
        /// </summary>
        public static string FileTransferPermissions = System.IO.Path.Combine(sSettingsFolderPath, @"FileTransferPermissions.dat");
        /// <summary>
        /// Settings file holding the single settings row, which carries the encryption key and the
        /// retrieval flag.
        /// </summary>
        public static string FileTransferSettings = System.IO.Path.Combine(sSettingsFolderPath, @"FileTransferSettings.dat");
        /// <summary>
        /// Cached dataset shared by all members; LoadData replaces it with a new instance, so
        /// references taken earlier go stale.
        /// </summary>
        private static PropertyData sData = new PropertyData();


        /// <summary>
        /// Finds the home folder for a sender. Matching rows are walked in table order and the
        /// first directory row that decides wins. An "ALL" directory row yields the user's Personal
        /// folder, and otherwise the first row flagged IsHome yields its own path. An empty string
        /// means there is no match.
        /// </summary>
        public static string GetHomeDirectory(string fromEmailAddress, int accountRowID)
        {
            try
            {
                // The matches include any wildcard address rows, so an "ALL" address row can
                // supply the home folder.
                PropertyData.EmailAddressRow[] aemailAddresses = FindEmailAddressRows(fromEmailAddress, accountRowID);
                if (aemailAddresses.Length == 0)
                    return "";

                foreach (PropertyData.EmailAddressRow emailAddressRow in aemailAddresses)
                {
                    PropertyData.DirectoriesRow[] directoryRows = (PropertyData.DirectoriesRow[])emailAddressRow.GetChildRows("EmailAddress_Directories");
                    foreach (PropertyData.DirectoriesRow directoriesRow in directoryRows)
                    {
                        // The "ALL" check comes before the IsHome check on the same row, so an
                        // "ALL" row never returns its literal text.
                        if (string.Compare(directoriesRow.Directory, "ALL", true) == 0)
                            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                        if (directoriesRow.IsHome)
                            return directoriesRow.Directory;
                    }
                }
                return "";
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Maps a request verb, and for some verbs the file-or-directory kind, to the permission
        /// code it needs. Returns true as soon as any matching address row grants that code for the
        /// folder. An unlicensed state, no matching address, or an unknown verb gives false.
        /// </summary>
        public static bool HavePermission(string requestType, FileDirectoryType fileDirectoryType, string fromEmailAddress, int emailAccountID, string directory, LicenseStateEnum licenseState)
        {
            try
            {
                // The licence gate runs before any data lookup, so no rows are read for unlicensed
                // callers.
                if (licenseState == LicenseStateEnum.Unlicensed)
                    return false;

                PropertyData.EmailAddressRow[] aemailAddresses = FindEmailAddressRows(fromEmailAddress, emailAccountID);
                if (aemailAddresses.Length == 0)
                    return false;

                foreach (PropertyData.EmailAddressRow emailAddressRow in aemailAddresses)
                {
                    // The verb is matched without regard to case. Because a matching branch
                    // returns at once, the loop only goes on to the next address row when the
                    // current one has no grant.
                    switch (requestType.ToLower())
                    {
                        // An encryption-key request needs no folder permission, only a matching
                        // address row.
                        case "encryptionkey":
                            return true;
                        case "dir":
                            if (HasDirectoryPermission(emailAddressRow, TransferPermissionType.Dir_Retrieve, directory))
                                return true;
                            break;
                        // Drive listing reuses the directory-retrieve permission, the same code as
                        // "dir".
                        case "drive":
                            if (HasDirectoryPermission(emailAddressRow, TransferPermissionType.Dir_Retrieve, directory))
                                return true;
                            break;
                        case "find":
                            if (HasDirectoryPermission(emailAddressRow, TransferPermissionType.File_Find, directory))
                                return true;
                            break;
                        case "delete":
                            if (HasDirectoryPermission(emailAddressRow, fileDirectoryType == FileDirectoryType.File ? TransferPermissionType.File_Delete : TransferPermissionType.Dir_Delete, directory))
                                return true;
                            break;
                        case "mkdir":
                            if (HasDirectoryPermission(emailAddressRow, TransferPermissionType.Dir_Create, directory))
                                return true;
                            break;
                        case "rename":
                            if (HasDirectoryPermission(emailAddressRow, fileDirectoryType == FileDirectoryType.File ? TransferPermissionType.File_Rename : TransferPermissionType.Dir_Rename, directory))
                                return true;
                            break;
                        // rmdir always checks Dir_Delete and ignores fileDirectoryType, unlike
                        // "delete", which chooses by kind.
                        case "rmdir":
                            if (HasDirectoryPermission(emailAddressRow, TransferPermissionType.Dir_Delete, directory))
                                return true;
                            break;
                        case "copy":
                            if (HasDirectoryPermission(emailAddressRow, fileDirectoryType == FileDirectoryType.File ? TransferPermissionType.File_Copy : TransferPermissionType.Dir_Copy, directory))
                                return true;
                            break;
                        // Move is checked against the copy codes, which matches the "Copy/Move"
                        // description in the permission catalog.
                        case "move":
                            if (HasDirectoryPermission(emailAddressRow, fileDirectoryType == FileDirectoryType.File ? TransferPermissionType.File_Copy : TransferPermissionType.Dir_Copy, directory))
                                return true;
                            break;
                        // "put" and "send" share the post codes.
                        case "put":
                        case "send":
                            if (HasDirectoryPermission(emailAddressRow, fileDirectoryType == FileDirectoryType.File ? TransferPermissionType.File_Post : TransferPermissionType.Dir_Post, directory))
                                return true;
                            break;
                        case "get":
                            if (HasDirectoryPermission(emailAddressRow, fileDirectoryType == FileDirectoryType.File ? TransferPermissionType.File_Retrieve : TransferPermissionType.Dir_Retrieve, directory))
                                return true;
                            break;
                    }
                }
                return false;
            }
            catch (Exception err)
            {
                throw err;
            }
        }


        /// <summary>
        /// Scans the directory rows under one address and grants the request if a directory row
        /// that is "ALL" or that contains the folder holds a permission row with the wanted code.
        /// Any exception is logged and treated as a denial.
        /// </summary>
        static bool HasDirectoryPermission(PropertyData.EmailAddressRow emailAddressRow, TransferPermissionType transferPermissionType, string requestFolder)
        {
            try
            {
                PropertyData.DirectoriesRow[] directoryRows = (PropertyData.DirectoriesRow[])emailAddressRow.GetChildRows("EmailAddress_Directories");
                foreach (PropertyData.DirectoriesRow directoryRow in directoryRows)
                {
                    // A trailing backslash is stripped so "C:\Data\" and "C:\Data" compare alike.
                    // After the first pass this has no further effect.
                    if (requestFolder.EndsWith("\\"))
                        requestFolder = requestFolder.Remove(requestFolder.Length - 1, 1);

                    string permittedFolder = directoryRow.Directory;
                    if (permittedFolder.EndsWith("\\"))
                        permittedFolder = permittedFolder.Remove(permittedFolder.Length - 1, 1);

                    // An "ALL" directory row matches any folder and skips the containment test.
                    if (string.Compare(permittedFolder, "ALL", true) == 0 || IsWithinFolder(requestFolder, permittedFolder))
                    {
                        DataRow[] rows = directoryRow.GetChildRows("Directories_EmailAddressPermissions");
                        foreach (DataRow childRow in rows)
                        {
                            PropertyData.EmailAddressPermissionsRow row = (PropertyData.EmailAddressPermissionsRow)childRow;
                            // The stored integer is turned back into the enum through its decimal
                            // text. For example, 12 parses to Dir_Delete and then compares equal
                            // to the requested code.
                            if ((TransferPermissionType)Enum.Parse(typeof(TransferPermissionType), row.PermissionID.ToString()) == transferPermissionType)
                                return true;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY);
            }
            return false;
        }

        /// <summary>
        /// Treats two folders as matching when they are equal, or when the request lies below the
        /// permitted folder, ignoring case after both are normalized. Appending the separator is
        /// what stops "C:\DataX" from matching "C:\Data", while "C:\Data\Reports" still does. Any
        /// failure to normalize returns false.
        /// </summary>
        private static bool IsWithinFolder(string requestFolder, string permittedFolder)
        {
            try
            {
                string request = NormalizeFolder(requestFolder);
                string permitted = NormalizeFolder(permittedFolder);
                return string.Compare(request, permitted, true) == 0 ||
                    request.StartsWith(permitted + "\\", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Turns a folder into an absolute path with no trailing separator. A bare drive such as
        /// "C:" first gets a backslash, because GetFullPath on "C:" would resolve to the current
        /// folder on that drive rather than its root. For example, "C:" becomes "C:\", the full
        /// path is "C:\", and the trim gives "C:", so permitted "C:" plus "\" makes "C:\", which
        /// then prefixes every path on the drive.
        /// </summary>
        private static string NormalizeFolder(string folder)
        {
            if (folder.EndsWith(":"))
                folder += "\\";
            return Path.GetFullPath(folder).TrimEnd('\\', '/');
        }

        /// <summary>
        /// Collects the address rows for one account whose address equals the sender, ignoring
        /// case, or is the wildcard "ALL". Reading through FileTransferData loads the dataset if it
        /// is not loaded yet. An error is logged and whatever rows were found so far are returned.
        /// </summary>
        static PropertyData.EmailAddressRow[] FindEmailAddressRows(string fromEmailAddress, int emailAccountID)
        {
            List<PropertyData.EmailAddressRow> emailAddresses = new List<PropertyData.EmailAddressRow>();
            try
            {
                foreach (PropertyData.EmailAddressRow emailAddressRow in FileTransferData.EmailAddress.Rows)
                {
                    if (emailAddressRow.EmailAccountID == emailAccountID)
                    {
                        if (string.Compare(emailAddressRow.EmailAddress, fromEmailAddress, true) == 0 ||
                            string.Compare(emailAddressRow.EmailAddress, "ALL", true) == 0)
                        {
                            emailAddresses.Add(emailAddressRow);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY);
            }
            return emailAddresses.ToArray();
        }

        /// <summary>
        /// Reloads from disk, then sets up or reuses the single settings row with a fresh key and
        /// retrieval turned off. If a default address is given, it also adds that address with an
        /// "ALL" directory granting all twelve codes, and finally writes all three files. On
        /// success data holds the new key. On failure data is null and errorMessage holds the
        /// exception message.
        /// </summary>
        public static bool CreateDefaultPermissions(int emailAccountID, string defaultEmailAddress, out object data, out string errorMessage)
        {
            try
            {
                errorMessage = "";
                LoadData();
                PropertyData.SettingsRow settingsRow;
                // LoadData adds a blank settings row when no settings file exists, so the reuse
                // branch is the usual one and the new-row branch covers an empty settings table.
                if (sData.Settings.Rows.Count == 0)
                    settingsRow = sData.Settings.NewSettingsRow();
                else
                    settingsRow = (PropertyData.SettingsRow)sData.Settings.Rows[0];

                settingsRow.BeginEdit();
                // The key is a new GUID with its hyphens removed, leaving 32 hex characters.
                settingsRow.EncryptionKey = Guid.NewGuid().ToString().Replace("-", "");
                data = settingsRow.EncryptionKey;
                settingsRow.AllowEncryptionKeyRetrieval = false;
                settingsRow.EndEdit();
                // The count is checked again because a new row is not in the table until it is
                // added. The count is still zero only when the new-row branch ran.
                if (sData.Settings.Rows.Count == 0)
                    sData.Settings.AddSettingsRow(settingsRow);

                // An empty default address creates only the settings and key, with no address or
                // directory rows.
                if (defaultEmailAddress.Length > 0)
                {
                    PropertyData.EmailAddressRow emailAddressRow = sData.EmailAddress.NewEmailAddressRow();

                    emailAddressRow.BeginEdit();
                    emailAddressRow.EmailAccountID = emailAccountID;
                    emailAddressRow.EmailAddress = defaultEmailAddress;
                    emailAddressRow.EndEdit();
                    sData.EmailAddress.AddEmailAddressRow(emailAddressRow);

                    // The ID is read after the row is added to the table and then used to link the
                    // directory row below.
                    int emailAddressID = emailAddressRow.ID;

                    PropertyData.DirectoriesRow directoriesRow;
                    directoriesRow = sData.Directories.NewDirectoriesRow();
                    directoriesRow.BeginEdit();
                    directoriesRow.EmailAddressID = emailAddressID;
                    directoriesRow.EmailAddressRow = emailAddressRow;
                    // The directory is the literal "ALL", which GetHomeDirectory and
                    // HasDirectoryPermission treat as any folder. IsHome is false because "ALL"
                    // already answers the home lookup.
                    directoriesRow.Directory = "ALL";
                    directoriesRow.IsHome = false;
                    directoriesRow.EndEdit();
                    sData.Directories.AddDirectoriesRow(directoriesRow);

                    AddPermission(directoriesRow, (int)TransferPermissionType.File_Retrieve);
                    AddPermission(directoriesRow, (int)TransferPermissionType.File_Post);
                    AddPermission(directoriesRow, (int)TransferPermissionType.File_Delete);
                    AddPermission(directoriesRow, (int)TransferPermissionType.File_Rename);
                    AddPermission(directoriesRow, (int)TransferPermissionType.File_Copy);
                    AddPermission(directoriesRow, (int)TransferPermissionType.File_Find);
                    AddPermission(directoriesRow, (int)TransferPermissionType.Dir_Retrieve);
                    AddPermission(directoriesRow, (int)TransferPermissionType.Dir_Post);
                    AddPermission(directoriesRow, (int)TransferPermissionType.Dir_Delete);
                    AddPermission(directoriesRow, (int)TransferPermissionType.Dir_Rename);
                    AddPermission(directoriesRow, (int)TransferPermissionType.Dir_Copy);
                    AddPermission(directoriesRow, (int)TransferPermissionType.Dir_Create);
                }

                sData.Permission.WriteXml(PermissionOptions);
                // The true argument writes the address table together with its child tables, the
                // directories and their permission rows.
                sData.EmailAddress.WriteXml(FileTransferPermissions, true);
                sData.Settings.WriteXml(FileTransferSettings);

                return true;
            }
            catch (Exception err)
            {
                errorMessage = err.Message;
                data = null;
                return false;
            }
        }

        /// <summary>
        /// Adds one permission row under a directory row, linking it both through the parent row
        /// and through DirectoryID. Errors are logged and not passed on, so one failed code does
        /// not stop the other additions.
        /// </summary>
        static void AddPermission(PropertyData.DirectoriesRow directoriesRow, int permissionID)
        {
            try
            {
                PropertyData.EmailAddressPermissionsRow emailPermissionsRow = sData.EmailAddressPermissions.NewEmailAddressPermissionsRow();
                emailPermissionsRow.BeginEdit();
                emailPermissionsRow.DirectoriesRow = directoriesRow;
                emailPermissionsRow.DirectoryID = directoriesRow.ID;
                emailPermissionsRow.PermissionID = permissionID;
                emailPermissionsRow.EndEdit();
                sData.EmailAddressPermissions.AddEmailAddressPermissionsRow(emailPermissionsRow);
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY);
            }

        }

        /// <summary>
        /// Deletes the three data files, each in its own try block so that a failure on one does
        /// not skip the others. The cached dataset is left as it is, and FileTransferData only
        /// reloads while the Permission table is empty, so the next load from disk happens when
        /// LoadData is called.
        /// </summary>
        public static void ResetData()
        {
            try
            {
                System.IO.File.Delete(PermissionOptions);
            }
            catch
            {
            }

            try
            {
                System.IO.File.Delete(FileTransferPermissions);
            }
            catch
            {
            }

            try
            {
                System.IO.File.Delete(FileTransferSettings);
            }
            catch
            {
            }

        }

        /// <summary>
        /// Reads the retrieval flag from the single settings row. If the table does not hold
        /// exactly one row the result is true, and on an exception the result is false.
        /// </summary>
        public static bool AllowEncryptionKeyRetrieval
        {
            get
            {
                try
                {
                    if (FileTransferData.Settings.Rows.Count == 1)
                    {
                        PropertyData.SettingsRow settingsRow = (PropertyData.SettingsRow)FileTransferData.Settings.Rows[0];
                        return settingsRow.AllowEncryptionKeyRetrieval;
                    }
                    else
                        return true;

                }
                catch (Exception err)
                {
                    Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY);
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the key from the single settings row. It returns "" when the table does not hold
        /// exactly one row or an error occurs, and also after LoadData created the blank row
        /// because no settings file existed.
        /// </summary>
        public static string EncryptionKey
        {
            get
            {
                try
                {
                    if (FileTransferData.Settings.Rows.Count == 1)
                    {
                        PropertyData.SettingsRow settingsRow = (PropertyData.SettingsRow)FileTransferData.Settings.Rows[0];
                        return settingsRow.EncryptionKey;
                    }
                    else
                        return "";
                }
                catch (Exception err)
                {
                    Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY);
                    return "";
                }
            }
        }

        /// <summary>
        /// Gives access to the cached dataset, loading it from disk when the Permission table is
        /// empty. An empty catalog is taken to mean the dataset has not been loaded. Load errors
        /// are logged and the current dataset is still returned.
        /// </summary>
        public static PropertyData FileTransferData
        {
            get
            {
                try
                {
                    if (sData.Permission.Rows.Count == 0)
                        LoadData();

                }
                catch (Exception err)
                {
                    Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY);
                }
                return sData;
            }
        }

        /// <summary>
        /// Rebuilds the cached dataset from the three files. The settings folder is created first.
        /// If no catalog file exists, the twelve permission rows are built and written out. The
        /// address file is read only if it exists. The settings file is read, or a single blank
        /// settings row is made when it is missing. Any error is logged, which can leave the
        /// dataset partly filled.
        /// </summary>
        public static void LoadData()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PermissionOptions));
                sData = new PropertyData();
                if (!System.IO.File.Exists(PermissionOptions))
                {
                    AddFilePermissions();
                    AddDirectoryPermissions();
                    // IgnoreSchema writes only the row data, without an inline schema.
                    sData.Permission.WriteXml(PermissionOptions, XmlWriteMode.IgnoreSchema);
                }
                else
                {
                    // Constraints are switched off while the catalog is read and switched back on
                    // afterwards.
                    sData.EnforceConstraints = false;
                    sData.Permission.ReadXml(PermissionOptions);
                    sData.EnforceConstraints = true;
                }

                if (System.IO.File.Exists(FileTransferPermissions))
                    sData.EmailAddress.ReadXml(FileTransferPermissions);

                if (System.IO.File.Exists(FileTransferSettings))
                {
                    sData.Settings.ReadXml(FileTransferSettings);
                }
                else
                {
                    PropertyData.SettingsRow settingsRow = sData.Settings.NewSettingsRow();
                    settingsRow.BeginEdit();
                    settingsRow.EncryptionKey = "";
                    settingsRow.EndEdit();
                    sData.Settings.Rows.Add(settingsRow);

                }

            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY);
            }

        }

        /// <summary>
        /// Adds the six file permission rows, codes 0 to 5. The descriptions repeat those of the
        /// directory rows and are told apart by the FileDirectoryType text.
        /// </summary>
        static void AddFilePermissions()
        {
            try
            {
                PropertyData.PermissionRow permissionRow;
                permissionRow = sData.Permission.NewPermissionRow();
                permissionRow.BeginEdit();
                permissionRow.ID = (int)TransferPermissionType.File_Retrieve;
                permissionRow.Description = "Retrieve";
                permissionRow.FileDirectoryType = FileDirectoryType.File.ToString();
                permissionRow.EndEdit();
                sData.Permission.Rows.Add(permissionRow);

                permissionRow = sData.Permission.NewPermissionRow();
                permissionRow.BeginEdit();
                permissionRow.ID = (int)TransferPermissionType.File_Post;
                permissionRow.Description = "Post";
                permissionRow.FileDirectoryType = FileDirectoryType.File.ToString();
                permissionRow.EndEdit();
                sData.Permission.Rows.Add(permissionRow);

                permissionRow = sData.Permission.NewPermissionRow();
                permissionRow.BeginEdit();
                permissionRow.ID = (int)TransferPermissionType.File_Delete;
                permissionRow.Description = "Delete";
                permissionRow.FileDirectoryType = FileDirectoryType.File.ToString();
                permissionRow.EndEdit();
                sData.Permission.Rows.Add(permissionRow);

                permissionRow = sData.Permission.NewPermissionRow();
                permissionRow.BeginEdit();
                permissionRow.ID = (int)TransferPermissionType.File_Rename;
                permissionRow.Description = "Rename";
                permissionRow.FileDirectoryType = FileDirectoryType.File.ToString();
                permissionRow.EndEdit();
                sData.Permission.Rows.Add(permissionRow);

                permissionRow = sData.Permission.NewPermissionRow();
                permissionRow.BeginEdit();
                permissionRow.ID = (int)TransferPermissionType.File_Copy;
                permissionRow.Description = "Copy/Move";
                permissionRow.FileDirectoryType = FileDirectoryType.File.ToString();
                permissionRow.EndEdit();
                sData.Permission.Rows.Add(permissionRow);

                permissionRow = sData.Permission.NewPermissionRow();
                permissionRow.BeginEdit();
                permissionRow.ID = (int)TransferPermissionType.File_Find;
                permissionRow.Description = "Find";
                permissionRow.FileDirectoryType = FileDirectoryType.File.ToString();
                permissionRow.EndEdit();
                sData.Permission.Rows.Add(permissionRow);
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY);
            }

        }

        /// <summary>
        /// Adds the six directory permission rows, codes 10 to 15. These are the codes checked for
        /// "dir", "drive", "mkdir", "rmdir" and directory-kind requests.
        /// </summary>
        static void AddDirectoryPermissions()
        {
            try
            {
                PropertyData.PermissionRow permissionRow;
                permissionRow = sData.Permission.NewPermissionRow();
                permissionRow.BeginEdit();
                permissionRow.ID = (int)TransferPermissionType.Dir_Retrieve;
                permissionRow.Description = "Retrieve";
                permissionRow.FileDirectoryType = FileDirectoryType.Directory.ToString();
                permissionRow.EndEdit();
                sData.Permission.Rows.Add(permissionRow);

                permissionRow = sData.Permission.NewPermissionRow();
                permissionRow.BeginEdit();
                permissionRow.ID = (int)TransferPermissionType.Dir_Post;
                permissionRow.Description = "Post";
                permissionRow.FileDirectoryType = FileDirectoryType.Directory.ToString();
                permissionRow.EndEdit();
                sData.Permission.Rows.Add(permissionRow);

                permissionRow = sData.Permission.NewPermissionRow();
                permissionRow.BeginEdit();
                permissionRow.ID = (int)TransferPermissionType.Dir_Delete;
                permissionRow.Description = "Delete";
                permissionRow.FileDirectoryType = FileDirectoryType.Directory.ToString();
                permissionRow.EndEdit();
                sData.Permission.Rows.Add(permissionRow);

                permissionRow = sData.Permission.NewPermissionRow();
                permissionRow.BeginEdit();
                permissionRow.ID = (int)TransferPermissionType.Dir_Rename;
                permissionRow.Description = "Rename";
                permissionRow.FileDirectoryType = FileDirectoryType.Directory.ToString();
                permissionRow.EndEdit();
                sData.Permission.Rows.Add(permissionRow);

                permissionRow = sData.Permission.NewPermissionRow();
                permissionRow.BeginEdit();
                permissionRow.ID = (int)TransferPermissionType.Dir_Copy;
                permissionRow.Description = "Copy/Move";
                permissionRow.FileDirectoryType = FileDirectoryType.Directory.ToString();
                permissionRow.EndEdit();
                sData.Permission.Rows.Add(permissionRow);

                permissionRow = sData.Permission.NewPermissionRow();
                permissionRow.BeginEdit();
                permissionRow.ID = (int)TransferPermissionType.Dir_Create;
                permissionRow.Description = "Create";
                permissionRow.FileDirectoryType = FileDirectoryType.Directory.ToString();
                permissionRow.EndEdit();
                sData.Permission.Rows.Add(permissionRow);
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY);
            }
        }

        /// <summary>
        /// Deletes every address row belonging to one account, then writes the catalog and address
        /// files again; the settings file is not touched. It works on sData directly, so it does
        /// not trigger a load first. Errors are logged.
        /// </summary>
        internal static void DeleteEmailAddresses(int emailAccountID)
        {
            try
            {
                DataRowCollection emailRows = sData.EmailAddress.Rows;
                // The loop runs backwards because deleting a row that was added but never saved
                // removes it from the collection at once, which would shift the rows still to be
                // visited.
                for (int i = emailRows.Count - 1; i >= 0; i--)
                {
                    PropertyData.EmailAddressRow er = (PropertyData.EmailAddressRow)emailRows[i];
                    if (er.EmailAccountID == emailAccountID)
                        er.Delete();
                }

                sData.Permission.WriteXml(PermissionOptions);
                sData.EmailAddress.WriteXml(FileTransferPermissions, true);
            }
            catch (Exception err)
            {
                Logger.Write(err.ToString(), Categories.EXCEPTION_CATEGORY);
            }

        }


    }
}
