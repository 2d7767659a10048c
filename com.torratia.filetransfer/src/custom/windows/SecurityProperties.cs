/*
 * Edits, for each mail account, which sender addresses may use file transfer, which directories
 * each address may reach, and which file and directory permissions apply to each directory, along
 * with an encryption key setting. On load the form works on a copy of
 * Permissions.FileTransferData, fills the two permission lists and the account box, then rebuilds
 * the address panel and, in all-senders mode, the directory panel for the chosen account. The text
 * "ALL", compared without case, in an address or directory row stands for every sender or every
 * directory, and the two "all" check boxes add and remove such rows. CurrentEmailAddressID and
 * CurrentDirectoryID decide where new directory and permission rows attach, while
 * _IgnoreCheckItemEvent keeps check marks set by code from writing rows. Save validates, writes
 * the Permission, EmailAddress and Settings tables through Permissions, and closes; Cancel closes
 * without writing, so the copy's edits are dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using com.torratia.emaillistener;
using com.torratia.emaillibrary;
using com.torratia.filetransfer.custom.data;
using System.IO;

namespace com.torratia.filetransfer.custom.windows
{
    [PlugIn(Author = "TorraTia.com", Name = "File Transfer Properties", Description = "Handles File Transfer Properties", ID = "21147961-4E76-4769-A510-8CE93AB8D5E5")]
    public partial class SecurityProperties : PropertiesWindowBase
    {
        /// <summary>
        /// Same value as the ID in the PlugIn attribute. Subscribe sends it, with the host's
        /// application name, to FileTransfer.ValidateLicense.
        /// </summary>
        public static string ID = "21147961-4E76-4769-A510-8CE93AB8D5E5";

        #region Fields
        /// <summary>
        /// Holds the host passed to Subscribe. The _ProcessEmail getter creates one when Subscribe
        /// has not set it.
        /// </summary>
        private ProcessEmail _ApplicationHost;

        /// <summary>
        /// Each of these is raised before the form changes its own state: DirectorySetToHome by
        /// SetDirectoryToHome, DirectorySelected by SelectDirectory, EmailAddressSelected by
        /// SelectEmailAddress. Handlers receive the form and the affected row ID.
        /// </summary>
        public event DirectorySetToHomeEvent DirectorySetToHome;
        public event DirectorySelectedEvent DirectorySelected;
        public event EmailAddressSelectedEvent EmailAddressSelected;

        /// <summary>
        /// Marks one directory row of the current address as its home. The ID must already be a row
        /// in Directories, because the looked-up row is used without a null check. The event fires
        /// before the table changes.
        /// </summary>
        public void SetDirectoryToHome(int directoryID)
        {
            if (DirectorySetToHome != null)
            {
                DirectorySetToHome(this, directoryID);
            }

            PropertyData.DirectoriesRow directory = _PropertyData.Directories.FindByID(directoryID);
            directory.BeginEdit();
            directory.IsHome = true;
            directory.EndEdit();

            // Runs after the flag is set so that exactly one row of the current address stays
            // home. Example: rows 4 (home) and 9 under address 2; SetDirectoryToHome(9) sets 9 and
            // then clears 4.
            ClearOtherHomeDir(directoryID);
        }

        /// <summary>
        /// Only rows whose EmailAddressID equals CurrentEmailAddressID are touched. Directories of
        /// other addresses keep their home flag, and the row with excludeID is skipped.
        /// </summary>
        private void ClearOtherHomeDir(int excludeID)
        {
            foreach (PropertyData.DirectoriesRow row in _PropertyData.Directories)
            {
                if (row.EmailAddressID == CurrentEmailAddressID && row.ID != excludeID)
                {
                    row.BeginEdit();
                    row.IsHome = false;
                    row.EndEdit();
                }
            }
        }

        public bool IsDirectorySetToHome()
        {
            int directoryID = 0;
            // The found ID is discarded; only the yes or no answer matters to callers.
            return IsDirectorySetToHome(out directoryID);
        }

        /// <summary>
        /// Reads the IsHome flag of the DirectoryItem controls in the panel, not the Directories
        /// rows. Every control in the panel is expected to be a DirectoryItem. The first home item
        /// wins. An empty panel, or one with no home item, gives false and -1.
        /// </summary>
        public bool IsDirectorySetToHome(out int directoryID)
        {
            foreach (DirectoryItem item in _PanelDirectories.Controls)
            {
                if (item.IsHome)
                {
                    directoryID = item.DirectoryID;
                    return true;
                }
            }

            directoryID = -1;
            return false;
        }

        /// <summary>
        /// Returns the host, creating a ProcessEmail on first use when Subscribe has not supplied
        /// one. The created instance is kept in _ApplicationHost, so later reads return the same
        /// object.
        /// </summary>
        private ProcessEmail _ProcessEmail
        {
            get
            {
                if (_ApplicationHost == null)
                {
                    _ApplicationHost = new ProcessEmail();
                }
                return _ApplicationHost;
            }
        }

        public PropertyData.SettingsRow Settings
        {
            get
            {
                if (_PropertyData.Settings.Rows.Count == 0)
                {
                    PropertyData.SettingsRow settings = _PropertyData.Settings.NewSettingsRow();
                    settings.BeginEdit();
                    settings.EncryptionKey = "";
                    settings.EndEdit();

                    _PropertyData.Settings.Rows.Add(settings);
                    return settings;
                }

                return (PropertyData.SettingsRow)_PropertyData.Settings.Rows[0];
            }
        }

        /// <summary>
        /// While true, _checkedList_ItemCheck returns at once, so check marks set by code neither
        /// create nor delete EmailAddressPermissions rows.
        /// </summary>
        private bool _IgnoreCheckItemEvent;

        private bool _IgnoreSelectionEvent;

        /// <summary>
        /// -1 means no address is current. LoadSelectedAccount and ToggleAllEmails reset it to -1.
        /// SelectEmailAddress, LoadEmailAddress and the "all" handlers set it to a row ID.
        /// </summary>
        private int _CurrentEmailAddressID;

        /// <summary>
        /// -1 means no directory is current. Permission rows created in _checkedList_ItemCheck take
        /// this ID, so it must name the directory whose permissions are shown.
        /// </summary>
        private int _CurrentDirectoryID;

        /// <summary>
        /// Starts as a plain Licensing object and is replaced by the result of the license check in
        /// Subscribe.
        /// </summary>
        private Licensing _Licensing;
        #endregion

        #region Public Constructor
        public SecurityProperties()
        {
            InitializeComponent();

            // Both IDs start at -1 so that nothing counts as selected before an account is loaded.
            _CurrentDirectoryID = -1;
            _CurrentEmailAddressID = -1;

            _Licensing = new Licensing();
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Casts the host to ProcessEmail, checks the license, and only then adds the form to the
        /// host's PropertiesWindows. If the cast or the license call throws, the exception is
        /// logged and false is returned, so the form is never registered. _ApplicationHost may
        /// still keep the host from a cast that succeeded.
        /// </summary>
        public bool Subscribe(object host)
        {
            try
            {
                _ApplicationHost = (ProcessEmail)host;
                _Licensing = FileTransfer.ValidateLicense(_ApplicationHost.ApplicationName, ID);
                _ApplicationHost.PropertiesWindows.Add(this);
                return true;
            }
            catch (Exception ex)
            {
                com.torratia.logginghandler.Logger.Write(ex.ToString(), com.torratia.logginghandler.Categories.EXTENSION_CATEGORY, 0, 0, System.Diagnostics.TraceEventType.Error);
                return false;
            }
        }
        #endregion
        #region Properties

        #region CurrentEmailAccountID
        /// <summary>
        /// The getter parses the ItemValue of the selected ComboBoxItem, so an account must be
        /// selected or the cast item is null. The setter selects the first item whose value matches
        /// and leaves the selection unchanged when none does. Setting SelectedIndex in code does
        /// not raise SelectionChangeCommitted, so it does not reload the panels.
        /// </summary>
        private int CurrentEmailAccountID
        {
            get { return int.Parse(((ComboBoxItem)_cboAccounts.SelectedItem).ItemValue.ToString()); }
            set
            {
                for (int i = 0; i < _cboAccounts.Items.Count; i++)
                {
                    ComboBoxItem item = (ComboBoxItem)_cboAccounts.Items[i];
                    if (int.Parse(item.ItemValue.ToString()) == value)
                    {
                        _cboAccounts.SelectedIndex = i;
                        return;
                    }
                }
            }
        }
        #endregion

        #region CurrentEmailAddressID
        private int CurrentEmailAddressID
        {
            get { return _CurrentEmailAddressID; }
            set { _CurrentEmailAddressID = value; }
        }

        #endregion

        #region CurrentDirectoryID
        private int CurrentDirectoryID
        {
            get { return _CurrentDirectoryID; }
            set { _CurrentDirectoryID = value; }
        }

        #endregion

        #endregion

        #region Private Methods

        #region LoadEmailAddress
        /// <summary>
        /// Rebuilds the address panel for the selected account and disables the directory controls
        /// until an address is chosen. Rows are visited in table order, and an "ALL" row found
        /// there switches the form to all-senders mode and ends the scan.
        /// </summary>
        private void LoadEmailAddress()
        {
            _PanelEmailAddresses.Controls.Clear();
            _cmdAddDirectory.Enabled = false;
            _cbAllDirectories.Enabled = false;

            foreach (PropertyData.EmailAddressRow item in _PropertyData.EmailAddress.Rows)
            {
                if (item.EmailAccountID == CurrentEmailAccountID)
                {
                    if (string.Compare(item.EmailAddress, "ALL", true) == 0)
                    {
                        // The ID is set before the box is checked, so the CheckedChanged handler
                        // and the LoadDirectory call that follows in LoadSelectedAccount work on
                        // the "ALL" row. Because the row exists, the handler adds no second one.
                        CurrentEmailAddressID = item.ID;
                        _cbAllowAllEmails.Checked = true;
                        _cmdAddDirectory.Enabled = true;
                        _cbAllDirectories.Enabled = true;

                        return;
                    }

                    // The box is unchecked before the item is added. When this changes the box,
                    // the CheckedChanged handler clears the address panel, so doing it after the
                    // add would wipe the item just placed.
                    _cbAllowAllEmails.Checked = false;
                    EmailAddressItem emailItem = new EmailAddressItem(this, item.ID);
                    emailItem.EmailAddress = item.EmailAddress;
                    AddEmailControl(emailItem);
                }
            }

            // Covers accounts with no address rows at all, where the loop never reaches the
            // uncheck above.
            _cbAllowAllEmails.Checked = false;

            if (_PanelEmailAddresses.Controls.Count > 0)
            {
                ((EmailAddressItem)_PanelEmailAddresses.Controls[0]).SelectItem(true);
            }
        }
        #endregion

        #region LoadDirectory
        /// <summary>
        /// Rebuilds the directory panel for the current account and address. An "ALL" directory row
        /// puts the form in all-directories mode and shows its permissions. Otherwise one
        /// DirectoryItem is added per child row in relation order.
        /// </summary>
        private void LoadDirectory()
        {
            _PanelDirectories.Controls.Clear();
            ClearCheckBox(_checkedListFiles);
            ClearCheckBox(_checkedListDirectories);
            // Done before any item is added, because when the box was checked its CheckedChanged
            // handler clears the directory panel and the check marks.
            _cbAllDirectories.Checked = false;

            PropertyData.EmailAddressRow emailAddress = 
                _PropertyData.EmailAddress.FindByEmailAccountIDID(CurrentEmailAccountID, CurrentEmailAddressID);

            if (emailAddress != null)
            {
                foreach (DataRow row in emailAddress.GetChildRows("EmailAddress_Directories"))
                {
                    PropertyData.DirectoriesRow directoryRow = (PropertyData.DirectoriesRow)row;
                    if (string.Compare(directoryRow.Directory, "ALL", true) == 0)
                    {
                        // Checking the box runs _cbAllDirectories_CheckedChanged, which enables
                        // the permission lists. The row already exists, so no second "ALL" row is
                        // created.
                        _cbAllDirectories.Checked = true;

                        CurrentDirectoryID = directoryRow.ID;
                        // _IgnoreCheckItemEvent is not set on this path, so each check runs
                        // _checkedList_ItemCheck. That handler finds the permission row already
                        // present and adds nothing.
                        CheckCheckedListViewItems(_checkedListFiles, CurrentEmailAccountID, CurrentDirectoryID);
                        CheckCheckedListViewItems(_checkedListDirectories, CurrentEmailAccountID, CurrentDirectoryID);
                        return;
                    }

                    DirectoryItem directoryItem = new DirectoryItem(this, directoryRow.ID);
                    directoryItem.DirectoryPath = directoryRow.Directory;
                    directoryItem.IsHome = directoryRow.IsHome;
                    AddDirectoryControl(directoryItem);
                }

                if (_PanelDirectories.Controls.Count > 0)
                {
                    ((DirectoryItem)_PanelDirectories.Controls[0]).SelectItem(true);

                    // Guarantees a home directory once the address has any directory. Example:
                    // directories A and B, both with IsHome false, leave A selected and make it
                    // home.
                    if (!IsDirectorySetToHome())
                    {
                        SetDirectoryToHome(((DirectoryItem)_PanelDirectories.Controls[0]).DirectoryID);
                    }
                }
            }
        }
        #endregion

        #region LoadAccounts
        /// <summary>
        /// Lists one ComboBoxItem per EmailAccounts row, with the row ID as its value. Permission
        /// rows and panels are keyed by that value.
        /// </summary>
        private void LoadAccounts()
        {
            _cboAccounts.Items.Clear();

            foreach (com.torratia.emaillibrary.Persist.EmailAccountsRow row in EmailData.EmailAccounts.Rows)
            {
                _cboAccounts.Items.Add(new ComboBoxItem(row.EmailAccountName, row.ID));
            }

            if (_cboAccounts.Items.Count > 0)
            {
                // The combo box reselects the account chosen last time if it is still in the list,
                // and falls back to the first account otherwise, also when that account no longer
                // exists.
                if (SelectedEmailAccountID != -1)
                {
                    for (int i = 0; i < _cboAccounts.Items.Count; i++)
                    {
                        ComboBoxItem item = (ComboBoxItem)_cboAccounts.Items[i];
                        if (int.Parse(item.ItemValue.ToString()) == SelectedEmailAccountID)
                        {
                            _cboAccounts.SelectedIndex = i;
                            break;
                        }
                    }
                }
                // Reached when SelectedEmailAccountID was -1 or matched no item. Selecting in code
                // does not raise SelectionChangeCommitted, so Load calls LoadSelectedAccount
                // itself afterwards.
                if (_cboAccounts.SelectedIndex == -1)
                {
                    _cboAccounts.SelectedIndex = 0;
                }
            }
        }
        #endregion

        #region LoadFilePermissions
        /// <summary>
        /// Adds, unchecked, each Permission row whose FileDirectoryType text parses to File, with
        /// the permission ID as the item value. Text that is not a FileDirectoryType name makes
        /// Enum.Parse throw. Items are appended, so Load clears the list first.
        /// </summary>
        private void LoadFilePermissions()
        {
            foreach (DataRow row in _PropertyData.Permission.Rows)
            {
                if ((FileDirectoryType)Enum.Parse(typeof(FileDirectoryType), ((PropertyData.PermissionRow)row).FileDirectoryType) == FileDirectoryType.File)
                {
                    _checkedListFiles.Items.Add(new ComboBoxItem(((PropertyData.PermissionRow)row).Description, ((PropertyData.PermissionRow)row).ID), false);
                }
            }
        }
        #endregion

        #region LoadDirectoryPermissions
        /// <summary>
        /// Same as LoadFilePermissions, for rows of type Directory, feeding the second list. Both
        /// lists share one ItemCheck handler and are told apart only by the permission IDs they
        /// hold.
        /// </summary>
        private void LoadDirectoryPermissions()
        {
            foreach (DataRow row in _PropertyData.Permission.Rows)
            {
                if ((FileDirectoryType)Enum.Parse(typeof(FileDirectoryType), ((PropertyData.PermissionRow)row).FileDirectoryType) == FileDirectoryType.Directory)
                {
                    _checkedListDirectories.Items.Add(new ComboBoxItem(((PropertyData.PermissionRow)row).Description, ((PropertyData.PermissionRow)row).ID), false);
                }
            }
        }
        #endregion

        #region SaveFileTransferData
        /// <summary>
        /// Writes the edited copy out through the targets named by Permissions. The true argument
        /// asks WriteXml to include the EmailAddress table's child tables, so directories and their
        /// permission rows are written with the addresses. Permissions.LoadData runs only after all
        /// three writes.
        /// </summary>
        private void SaveFileTransferData()
        {
            _PropertyData.Permission.WriteXml(Permissions.PermissionOptions);
            _PropertyData.EmailAddress.WriteXml(Permissions.FileTransferPermissions, true);
            _PropertyData.Settings.WriteXml(Permissions.FileTransferSettings);
            Permissions.LoadData();
        }
        #endregion

        #region CurrentEmailAddress
        /// <summary>
        /// Returns the first address item marked Selected. When none is marked, reading this marks
        /// the first item as Selected, so the getter has a side effect. Null comes back only for an
        /// empty panel.
        /// </summary>
        private EmailAddressItem CurrentEmailAddress
        {
            get
            {
                foreach (EmailAddressItem item in _PanelEmailAddresses.Controls)
                {
                    if (item.Selected)
                    {
                        return item;
                    }
                }

                if (_PanelEmailAddresses.Controls.Count > 0)
                {
                    ((EmailAddressItem)_PanelEmailAddresses.Controls[0]).Selected = true;
                    return (EmailAddressItem)_PanelEmailAddresses.Controls[0];
                }

                return null;
            }
        }

        #endregion

        #region CurrentDirectory
        /// <summary>
        /// Looks up the row for CurrentDirectoryID. In all-directories mode a missing row makes
        /// this getter add the "ALL" directory row and move CurrentDirectoryID to it. Outside that
        /// mode a missing row gives null.
        /// </summary>
        private PropertyData.DirectoriesRow CurrentDirectory
        {
            get
            {
                PropertyData.DirectoriesRow directory = _PropertyData.Directories.FindByID(CurrentDirectoryID);
                if (directory == null && _cbAllDirectories.Checked)
                {
                    directory = AddAllDirectoryRecord();
                    CurrentDirectoryID = directory.ID;
                }
                return directory;
            }
        }

        #endregion

        #region CurrentDirectoryItem
        /// <summary>
        /// Works like CurrentEmailAddress for the directory panel: the first Selected item,
        /// otherwise the first item, which is then marked Selected, otherwise null.
        /// </summary>
        private DirectoryItem CurrentDirectoryItem
        {
            get
            {
                foreach (DirectoryItem item in _PanelDirectories.Controls)
                {
                    if (item.Selected)
                    {
                        return item;
                    }
                }

                if (_PanelDirectories.Controls.Count > 0)
                {
                    ((DirectoryItem)_PanelDirectories.Controls[0]).Selected = true;
                    return ((DirectoryItem)_PanelDirectories.Controls[0]);
                }

                return null;
            }
        }

        #endregion

        #region SecurityProperties_Load
        /// <summary>
        /// The order matters: the permission lists must hold their items before any account's
        /// permissions are marked, and the settings row is read before LoadSelectedAccount rebuilds
        /// the panels.
        /// </summary>
        private void SecurityProperties_Load(object sender, System.EventArgs e)
        {
            _PropertyData.Clear();
            _checkedListFiles.Items.Clear();
            _checkedListDirectories.Items.Clear();
            _checkedListFiles.Enabled = false;
            _checkedListDirectories.Enabled = false;

            // DataSet.Copy gives the form its own tables, so edits reach
            // Permissions.FileTransferData only through SaveFileTransferData, and Cancel discards
            // them.
            _PropertyData = (PropertyData)Permissions.FileTransferData.Copy();

            LoadFilePermissions();
            LoadDirectoryPermissions();
            LoadAccounts();

            // The first read of Settings adds the settings row when the copied table has none.
            _txtEncryptionKey.Text = Settings.EncryptionKey;
            _cbAllowKeyRetrieval.Checked = Settings.AllowEncryptionKeyRetrieval;

            LoadSelectedAccount();
        }
        #endregion

        #region _cmdSave_Click
        /// <summary>
        /// Runs three checks in turn, and each failure returns with the dialog still open. The key
        /// and the retrieval flag are stored in the settings row before the tables are written, so
        /// they are included in the write. DialogResult is set before Close.
        /// </summary>
        private void _cmdSave_Click(object sender, System.EventArgs e)
        {
            if (!ValidateEmailDirectoriesPermissions())
            {
                return;
            }

            // Checks only the path format of directories shown in the panel. Whether they exist on
            // disk is checked in ValidateDirectories.
            if (!ValidateDirectoryOnly())
            {
                return;
            }

            if (!ValidateEmailAddresses())
            {
                return;
            }

            Settings.EncryptionKey = _txtEncryptionKey.Text;
            Settings.AllowEncryptionKeyRetrieval = _cbAllowKeyRetrieval.Checked;

            DialogResult = DialogResult.OK;
            SaveFileTransferData();
            Close();
        }
        #endregion

        #region _cmdCancel_Click
        private void _cmdCancel_Click(object sender, System.EventArgs e)
        {
            // The designer also gives this button DialogResult.Cancel. Nothing is written, so the
            // copied data goes away with the form.
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }
        #endregion

        #region _checkedList_ItemCheck
        /// <summary>
        /// ItemCheck fires before the box changes, so assigning e.NewValue = e.CurrentValue cancels
        /// the click. Both permission lists use this handler. A checked item ensures one
        /// EmailAddressPermissions row per pair of directory ID and permission ID. Example: with
        /// directory 7 current, checking permission 3 adds row (7, 3); checking it again finds that
        /// row and adds nothing, and unchecking deletes it.
        /// </summary>
        private void _checkedList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_IgnoreCheckItemEvent)
            {
                return;
            }

            CheckedListBox checkedList = (CheckedListBox)sender;

            // Validating first also stores the selected directory's path and home flag in its row.
            // No permission can be toggled while that path is invalid or missing on disk.
            if (!ValidateDirectories())
            {
                e.NewValue = e.CurrentValue;
                return;
            }

            ComboBoxItem item = (ComboBoxItem)checkedList.Items[e.Index];

            int permissionID = int.Parse(item.ItemValue.ToString());

            PropertyData.EmailAddressPermissionsRow emailAddressPermission =
                _PropertyData.EmailAddressPermissions.FindByDirectoryIDPermissionID(CurrentDirectoryID, permissionID);

            if (e.NewValue == System.Windows.Forms.CheckState.Checked)
            {
                if (emailAddressPermission == null)
                {
                    emailAddressPermission = _PropertyData.EmailAddressPermissions.NewEmailAddressPermissionsRow();

                    emailAddressPermission.BeginEdit();
                    emailAddressPermission.DirectoryID = CurrentDirectoryID;
                    // Assigning the parent row through the relation sets the link column from that
                    // row. The getter may have just created the "ALL" directory row and changed
                    // CurrentDirectoryID.
                    emailAddressPermission.DirectoriesRow = CurrentDirectory;
                    emailAddressPermission.PermissionID = permissionID;
                    emailAddressPermission.EndEdit();

                    _PropertyData.EmailAddressPermissions.Rows.Add(emailAddressPermission);
                }
            }
            else
            {
                if (emailAddressPermission != null)
                {
                    // Delete removes a row added since the last AcceptChanges from the table and
                    // marks any other row as Deleted.
                    emailAddressPermission.Delete();
                }
            }
        }
        #endregion

        #region ClearCheckBox
        /// <summary>
        /// Saves the flag and restores its old value rather than setting it false, because
        /// SelectDirectory calls this while it already holds the flag true and must still hold it
        /// afterwards.
        /// </summary>
        private void ClearCheckBox(CheckedListBox checkBoxList)
        {
            bool ignoreEvent = _IgnoreCheckItemEvent;
            _IgnoreCheckItemEvent = true;
            for (int i = 0; i < checkBoxList.Items.Count; i++)
            {
                checkBoxList.SetItemChecked(i, false);
            }
            _IgnoreCheckItemEvent = ignoreEvent;
        }
        #endregion

        #region CheckCheckedListViewItems
        /// <summary>
        /// Clears the list, then checks each item that has an EmailAddressPermissions row for
        /// directoryID and the item's permission ID. The emailAccountID argument plays no part in
        /// the lookup.
        /// </summary>
        private void CheckCheckedListViewItems(CheckedListBox checkBoxList, int emailAccountID, int directoryID)
        {
            ClearCheckBox(checkBoxList);

            for (int i = 0; i < checkBoxList.Items.Count; i++)
            {
                ComboBoxItem item = (ComboBoxItem)checkBoxList.Items[i];

                int permissionID = int.Parse(item.ItemValue.ToString());

                PropertyData.EmailAddressPermissionsRow emailAddressPermission =
                    _PropertyData.EmailAddressPermissions.FindByDirectoryIDPermissionID(directoryID, permissionID);

                if (emailAddressPermission != null)
                {
                    checkBoxList.SetItemChecked(i, true);
                }
            }            
        }
        #endregion

        #region _cboAccounts_SelectedIndexChanged
        private void _cboAccounts_SelectedIndexChanged(object sender, System.EventArgs e)
        {
        }
        #endregion

        #region _cboAccounts_SelectionChangeCommitted
        /// <summary>
        /// Raised only when the user changes the account, not when LoadAccounts or the
        /// CurrentEmailAccountID setter selects one in code.
        /// </summary>
        private void _cboAccounts_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            LoadSelectedAccount();
        }
        #endregion

        #region LoadSelectedAccount
        /// <summary>
        /// Resets the current address and directory, then rebuilds the panels for the selected
        /// account. Directories are loaded here only in all-senders mode; otherwise
        /// LoadEmailAddress selects the first address. The account ID is kept in
        /// SelectedEmailAccountID, which LoadAccounts uses to reselect it.
        /// </summary>
        private void LoadSelectedAccount()
        {
            _IgnoreSelectionEvent = true;
            CurrentEmailAddressID = -1;
            CurrentDirectoryID = -1;

            _PanelDirectories.Controls.Clear();
            ClearCheckBox(_checkedListFiles);
            ClearCheckBox(_checkedListDirectories);

            LoadEmailAddress();

            if (_cbAllowAllEmails.Checked)
            {
                LoadDirectory();
            }

            SelectedEmailAccountID = CurrentEmailAccountID;
            _IgnoreSelectionEvent = false;
        }
        #endregion

        #region _cbAllowAllEmails_Click
        /// <summary>
        /// For a user click, Checked already holds the new value when this runs. True keeps the
        /// account's "ALL" address and deletes the others with their directories and permissions.
        /// False deletes every address of the account, "ALL" included. Checked changes made in code
        /// raise no Click, so loading an account deletes nothing.
        /// </summary>
        private void _cbAllowAllEmails_Click(object sender, System.EventArgs e)
        {
            ToggleAllEmails(_cbAllowAllEmails.Checked);
        }
        #endregion

        #region _cbAllEmails_CheckedChanged
        /// <summary>
        /// Any change to the all-senders box wipes both panels and the permission lists. An "ALL"
        /// address row is created when the account has none; the click then deletes the others.
        /// </summary>
        private void _cbAllEmails_CheckedChanged(object sender, System.EventArgs e)
        {
            _PanelEmailAddresses.Controls.Clear();

            _PanelDirectories.Controls.Clear();
            ClearCheckBox(_checkedListFiles);
            ClearCheckBox(_checkedListDirectories);
            _checkedListFiles.Enabled = false;
            _checkedListDirectories.Enabled = false;

            // Single addresses cannot be added while all senders are allowed.
            _cmdAddEmailAddress.Enabled = !_cbAllowAllEmails.Checked;

            if (_cbAllowAllEmails.Checked)
            {
                if (!HasAllEmailAddress())
                {
                    // The new row becomes current so that directories added next attach to it.
                    CurrentEmailAddressID = AddAllEmailAddressRecord().ID;
                }

                _cbAllDirectories.Enabled = true;
            }
            else
            {
                _cbAllDirectories.Enabled = false;
            }

            // When the box was checked, this runs its CheckedChanged handler, which clears the
            // directory panel and the check marks again.
            _cbAllDirectories.Checked = false;
            _cmdAddDirectory.Enabled = true;
        }
        #endregion

        /// <summary>
        /// Like _cbAllowAllEmails_Click, for the current address's directories. True keeps its
        /// "ALL" directory, setting CurrentDirectoryID to it, and deletes the other directories
        /// with their permissions. False deletes all of them.
        /// </summary>
        private void _cbAllDirectories_Click(object sender, System.EventArgs e)
        {
            ToggleAllDirectories(_cbAllDirectories.Checked);
        }

        #region _cbAllDirectories_CheckedChanged
        /// <summary>
        /// Entering all-directories mode requires a valid current address, except in all-senders
        /// mode. On failure the box is reset, which runs this handler again unchecked; that pass
        /// clears the panel and disables the lists.
        /// </summary>
        private void _cbAllDirectories_CheckedChanged(object sender, System.EventArgs e)
        {
            if (_cbAllDirectories.Checked && !ValidateEmailAddress())
            {
                _cbAllDirectories.Checked = false;
                return;
            }

            _PanelDirectories.Controls.Clear();
            ClearCheckBox(_checkedListFiles);
            ClearCheckBox(_checkedListDirectories);

            _cmdAddDirectory.Enabled = !_cbAllDirectories.Checked;

            if (_cbAllDirectories.Checked)
            {
                // The current address gets its "ALL" row, unless it has one already.
                PropertyData.EmailAddressRow emailAddress = _PropertyData.EmailAddress.FindByEmailAccountIDID(CurrentEmailAccountID, CurrentEmailAddressID);
                // When the row already exists, CurrentDirectoryID is left alone here. For a user
                // click the Click handler's ToggleDirectory picks up the ID, and LoadDirectory
                // sets it itself.
                if (emailAddress == null || !emailAddress.GetChildRows("EmailAddress_Directories").Any(row => string.Compare(((PropertyData.DirectoriesRow)row).Directory, "ALL", true) == 0))
                {
                    CurrentDirectoryID = AddAllDirectoryRecord().ID;
                }

                // The lists stay enabled because in this mode their check marks apply to the "ALL"
                // directory row.
                _checkedListFiles.Enabled = true;
                _checkedListDirectories.Enabled = true;
                return;
            }

            _checkedListFiles.Enabled = false;
            _checkedListDirectories.Enabled = false;
        }
        #endregion

        #region _cmdAddEmailAddress_Click
        private void _cmdAddEmailAddress_Click(object sender, System.EventArgs e)
        {
            // An account either has an "ALL" row or single addresses, so adding one address first
            // deletes every address row of the account.
            if (HasAllEmailAddress())
            {
                ToggleAllEmails(false);
            }

            // The new row starts with an empty address; its item is added to the panel and shows
            // no address yet. ValidateEmailAddress and the save checks reject it until a valid
            // address is entered.
            PropertyData.EmailAddressRow emailRow = _PropertyData.EmailAddress.NewEmailAddressRow();
            emailRow.BeginEdit();
            emailRow.EmailAccountID = CurrentEmailAccountID;
            emailRow.EmailAddress = "";
            emailRow.EndEdit();

            _PropertyData.EmailAddress.Rows.Add(emailRow);

            // Read after the row is in the table; the item is tied to the row through this ID.
            int emailAddressID = emailRow.ID;

            EmailAddressItem emailItem = new EmailAddressItem(this, emailAddressID);
            AddEmailControl(emailItem);
        }
        #endregion

        #region AddEmailControl
        private void AddEmailControl(EmailAddressItem emailItem)
        {
            // Stacks items downward by count. Example: two items of height 25 already present put
            // the third at Top 50.
            emailItem.Top = (emailItem.Height * _PanelEmailAddresses.Controls.Count);
            _PanelEmailAddresses.Controls.Add(emailItem);
        }
        #endregion

        #region AddDirectoryControl
        private void AddDirectoryControl(DirectoryItem directoryItem)
        {
            directoryItem.Top = (directoryItem.Height * _PanelDirectories.Controls.Count);
            _PanelDirectories.Controls.Add(directoryItem);
        }

        #endregion

        #region SaveDirectoryItem
        /// <summary>
        /// Updates the directory row when it exists, otherwise adds a new row under
        /// CurrentEmailAddressID. A new row gets its ID from the table, not from directoryID.
        /// </summary>
        private void SaveDirectoryItem(int directoryID, string directory, bool isHome)
        {
            PropertyData.DirectoriesRow directoryRow = _PropertyData.Directories.FindByID(directoryID);
            if (directoryRow == null)
            {
                directoryRow = _PropertyData.Directories.NewDirectoriesRow();
                directoryRow.BeginEdit();
                directoryRow.EmailAddressID = CurrentEmailAddressID;
                directoryRow.Directory = directory;
                directoryRow.IsHome = isHome;
                directoryRow.EndEdit();

                _PropertyData.Directories.Rows.Add(directoryRow);
            }
            else
            {
                directoryRow.BeginEdit();
                directoryRow.Directory = directory;
                directoryRow.IsHome = isHome;
                directoryRow.EndEdit();
            }
        }
        #endregion

        #region UpdateEmailAddressItem
        /// <summary>
        /// Looks the row up by account and ID together, so an ID from another account counts as
        /// missing. A new row gets its ID from the table, not from emailAddressID.
        /// </summary>
        private void UpdateEmailAddressItem(int emailAddressID, string emailAddress)
        {
            PropertyData.EmailAddressRow emailRow = 
                _PropertyData.EmailAddress.FindByEmailAccountIDID(CurrentEmailAccountID, emailAddressID);

            if (emailRow == null)
            {
                emailRow = _PropertyData.EmailAddress.NewEmailAddressRow();
                emailRow.BeginEdit();
                emailRow.EmailAccountID = CurrentEmailAccountID;
                emailRow.EmailAddress = emailAddress;
                emailRow.EndEdit();

                _PropertyData.EmailAddress.Rows.Add(emailRow);
            }
            else
            {
                emailRow.BeginEdit();
                emailRow.EmailAddress = emailAddress;
                emailRow.EndEdit();
            }
        }
        #endregion

        #region AddAllEmailAddressRecord
        /// <summary>
        /// Builds the "ALL" address row for the current account and adds it to the table through
        /// the overload below.
        /// </summary>
        private PropertyData.EmailAddressRow AddAllEmailAddressRecord()
        {
            PropertyData.EmailAddressRow emailRow = _PropertyData.EmailAddress.NewEmailAddressRow();
            emailRow.BeginEdit();
            emailRow.EmailAccountID = CurrentEmailAccountID;
            emailRow.EmailAddress = "ALL";
            emailRow.EndEdit();

            AddAllEmailAddressRecord(emailRow);
            return emailRow;
        }
        #endregion

        #region AddAllEmailAddressRecord
        /// <summary>
        /// Adds the row and returns its ID once it is in the table.
        /// </summary>
        private int AddAllEmailAddressRecord(PropertyData.EmailAddressRow emailRow)
        {
            _PropertyData.EmailAddress.Rows.Add(emailRow);
            return emailRow.ID;
        }
        #endregion

        #region AddAllDirectoryRecord
        /// <summary>
        /// The "ALL" directory is home from the start. It is linked to the current address through
        /// both the column and the parent row found by account and address ID.
        /// </summary>
        private PropertyData.DirectoriesRow AddAllDirectoryRecord()
        {
            PropertyData.EmailAddressRow emailRow = 
                _PropertyData.EmailAddress.FindByEmailAccountIDID(CurrentEmailAccountID, CurrentEmailAddressID);

            PropertyData.DirectoriesRow allDirectories = _PropertyData.Directories.NewDirectoriesRow();
            allDirectories.BeginEdit();
            allDirectories.Directory = "ALL";
            allDirectories.EmailAddressID = CurrentEmailAddressID;
            allDirectories.EmailAddressRow = emailRow;
            allDirectories.IsHome = true;
            allDirectories.EndEdit();

            _PropertyData.Directories.Rows.Add(allDirectories);

            return allDirectories;
        }

        /// <summary>
        /// Attaches the directory to the current address row. When that row is not found, for
        /// example while CurrentEmailAddressID is -1, an "ALL" address row is created for the
        /// account and the directory attaches to it. Assigning the parent row overwrites the
        /// EmailAddressID the caller set.
        /// </summary>
        private int AddDirectoryRecord(PropertyData.DirectoriesRow directory)
        {
            PropertyData.EmailAddressRow emailRow =
                _PropertyData.EmailAddress.FindByEmailAccountIDID(CurrentEmailAccountID, CurrentEmailAddressID);

            if (emailRow == null)
            {
                emailRow = AddAllEmailAddressRecord(); 
            }

            directory.EmailAddressRow = emailRow;
            _PropertyData.Directories.Rows.Add(directory);

            return directory.ID; 
        }
        #endregion

        #region CountOfEmailAddress
        /// <summary>
        /// Counts the address rows of the current account, the "ALL" row included.
        /// </summary>
        private int CountOfEmailAddress()
        {
            int count = 0;
            DataRowCollection rows = _PropertyData.EmailAddress.Rows;
            for (int i = 0; i < rows.Count; i++)
            {
                PropertyData.EmailAddressRow row = (PropertyData.EmailAddressRow)rows[i];

                if (row.EmailAccountID == CurrentEmailAccountID)
                {
                    count++;
                }
            }

            return count;
        }
        #endregion

        #region HasAllEmailAddress
        /// <summary>
        /// True when the current account has an address row reading "ALL" in any letter case.
        /// </summary>
        private bool HasAllEmailAddress()
        {
            DataRowCollection rows = _PropertyData.EmailAddress.Rows;
            for (int i = 0; i < rows.Count; i++)
            {
                PropertyData.EmailAddressRow row = (PropertyData.EmailAddressRow)rows[i];

                if ((row.EmailAccountID == CurrentEmailAccountID)
                    && (string.Compare(row.EmailAddress, "ALL", true) == 0))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region ToggleAllEmails
        /// <summary>
        /// Example: rows a@x, ALL and b@x under the account. With newAll true, a@x and b@x go with
        /// their directories and permissions, ALL stays and becomes current. With false all three
        /// go and CurrentEmailAddressID stays -1.
        /// </summary>
        private void ToggleAllEmails(bool newAll)
        {
            CurrentEmailAddressID = -1;

            DataRowCollection rows = _PropertyData.EmailAddress.Rows;
            for (int i = rows.Count - 1; i >= 0; i--)
            {
                PropertyData.EmailAddressRow row = (PropertyData.EmailAddressRow)rows[i];

                if (row.EmailAccountID == CurrentEmailAccountID)
                {
                    if ((string.Compare(row.EmailAddress, "ALL", true) == 0) && (newAll != false))
                    {
                        CurrentEmailAddressID = row.ID;
                    }
                    else
                    {
                        // Directories and their permissions are removed before the address row,
                        // while the relation from the row can still be followed.
                        ToggleDirectory(row.ID, false);
                        // The row is deleted in place while the loop is running. A row that was
                        // never accepted is removed from the table, so the loop runs from the end
                        // and the rows still to be visited keep their indexes.
                        rows[i].Delete();
                    }
                }
            }            
        }
        #endregion

        #region ToggleDirectory
        /// <summary>
        /// Works like ToggleAllEmails for the directories of one address in the current account.
        /// GetChildRows returns an array, so deleting rows inside the loop does not shift the rows
        /// still to visit. An unknown address leaves CurrentDirectoryID at -1.
        /// </summary>
        private void ToggleDirectory(int emailAddressID, bool newAll)
        {
            CurrentDirectoryID = -1;
            PropertyData.EmailAddressRow emailAddress =
                _PropertyData.EmailAddress.FindByEmailAccountIDID(CurrentEmailAccountID, emailAddressID);

            if (emailAddress != null)
            {
                PropertyData.DirectoriesRow[] directoryRow = (PropertyData.DirectoriesRow[])emailAddress.GetChildRows("EmailAddress_Directories");
                for (int i = 0; i < directoryRow.Length; i++)
                {
                    if ((string.Compare(directoryRow[i].Directory, "ALL", true) == 0) && (newAll != false))
                    {
                        CurrentDirectoryID = directoryRow[i].ID;
                    }
                    else
                    {
                        DeleteEmailAddressPermissions(directoryRow[i].ID);
                        directoryRow[i].Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every permission row under the directory. Callers run it before deleting the
        /// directory row itself. An unknown ID does nothing.
        /// </summary>
        private void DeleteEmailAddressPermissions(int directoryID)
        {
            PropertyData.DirectoriesRow directory = _PropertyData.Directories.FindByID(directoryID);
            if (directory != null)
            {
                PropertyData.EmailAddressPermissionsRow[] permissionRow =
                            (PropertyData.EmailAddressPermissionsRow[])directory.GetChildRows("Directories_EmailAddressPermissions");

                foreach (PropertyData.EmailAddressPermissionsRow row in permissionRow)
                {
                    row.Delete();
                }
            }
        }

        #endregion

        #region ToggleAllDirectories
        private void ToggleAllDirectories(bool newAll)
        {
            // Uses CurrentEmailAddressID, so it only acts when an address is current in the
            // current account.
            ToggleDirectory(CurrentEmailAddressID, newAll);
        }
        #endregion

        #region ValidateDirectories
        /// <summary>
        /// With no directory item, or in all-directories mode, there is nothing to check and true
        /// is returned. Otherwise the selected item's path must pass SystemIOHelper and exist on
        /// disk. A failure shows a message, marks the item and returns false. Success clears the
        /// mark and writes the path and home flag into the row.
        /// </summary>
        private bool ValidateDirectories()
        {
            if (CurrentDirectoryItem == null)
            {
                return true;
            }

            if (!_cbAllDirectories.Checked)
            {
                string errorMessage = "";
                if (!SystemIOHelper.IsDirectoryValid(CurrentDirectoryItem.DirectoryPath, out errorMessage))
                {
                    CurrentDirectoryItem.SetError(errorMessage);
                    MessageBox.Show(errorMessage);
                    return false;
                }
                else
                {
                    if (!Directory.Exists(CurrentDirectoryItem.DirectoryPath))
                    {
                        CurrentDirectoryItem.SetError("Directory does not exist");
                        MessageBox.Show("Directory does not exist");
                        return false;
                    }
                }

                CurrentDirectoryItem.SetError("");

                SaveDirectoryItem(CurrentDirectoryItem.DirectoryID, CurrentDirectoryItem.DirectoryPath, CurrentDirectoryItem.IsHome);
            }

            return true;
        }
        #endregion

        #region ValidateDirectories to Check Directories only
        /// <summary>
        /// Checks every directory item in the panel instead of stopping at the first bad one, so
        /// all invalid items are marked. Only the current address's directories are shown, so only
        /// those are checked.
        /// </summary>
        private bool ValidateDirectoryOnly()
        {
            bool isValid = true;            
            string errorMessage;

            foreach (DirectoryItem item in _PanelDirectories.Controls)
            {
                errorMessage = "";
                if (!SystemIOHelper.IsDirectoryValid(item.DirectoryPath, out errorMessage))
                {
                    item.SetError(errorMessage);
                    isValid = false;
                }
            }

            return isValid;
        }
        #endregion
        
        #region ValidateEmailAddresses
        /// <summary>
        /// Every address item in the panel is checked and marked. In all-senders mode the panel is
        /// empty and this passes.
        /// </summary>
        private bool ValidateEmailAddresses()
        {
            bool isValid = true;

            foreach (EmailAddressItem item in _PanelEmailAddresses.Controls)
            {
                if (!ProcessEmail.IsValidEmailAddress(item.EmailAddress))
                {
                    item.SetError("Please enter a valid email address");
                    isValid = false;
                }
            }

            return isValid;
        }
        #endregion

        #region ValidateEmailDirectoriesPermissions
        /// <summary>
        /// Walks every address row of every account. An address passes once any of its directories
        /// has a permission row, and later directories are not checked. Example: directories D1
        /// without permissions and D2 with some: D1 is reached first and fails when its item is in
        /// the panel, otherwise D2 then passes the address. An address with no directories always
        /// fails.
        /// </summary>
        private bool ValidateEmailDirectoriesPermissions()
        {
            bool isValid = false;

            foreach (PropertyData.EmailAddressRow emailRow in _PropertyData.EmailAddress.Rows)
            {
                isValid = false;
                PropertyData.DirectoriesRow[] directoryRow = (PropertyData.DirectoriesRow[])emailRow.GetChildRows("EmailAddress_Directories");
                foreach (PropertyData.DirectoriesRow directory in directoryRow)
                {
                    PropertyData.EmailAddressPermissionsRow[] permissionRow =
                        (PropertyData.EmailAddressPermissionsRow[])directory.GetChildRows("Directories_EmailAddressPermissions");
                    foreach (PropertyData.EmailAddressPermissionsRow permissions in permissionRow)
                    {
                        isValid = true;
                    }

                    if (!isValid)
                    {
                        foreach (ComboBoxItem accountItem in _cboAccounts.Items)
                        {
                            if (int.Parse(accountItem.ItemValue.ToString()) == emailRow.EmailAccountID)
                            {
                                break;
                            }
                        }

                        foreach (EmailAddressItem emailItem in _PanelEmailAddresses.Controls)
                        {
                            if (emailItem.EmailAddressID == emailRow.ID)
                            {
                                emailItem.SelectItem(true);
                                break;
                            }
                        }

                        foreach (DirectoryItem directoryItem in _PanelDirectories.Controls)
                        {
                            if (directoryItem.DirectoryID == directory.ID)
                            {
                                directoryItem.SelectItem(true);
                                directoryItem.SetError("Please enter a valid directory and set the permissions");
                                return false;
                            }
                        }
                    }
                }

                if (!isValid)
                {
                    foreach (ComboBoxItem accountItem in _cboAccounts.Items)
                    {
                        if (int.Parse(accountItem.ItemValue.ToString()) == emailRow.EmailAccountID)
                        {
                            break;
                        }
                    }

                    // In all-senders mode no address item exists to mark, so a message box is
                    // used.
                    if (_cbAllowAllEmails.Checked)
                    {
                        MessageBox.Show("Please select the directory and set permissions");
                        return false;
                    }

                    // An address whose item is not in the panel, such as one from another account,
                    // is not reported here and the scan goes on.
                    foreach (EmailAddressItem emailItem in _PanelEmailAddresses.Controls)
                    {
                        if (emailItem.EmailAddressID == emailRow.ID)
                        {
                            emailItem.SelectItem(true);
                            emailItem.SetError("Please select the directory and set permissions");
                            return false;
                        }
                    }
                }
            }

            return true;
        }
        #endregion

        #region _cmdAddDirectory_Click
        /// <summary>
        /// First validates and saves the current address, then adds an empty directory row under it
        /// and an item for it. The first directory of an address becomes home, because no item is
        /// home yet.
        /// </summary>
        private void _cmdAddDirectory_Click(object sender, System.EventArgs e)
        {
            if (!ValidateEmailAddress())
            {
                return;
            }

            PropertyData.DirectoriesRow directory = _PropertyData.Directories.NewDirectoriesRow();
            directory.BeginEdit();
            directory.EmailAddressID = CurrentEmailAddressID;
            directory.IsHome = false;
            directory.Directory = "";
            directory.EndEdit();

            int directoryID = AddDirectoryRecord(directory);

            DirectoryItem directoryItem = new DirectoryItem(this, directoryID);

            AddDirectoryControl(directoryItem);

            if (!IsDirectorySetToHome())
            {
                SetDirectoryToHome(directoryID);
            }
        }
        #endregion

        #region ValidateEmailAddress
        /// <summary>
        /// In all-senders mode there is no single address to check. Otherwise the selected item, or
        /// the first item, must hold a valid address, which is then written to its row. Each
        /// CurrentEmailAddress read scans the panel again.
        /// </summary>
        private bool ValidateEmailAddress()
        {
            if (!_cbAllowAllEmails.Checked)
            {
                if (CurrentEmailAddress == null)
                {
                    MessageBox.Show("Please select an email address to assign directories");
                    return false;
                }

                if (!ProcessEmail.IsValidEmailAddress(CurrentEmailAddress.EmailAddress))
                {
                    MessageBox.Show("Please enter a valid email Address");
                    CurrentEmailAddress.SetError("Please enter a valid email Address");
                    return false;
                }

                CurrentEmailAddress.SetError("");

                UpdateEmailAddressItem(CurrentEmailAddress.EmailAddressID, CurrentEmailAddress.EmailAddress);
            }

            return true;
        }
        #endregion

        #region ReArrangeController
        /// <summary>
        /// Restacks the items after a removal. Example: removing the middle of three items of
        /// height 25 moves the last from Top 50 to 25.
        /// </summary>
        private void ReArrangeController(Panel panel)
        {
            for (int i = 0; i < panel.Controls.Count; i++)
            {
                panel.Controls[i].Top = panel.Controls[i].Height * i;
            }
        }
        #endregion

        #endregion

        #region Event Handlers

        #region OnDeleteDirectory
        /// <summary>
        /// Deletes the directory's permissions, then the row, and clears the lists, which may have
        /// shown that directory. The item is removed, the rest are restacked, and when no home item
        /// remains the first one becomes home. Example: deleting home H from [H, B] makes B home.
        /// </summary>
        internal void DelDirectory(DirectoryItem directoryItem)
        {
            PropertyData.DirectoriesRow directory = _PropertyData.Directories.FindByID(directoryItem.DirectoryID);
            if (directory != null)
            {
                DeleteEmailAddressPermissions(directory.ID);
                directory.Delete();

                ClearCheckBox(_checkedListFiles);
                ClearCheckBox(_checkedListDirectories);
                _checkedListFiles.Enabled = false;
                _checkedListDirectories.Enabled = false;
            }

            for (int i = 0; i < _PanelDirectories.Controls.Count; i++)
            {
                if (((DirectoryItem)_PanelDirectories.Controls[i]).DirectoryID == directoryItem.DirectoryID)
                {
                    _PanelDirectories.Controls.Remove(_PanelDirectories.Controls[i]);
                    break;
                }
            }

            ReArrangeController(_PanelDirectories);


            if ((_PanelDirectories.Controls.Count > 0) && (!IsDirectorySetToHome()))
            {
                SetDirectoryToHome(((DirectoryItem)_PanelDirectories.Controls[0]).DirectoryID);
            }
        }
        #endregion

        #region OnSaveDirectory
        /// <summary>
        /// Stores an item's path and home flag through SaveDirectoryItem.
        /// </summary>
        internal void SaveCurrentDirectory(int directoryID, string directory, bool isHome)
        {
            SaveDirectoryItem(directoryID, directory, isHome);
        }
        #endregion

        #region OnSelectDirectory
        /// <summary>
        /// Makes the directory current and shows its stored permissions. The flag is held true
        /// while marks are set, so _checkedList_ItemCheck does not validate paths or write rows.
        /// </summary>
        internal void SelectDirectory(DirectoryItem e)
        {
            if (DirectorySelected != null)
            {
                DirectorySelected(this, e.DirectoryID);
            }
            ClearCheckBox(_checkedListFiles);
            ClearCheckBox(_checkedListDirectories);
            CurrentDirectoryID = e.DirectoryID;
            _IgnoreCheckItemEvent = true;
            _checkedListFiles.Enabled = true;
            _checkedListDirectories.Enabled = true;
            CheckCheckedListViewItems(_checkedListFiles, CurrentEmailAccountID, e.DirectoryID);
            CheckCheckedListViewItems(_checkedListDirectories, CurrentEmailAccountID, e.DirectoryID);
            _IgnoreCheckItemEvent = false;
        }
        #endregion

        #region OnDeleteEmailAddress
        /// <summary>
        /// Deletes the address's directories and permissions, then the row. When its item is found,
        /// the item is removed and the directory panel and lists are cleared. The remaining items
        /// are restacked.
        /// </summary>
        internal void DelEmailAddress(EmailAddressItem e)
        {
            PropertyData.EmailAddressRow emailAddress = 
                _PropertyData.EmailAddress.FindByEmailAccountIDID(CurrentEmailAccountID, e.EmailAddressID);
            if (emailAddress != null)
            {
                ToggleDirectory(emailAddress.ID, false);
                emailAddress.Delete();
            }


            for (int i = 0; i < _PanelEmailAddresses.Controls.Count; i++)
            {
                if (((EmailAddressItem)_PanelEmailAddresses.Controls[i]).EmailAddressID == e.EmailAddressID)
                {
                    _PanelEmailAddresses.Controls.Remove(_PanelEmailAddresses.Controls[i]);

                    _PanelDirectories.Controls.Clear();
                    ClearCheckBox(_checkedListFiles);
                    ClearCheckBox(_checkedListDirectories);
                    _checkedListFiles.Enabled = false;
                    _checkedListDirectories.Enabled = false;
                    break;
                }
            }

            ReArrangeController(_PanelEmailAddresses);
        }

        #endregion

        #region OnSaveEmailAddress
        /// <summary>
        /// Stores an item's address text through UpdateEmailAddressItem.
        /// </summary>
        internal void SaveCurrentEmailAddress(int emailAddressID, string emailAddress)
        {
            UpdateEmailAddressItem(emailAddressID, emailAddress);
        }

        #endregion

        #region OnSelectEmailAddress
        /// <summary>
        /// Makes the address current and enables adding directories. The permission lists stay
        /// disabled until LoadDirectory sets up a directory or all-directories mode.
        /// </summary>
        internal void SelectEmailAddress(EmailAddressItem e)
        {
            if (EmailAddressSelected != null)
            {
                EmailAddressSelected(this, e.EmailAddressID);
            }
            CurrentEmailAddressID = e.EmailAddressID;
            _cbAllDirectories.Enabled = true;
            _cmdAddDirectory.Enabled = true;

            _checkedListFiles.Enabled = false;
            _checkedListDirectories.Enabled = false;
            LoadDirectory();
        }
        #endregion

        #region _cmdGenerateKey_Click
        private void _cmdGenerateKey_Click(object sender, EventArgs e)
        {
            // Guid.ToString gives 36 characters with four hyphens, so the key is 32 hexadecimal
            // characters. It is stored only when Save copies the text into Settings.
            _txtEncryptionKey.Text = System.Guid.NewGuid().ToString().Replace("-", "");
        }
        #endregion

        #endregion
    }
}
