/*
 * Holds the account and filter settings as one typed DataSet of four tables. Each table comes from
 * the generic PersistDataTable, which adds an auto-numbered integer ID key and then the named
 * columns with their defaults. The two relations tie each condition row and each action row to a
 * filter by FilterID. Relations.Add with columns also creates foreign-key constraints, so a choice
 * row's FilterID must name an existing filter, and by the default cascade rule deleting a filter
 * deletes its choices. Typed row classes expose each column as a property.
 */
using System;
using System.Data;

namespace com.torratia.emaillibrary
{
    /// <summary>
    /// The mail accounts and their filters: tables EmailAccounts, Filters, FilterMatchChoices and
    /// ActionMatchChoices, each filter's choices reached through the relations
    /// "Filters_FilterMatchChoices" and "Filters_ActionMatchChoices". It is kept as plain DataSet XML
    /// (WriteXml/ReadXml).
    /// </summary>
    public class Persist : DataSet
    {
        public EmailAccountsDataTable EmailAccounts { get; private set; }
        public FiltersDataTable Filters { get; private set; }
        public FilterMatchChoicesDataTable FilterMatchChoices { get; private set; }
        public ActionMatchChoicesDataTable ActionMatchChoices { get; private set; }

        public Persist()
        {
            DataSetName = "Persist";
            // Tables are added before the relations because a relation's columns must belong to
            // tables already in this DataSet.
            Tables.Add(EmailAccounts = new EmailAccountsDataTable());
            Tables.Add(Filters = new FiltersDataTable());
            Tables.Add(FilterMatchChoices = new FilterMatchChoicesDataTable());
            Tables.Add(ActionMatchChoices = new ActionMatchChoicesDataTable());
            // Creates a foreign-key constraint as well. Adding a FilterMatchChoices row whose
            // FilterID matches no Filters row throws InvalidConstraintException while constraints
            // are enforced. The default FilterID of 0 passes only if a filter with ID 0 exists.
            Relations.Add("Filters_FilterMatchChoices", Filters.Columns["ID"], FilterMatchChoices.Columns["FilterID"]);
            Relations.Add("Filters_ActionMatchChoices", Filters.Columns["ID"], ActionMatchChoices.Columns["FilterID"]);
        }

        /// <summary>A table keyed by an auto-numbered ID whose rows are of type TRow.</summary>
        public class PersistDataTable<TRow> : DataTable where TRow : DataRow
        {
            readonly Func<DataRowBuilder, TRow> _newRow;

            /// <summary>
            /// newRow builds the typed row; the table calls it through NewRowFromBuilder whenever
            /// it creates a row, NewRow and ReadXml included.
            /// </summary>
            protected PersistDataTable(string tableName, Func<DataRowBuilder, TRow> newRow, params object[] columns) : base(tableName)
            {
                _newRow = newRow;
                DataColumn id = Columns.Add("ID", typeof(int));
                // Seed 0 with the default step of 1 numbers rows 0, 1, 2 in order of creation, so
                // the first row of a new table gets ID 0.
                id.AutoIncrement = true;
                id.AutoIncrementSeed = 0;
                // The primary key is what lets FindByID use Rows.Find; it also rejects a second
                // row with the same ID.
                PrimaryKey = new DataColumn[] { id };
                // columns holds name, type, default value triples.
                for (int i = 0; i < columns.Length; i += 3)
                    Columns.Add((string)columns[i], (Type)columns[i + 1]).DefaultValue = columns[i + 2];
            }

            /// <summary>
            /// Rows.Find gives null for an unknown ID, and the cast lets null through, so callers
            /// must check the result.
            /// </summary>
            public TRow FindByID(int id) { return (TRow)Rows.Find(id); }
            /// <summary>
            /// Reports TRow as the table's row type.
            /// </summary>
            protected override Type GetRowType() { return typeof(TRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return _newRow(builder); }
        }

        public class EmailAccountsDataTable : PersistDataTable<EmailAccountsRow>
        {
            /// <summary>
            /// New accounts default to incoming port 110, outgoing port 25, no SSL and 0 days back,
            /// with every text field empty.
            /// </summary>
            public EmailAccountsDataTable() : base("EmailAccounts", b => new EmailAccountsRow(b),
                "EmailAccountName", typeof(string), "", "EmailAddress", typeof(string), "",
                "EmailServerType", typeof(string), "", "EmailReadStatus", typeof(string), "",
                "EmailIncomingServerAddress", typeof(string), "", "EmailIncomingServerPort", typeof(int), 110,
                "EmailOutgoingServerAddress", typeof(string), "", "EmailOutgoingServerPort", typeof(int), 25,
                "EmailServerUseSSL", typeof(bool), false, "EmailUserName", typeof(string), "",
                "EmailPassword", typeof(string), "", "EmailRetrievalNumberOfDaysBack", typeof(int), 0) { }
        }

        public class FiltersDataTable : PersistDataTable<FiltersRow>
        {
            /// <summary>
            /// New filters default to account 0, enabled, FilterMatchCondition 0 and SortOrder 0.
            /// </summary>
            public FiltersDataTable() : base("Filters", b => new FiltersRow(b),
                "EmailAccountID", typeof(int), 0, "FilterName", typeof(string), "", "Enabled", typeof(bool), true,
                "FilterMatchCondition", typeof(int), 0, "SortOrder", typeof(int), 0) { }
        }

        public class FilterMatchChoicesDataTable : PersistDataTable<FilterMatchChoicesRow>
        {
            /// <summary>
            /// Each condition row keeps the same fields as a UserSelectedFilterItem, plus the
            /// owning filter's ID.
            /// </summary>
            public FilterMatchChoicesDataTable() : base("FilterMatchChoices", b => new FilterMatchChoicesRow(b),
                "FilterID", typeof(int), 0, "FilterObjectID", typeof(int), 0, "FilterObjectOperatorID", typeof(int), 0,
                "Value", typeof(string), "") { }
        }

        public class ActionMatchChoicesDataTable : PersistDataTable<ActionMatchChoicesRow>
        {
            /// <summary>
            /// Action rows keep the action ID as an int and the target and value as text, the same
            /// shape as UserSelectedActionItem.
            /// </summary>
            public ActionMatchChoicesDataTable() : base("ActionMatchChoices", b => new ActionMatchChoicesRow(b),
                "FilterID", typeof(int), 0, "FilterActionID", typeof(int), 0, "FilterActionTarget", typeof(string), "",
                "FilterActionValue", typeof(string), "") { }
        }

        public class EmailAccountsRow : DataRow
        {
            internal EmailAccountsRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// The getters cast the stored object directly, so a column set to DBNull throws
            /// InvalidCastException on read instead of giving a default.
            /// </summary>
            public int ID { get { return (int)this["ID"]; } set { this["ID"] = value; } }
            public string EmailAccountName { get { return (string)this["EmailAccountName"]; } set { this["EmailAccountName"] = value; } }
            public string EmailAddress { get { return (string)this["EmailAddress"]; } set { this["EmailAddress"] = value; } }
            public string EmailServerType { get { return (string)this["EmailServerType"]; } set { this["EmailServerType"] = value; } }
            public string EmailReadStatus { get { return (string)this["EmailReadStatus"]; } set { this["EmailReadStatus"] = value; } }
            public string EmailIncomingServerAddress { get { return (string)this["EmailIncomingServerAddress"]; } set { this["EmailIncomingServerAddress"] = value; } }
            public int EmailIncomingServerPort { get { return (int)this["EmailIncomingServerPort"]; } set { this["EmailIncomingServerPort"] = value; } }
            public string EmailOutgoingServerAddress { get { return (string)this["EmailOutgoingServerAddress"]; } set { this["EmailOutgoingServerAddress"] = value; } }
            public int EmailOutgoingServerPort { get { return (int)this["EmailOutgoingServerPort"]; } set { this["EmailOutgoingServerPort"] = value; } }
            public bool EmailServerUseSSL { get { return (bool)this["EmailServerUseSSL"]; } set { this["EmailServerUseSSL"] = value; } }
            public string EmailUserName { get { return (string)this["EmailUserName"]; } set { this["EmailUserName"] = value; } }
            public string EmailPassword { get { return (string)this["EmailPassword"]; } set { this["EmailPassword"] = value; } }
            public int EmailRetrievalNumberOfDaysBack { get { return (int)this["EmailRetrievalNumberOfDaysBack"]; } set { this["EmailRetrievalNumberOfDaysBack"] = value; } }
        }

        public class FiltersRow : DataRow
        {
            internal FiltersRow(DataRowBuilder builder) : base(builder) { }
            public int ID { get { return (int)this["ID"]; } set { this["ID"] = value; } }
            /// <summary>
            /// A plain column; no relation links it to EmailAccounts.
            /// </summary>
            public int EmailAccountID { get { return (int)this["EmailAccountID"]; } set { this["EmailAccountID"] = value; } }
            public string FilterName { get { return (string)this["FilterName"]; } set { this["FilterName"] = value; } }
            public bool Enabled { get { return (bool)this["Enabled"]; } set { this["Enabled"] = value; } }
            public int FilterMatchCondition { get { return (int)this["FilterMatchCondition"]; } set { this["FilterMatchCondition"] = value; } }
            /// <summary>
            /// SortOrder is only stored here; nothing in this class orders rows by it.
            /// </summary>
            public int SortOrder { get { return (int)this["SortOrder"]; } set { this["SortOrder"] = value; } }
        }

        public class FilterMatchChoicesRow : DataRow
        {
            internal FilterMatchChoicesRow(DataRowBuilder builder) : base(builder) { }
            public int ID { get { return (int)this["ID"]; } set { this["ID"] = value; } }
            public int FilterID { get { return (int)this["FilterID"]; } set { this["FilterID"] = value; } }
            public int FilterObjectID { get { return (int)this["FilterObjectID"]; } set { this["FilterObjectID"] = value; } }
            public int FilterObjectOperatorID { get { return (int)this["FilterObjectOperatorID"]; } set { this["FilterObjectOperatorID"] = value; } }
            public string Value { get { return (string)this["Value"]; } set { this["Value"] = value; } }
        }

        public class ActionMatchChoicesRow : DataRow
        {
            internal ActionMatchChoicesRow(DataRowBuilder builder) : base(builder) { }
            public int ID { get { return (int)this["ID"]; } set { this["ID"] = value; } }
            public int FilterID { get { return (int)this["FilterID"]; } set { this["FilterID"] = value; } }
            public int FilterActionID { get { return (int)this["FilterActionID"]; } set { this["FilterActionID"] = value; } }
            public string FilterActionTarget { get { return (string)this["FilterActionTarget"]; } set { this["FilterActionTarget"] = value; } }
            public string FilterActionValue { get { return (string)this["FilterActionValue"]; } set { this["FilterActionValue"] = value; } }
        }
    }
}
