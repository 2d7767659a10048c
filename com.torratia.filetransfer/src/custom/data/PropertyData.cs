/*
 * Builds a typed ADO.NET data set of five tables. EmailAddress rows own Directories rows, and
 * Directories rows own EmailAddressPermissions rows, each link made through a nested relation.
 * Permission and Settings stand alone. The generic TypedTable base supplies row typing, foreach
 * enumeration, column helpers with defaults, auto IDs and lookup by primary key. Each concrete
 * table adds its columns and key, plus typed New, Add and Find methods. Row classes read and write
 * columns by name through casting properties, and the two child row classes reach their parent row
 * through the relation names set in the constructor.
 */
using System;
using System.Data;

namespace com.torratia.filetransfer.custom.data
{
    /// <summary>
    /// The file-transfer permission data: senders per account, their directories, the
    /// permissions on each directory, the permission list and the settings. Columns are read by
    /// name, so copies and clones of the data set need no extra set-up.
    /// </summary>
    public class PropertyData : DataSet
    {
        public PropertyData()
        {
            DataSetName = "PropertyData";
            // The tables must be added before the relations, because the relation lines reach
            // their columns through the properties below, which look tables up in Tables by name.
            Tables.Add(new PermissionDataTable());
            Tables.Add(new EmailAddressDataTable());
            Tables.Add(new DirectoriesDataTable());
            Tables.Add(new EmailAddressPermissionsDataTable());
            Tables.Add(new SettingsDataTable());
            // Added with constraints, so a unique constraint is put on the parent ID column and a
            // foreign key on the child column. Adding a Directories row whose EmailAddressID
            // matches no EmailAddress ID throws InvalidConstraintException, while DBNull is
            // accepted. Nested makes WriteXml place each child inside its parent element.
            Relations.Add("EmailAddress_Directories", EmailAddress.Columns["ID"], Directories.Columns["EmailAddressID"]).Nested = true;
            Relations.Add("Directories_EmailAddressPermissions", Directories.Columns["ID"], EmailAddressPermissions.Columns["DirectoryID"]).Nested = true;
        }

        /// <summary>
        /// Each property looks its table up by name on every call. The cast throws if the table
        /// under that name is not of the typed class.
        /// </summary>
        public PermissionDataTable Permission { get { return (PermissionDataTable)Tables["Permission"]; } }
        public EmailAddressDataTable EmailAddress { get { return (EmailAddressDataTable)Tables["EmailAddress"]; } }
        public DirectoriesDataTable Directories { get { return (DirectoriesDataTable)Tables["Directories"]; } }
        public EmailAddressPermissionsDataTable EmailAddressPermissions { get { return (EmailAddressPermissionsDataTable)Tables["EmailAddressPermissions"]; } }
        public SettingsDataTable Settings { get { return (SettingsDataTable)Tables["Settings"]; } }

        /// <summary>A typed table: its rows are of type TRow, made by the given constructor.</summary>
        public abstract class TypedTable<TRow> : DataTable, System.Collections.IEnumerable where TRow : DataRow
        {
            protected TypedTable(string name) : base(name) { }
            /// <summary>
            /// Lets foreach run over the table itself. The items arrive as object and are cast to
            /// the row class by the caller.
            /// </summary>
            public System.Collections.IEnumerator GetEnumerator() { return Rows.GetEnumerator(); }
            /// <summary>
            /// The default value fills new rows, so string columns start as "" and bool columns as
            /// false, and the typed getters can cast them. Columns given DBNull.Value stay empty
            /// until set.
            /// </summary>
            protected DataColumn Add(string name, Type type, object defaultValue)
            {
                DataColumn column = Columns.Add(name, type);
                column.DefaultValue = defaultValue;
                return column;
            }
            /// <summary>
            /// IDs are assigned automatically on new rows, starting at 0 and rising by 1 as the
            /// seed and step are not changed. The first three rows get 0, 1 and 2.
            /// </summary>
            protected DataColumn AddAutoID()
            {
                DataColumn column = Columns.Add("ID", typeof(int));
                column.AutoIncrement = true;
                column.AllowDBNull = false;
                return column;
            }
            protected override Type GetRowType() { return typeof(TRow); }
            /// <summary>
            /// Clone and Copy create the new table through this method, so the copy is of the same
            /// typed class and keeps producing typed rows.
            /// </summary>
            protected override DataTable CreateInstance() { return (DataTable)Activator.CreateInstance(GetType()); }
            /// <summary>
            /// Key values must be given in the order of the PrimaryKey columns. Rows.Find returns
            /// null when no row matches, and the cast then also yields null.
            /// </summary>
            protected TRow FindRow(params object[] key) { return (TRow)Rows.Find(key); }
        }

        public class PermissionDataTable : TypedTable<PermissionRow>
        {
            public PermissionDataTable() : base("Permission")
            {
                // Permission IDs are not generated, so each row needs an ID set before Rows.Add.
                // Setting PrimaryKey makes the column non-nullable, so a row left at DBNull is
                // rejected, as is a repeated ID.
                PrimaryKey = new DataColumn[] { Add("ID", typeof(int), DBNull.Value) };
                Add("Description", typeof(string), "");
                Add("FileDirectoryType", typeof(string), "");
            }
            public PermissionRow NewPermissionRow() { return (PermissionRow)NewRow(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new PermissionRow(builder); }
        }

        public class EmailAddressDataTable : TypedTable<EmailAddressRow>
        {
            public EmailAddressDataTable() : base("EmailAddress")
            {
                DataColumn id = AddAutoID();
                // The key is (EmailAccountID, ID), in the same order as the arguments of
                // FindByEmailAccountIDID. For example, FindByEmailAccountIDID(3, 0) finds the row
                // of account 3 with ID 0. EmailAccountID has no default, so it must be set before
                // Rows.Add.
                PrimaryKey = new DataColumn[] { Add("EmailAccountID", typeof(int), DBNull.Value), id };
                Add("EmailAddress", typeof(string), "");
            }
            public EmailAddressRow NewEmailAddressRow() { return (EmailAddressRow)NewRow(); }
            public void AddEmailAddressRow(EmailAddressRow row) { Rows.Add(row); }
            public EmailAddressRow FindByEmailAccountIDID(int emailAccountID, int id) { return FindRow(emailAccountID, id); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new EmailAddressRow(builder); }
        }

        public class DirectoriesDataTable : TypedTable<DirectoriesRow>
        {
            public DirectoriesDataTable() : base("Directories")
            {
                PrimaryKey = new DataColumn[] { AddAutoID() };
                // This column holds the EmailAddress row's ID only, not its account ID. The
                // relation therefore links a directory to an address by ID alone.
                Add("EmailAddressID", typeof(int), DBNull.Value);
                Add("Directory", typeof(string), "");
                Add("IsHome", typeof(bool), false);
            }
            public DirectoriesRow NewDirectoriesRow() { return (DirectoriesRow)NewRow(); }
            public void AddDirectoriesRow(DirectoriesRow row) { Rows.Add(row); }
            public DirectoriesRow FindByID(int id) { return FindRow(id); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new DirectoriesRow(builder); }
        }

        public class EmailAddressPermissionsDataTable : TypedTable<EmailAddressPermissionsRow>
        {
            public EmailAddressPermissionsDataTable() : base("EmailAddressPermissions")
            {
                // The key holds one row per pair of directory and permission, so adding the same
                // pair twice throws ConstraintException. Both columns must be set before Rows.Add.
                PrimaryKey = new DataColumn[] { Add("DirectoryID", typeof(int), DBNull.Value), Add("PermissionID", typeof(int), DBNull.Value) };
            }
            public EmailAddressPermissionsRow NewEmailAddressPermissionsRow() { return (EmailAddressPermissionsRow)NewRow(); }
            public void AddEmailAddressPermissionsRow(EmailAddressPermissionsRow row) { Rows.Add(row); }
            public EmailAddressPermissionsRow FindByDirectoryIDPermissionID(int directoryID, int permissionID) { return FindRow(directoryID, permissionID); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new EmailAddressPermissionsRow(builder); }
        }

        public class SettingsDataTable : TypedTable<SettingsRow>
        {
            public SettingsDataTable() : base("Settings")
            {
                // The table has no primary key, so any number of rows may be added and no Find
                // method is offered.
                Add("EncryptionKey", typeof(string), "");
                Add("AllowEncryptionKeyRetrieval", typeof(bool), false);
            }
            public SettingsRow NewSettingsRow() { return (SettingsRow)NewRow(); }
            public void AddSettingsRow(SettingsRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SettingsRow(builder); }
        }

        public class PermissionRow : DataRow
        {
            internal PermissionRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// A getter casts the stored value directly, so it throws while its column is still
            /// DBNull.
            /// </summary>
            public int ID { get { return (int)this["ID"]; } set { this["ID"] = value; } }
            public string Description { get { return (string)this["Description"]; } set { this["Description"] = value; } }
            public string FileDirectoryType { get { return (string)this["FileDirectoryType"]; } set { this["FileDirectoryType"] = value; } }
        }

        public class EmailAddressRow : DataRow
        {
            internal EmailAddressRow(DataRowBuilder builder) : base(builder) { }
            public int ID { get { return (int)this["ID"]; } set { this["ID"] = value; } }
            public int EmailAccountID { get { return (int)this["EmailAccountID"]; } set { this["EmailAccountID"] = value; } }
            public string EmailAddress { get { return (string)this["EmailAddress"]; } set { this["EmailAddress"] = value; } }
        }

        public class DirectoriesRow : DataRow
        {
            internal DirectoriesRow(DataRowBuilder builder) : base(builder) { }
            public int ID { get { return (int)this["ID"]; } set { this["ID"] = value; } }
            public int EmailAddressID { get { return (int)this["EmailAddressID"]; } set { this["EmailAddressID"] = value; } }
            public string Directory { get { return (string)this["Directory"]; } set { this["Directory"] = value; } }
            public bool IsHome { get { return (bool)this["IsHome"]; } set { this["IsHome"] = value; } }
            public EmailAddressRow EmailAddressRow
            {
                // Returns null when EmailAddressID is DBNull or matches no EmailAddress ID. The
                // setter copies the parent's ID into EmailAddressID through the named relation.
                get { return (EmailAddressRow)GetParentRow("EmailAddress_Directories"); }
                set { SetParentRow(value, Table.DataSet.Relations["EmailAddress_Directories"]); }
            }
        }

        public class EmailAddressPermissionsRow : DataRow
        {
            internal EmailAddressPermissionsRow(DataRowBuilder builder) : base(builder) { }
            public int DirectoryID { get { return (int)this["DirectoryID"]; } set { this["DirectoryID"] = value; } }
            public int PermissionID { get { return (int)this["PermissionID"]; } set { this["PermissionID"] = value; } }
            public DirectoriesRow DirectoriesRow
            {
                // Works the same way as DirectoriesRow.EmailAddressRow, over DirectoryID and the
                // Directories ID.
                get { return (DirectoriesRow)GetParentRow("Directories_EmailAddressPermissions"); }
                set { SetParentRow(value, Table.DataSet.Relations["Directories_EmailAddressPermissions"]); }
            }
        }

        public class SettingsRow : DataRow
        {
            internal SettingsRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// On a new row these columns start as "" and false from the column defaults, so the
            /// casts hold until a value is loaded as DBNull.
            /// </summary>
            public string EncryptionKey { get { return (string)this["EncryptionKey"]; } set { this["EncryptionKey"] = value; } }
            public bool AllowEncryptionKeyRetrieval { get { return (bool)this["AllowEncryptionKeyRetrieval"]; } set { this["AllowEncryptionKeyRetrieval"] = value; } }
        }
    }
}
