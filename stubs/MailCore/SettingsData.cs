// Stand-in for the mail library's typed DataSet EPiServer.Mail.Core.SettingsData (EPiServerMail.config):
// an EPiServerMail row with the settings the installer writes, and its nested SMTPServer rows.
using System;
using System.Data;

namespace EPiServer.Mail.Core
{
    public class SettingsData : DataSet
    {
        public SettingsData() {
            DataSetName = "SettingsData";
            Tables.Add(new EPiServerMailDataTable());
            Tables.Add(new SMTPServerDataTable());
            Relations.Add(new DataRelation("EPiServerMail_SMTPServer", EPiServerMail.Columns["EPiServerMail_Id"], Tables["SMTPServer"].Columns["EPiServerMail_Id"]) { Nested = true });
        }

        public EPiServerMailDataTable EPiServerMail {
            get { return (EPiServerMailDataTable)Tables["EPiServerMail"]; }
        }

        private static DataColumn HiddenKey(bool unique) {
            DataColumn column = new DataColumn("EPiServerMail_Id", typeof(int), null, MappingType.Hidden);
            column.AutoIncrement = unique;
            column.Unique = unique;
            return column;
        }

        public class EPiServerMailDataTable : DataTable
        {
            public EPiServerMailDataTable() : base("EPiServerMail") {
                Columns.Add(HiddenKey(true));
                foreach (string name in new string[] { "BrokerName", "BrokerHostName", "DefaultFromAddress", "DefaultFromName", "GoMailURL", "GoMailImageURL", "EPiServerMailFromAddress", "EditorWebServiceUrl" })
                    Columns.Add(name, typeof(string));
            }

            protected override Type GetRowType() {
                return typeof(EPiServerMailRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new EPiServerMailRow(builder);
            }
        }

        public class SMTPServerDataTable : DataTable
        {
            public SMTPServerDataTable() : base("SMTPServer") {
                Columns.Add("Name", typeof(string));
                Columns.Add(HiddenKey(false));
            }

            protected override Type GetRowType() {
                return typeof(SMTPServerRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new SMTPServerRow(builder);
            }
        }

        public class EPiServerMailRow : DataRow
        {
            internal EPiServerMailRow(DataRowBuilder builder) : base(builder) {
            }

            public string BrokerName { get { return (string)this["BrokerName"]; } set { this["BrokerName"] = value; } }
            public string BrokerHostName { get { return (string)this["BrokerHostName"]; } set { this["BrokerHostName"] = value; } }
            public string DefaultFromAddress { get { return (string)this["DefaultFromAddress"]; } set { this["DefaultFromAddress"] = value; } }
            public string DefaultFromName { get { return (string)this["DefaultFromName"]; } set { this["DefaultFromName"] = value; } }
            public string GoMailURL { get { return (string)this["GoMailURL"]; } set { this["GoMailURL"] = value; } }
            public string GoMailImageURL { get { return (string)this["GoMailImageURL"]; } set { this["GoMailImageURL"] = value; } }
            public string EPiServerMailFromAddress { get { return (string)this["EPiServerMailFromAddress"]; } set { this["EPiServerMailFromAddress"] = value; } }
            public string EditorWebServiceUrl { get { return (string)this["EditorWebServiceUrl"]; } set { this["EditorWebServiceUrl"] = value; } }

            public SMTPServerRow[] GetSMTPServerRows() {
                return (SMTPServerRow[])GetChildRows(Table.DataSet.Relations["EPiServerMail_SMTPServer"]);
            }
        }

        public class SMTPServerRow : DataRow
        {
            internal SMTPServerRow(DataRowBuilder builder) : base(builder) {
            }

            public string Name { get { return (string)this["Name"]; } set { this["Name"] = value; } }
        }
    }
}
