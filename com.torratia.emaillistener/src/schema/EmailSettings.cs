/*
 * Defines a typed ADO.NET data set with one table, EmailProvider, whose ten columns hold a domain,
 * a sort order, the incoming server type, address and port, the outgoing address and port, and
 * three login and SSL flags. The constructor builds the table and registers it in Tables. The
 * table's GetRowType and NewRowFromBuilder overrides make every row it creates an
 * EmailProviderRow, so callers can cast rows and read them through typed properties instead of
 * column names.
 */
using System;
using System.Data;

namespace com.torratia.emaillistener.schema
{
    /// <summary>
    /// Typed data set of known mail providers: the settings to try for an address's domain, in
    /// SortOrder. Read from EmailProviders.xml by NetworkHelper.SearchEmailSettings.
    /// </summary>
    public class EmailSettings : DataSet
    {
        /// <summary>
        /// Set by the constructor to the same instance it adds to Tables, so rows reached through
        /// this field and through Tables["EmailProvider"] are the same rows.
        /// </summary>
        public EmailProviderDataTable EmailProvider;

        public EmailSettings()
        {
            DataSetName = "EmailSettings";
            EmailProvider = new EmailProviderDataTable();
            // Registering the table is what lets the data set's ReadXml and WriteXml handle
            // EmailProvider elements; the field alone would not.
            Tables.Add(EmailProvider);
        }

        public class EmailProviderDataTable : DataTable
        {
            public EmailProviderDataTable()
                : base("EmailProvider")
            {
                // No primary key or default values are set, so duplicate domains are allowed and
                // any cell not filled stays DBNull.
                Columns.Add("Domain", typeof(string));
                Columns.Add("SortOrder", typeof(int));
                Columns.Add("ServerIncomingType", typeof(string));
                Columns.Add("ServerIncomingAddress", typeof(string));
                Columns.Add("ServerIncomingPort", typeof(int));
                Columns.Add("ServerOutgoingAddress", typeof(string));
                Columns.Add("ServerOutgoingPort", typeof(int));
                Columns.Add("UserNameIsFullEmailAddress", typeof(bool));
                Columns.Add("OutgoingUseSSL", typeof(bool));
                Columns.Add("OutgoingRequiresAuthentication", typeof(bool));
            }

            /// <summary>
            /// DataTable asks for the row type here, so typed row arrays and Select results are
            /// created as EmailProviderRow.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(EmailProviderRow);
            }

            /// <summary>
            /// DataTable calls this whenever it creates a row, through NewRow or while loading XML,
            /// so every row in this table can be cast to EmailProviderRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new EmailProviderRow(builder);
            }
        }

        public class EmailProviderRow : DataRow
        {
            internal EmailProviderRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            /// <summary>
            /// Each property casts the stored object directly, so reading a column that still holds
            /// DBNull throws InvalidCastException instead of returning null or 0.
            /// </summary>
            public string Domain { get { return (string)this["Domain"]; } set { this["Domain"] = value; } }
            public int SortOrder { get { return (int)this["SortOrder"]; } set { this["SortOrder"] = value; } }
            public string ServerIncomingType { get { return (string)this["ServerIncomingType"]; } set { this["ServerIncomingType"] = value; } }
            public string ServerIncomingAddress { get { return (string)this["ServerIncomingAddress"]; } set { this["ServerIncomingAddress"] = value; } }
            public int ServerIncomingPort { get { return (int)this["ServerIncomingPort"]; } set { this["ServerIncomingPort"] = value; } }
            public string ServerOutgoingAddress { get { return (string)this["ServerOutgoingAddress"]; } set { this["ServerOutgoingAddress"] = value; } }
            public int ServerOutgoingPort { get { return (int)this["ServerOutgoingPort"]; } set { this["ServerOutgoingPort"] = value; } }
            public bool UserNameIsFullEmailAddress { get { return (bool)this["UserNameIsFullEmailAddress"]; } set { this["UserNameIsFullEmailAddress"] = value; } }
            public bool OutgoingUseSSL { get { return (bool)this["OutgoingUseSSL"]; } set { this["OutgoingUseSSL"] = value; } }
            public bool OutgoingRequiresAuthentication { get { return (bool)this["OutgoingRequiresAuthentication"]; } set { this["OutgoingRequiresAuthentication"] = value; } }
        }
    }
}
