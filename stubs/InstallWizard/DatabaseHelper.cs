// Stand-in for the install wizard host's DatabaseHelper, on MariaDB through MySqlConnector: TableExists,
// GetSetting (the rows of tblInstallSetting, which the plug-ins' scripts write) and ExecuteNonQueryBatch,
// which runs a script as one batch. The host has no SQL Server transaction to give (it passes null), so
// the transaction argument is not used; MariaDB commits each statement of a script.
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using MySqlConnector;

namespace EPiServer.Install.Wizard.Data
{
    public class DatabaseHelper
    {
        /// <summary>
        /// The database the user chose, set by the host.
        /// </summary>
        public static string ConnectionString { get; set; }

        public static bool TableExists(string tableName) {
            return Convert.ToInt32(GetScalar("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @p", tableName)) > 0;
        }

        /// <summary>
        /// The value of a setting, or null when it (or the settings table) is missing.
        /// </summary>
        public static object GetSetting(string name) {
            if (!TableExists("tblInstallSetting"))
                return null;
            object value = GetScalar("SELECT Value FROM tblInstallSetting WHERE Name = @p", name);
            return value is DBNull ? null : value;
        }

        private static object GetScalar(string sql, string value) {
            using (MySqlConnection connection = new MySqlConnection(ConnectionString)) {
                connection.Open();
                MySqlCommand command = new MySqlCommand(sql, connection);
                command.Parameters.AddWithValue("@p", value);
                return command.ExecuteScalar();
            }
        }

        public void ExecuteNonQueryBatch(StreamReader reader, SqlTransaction transaction) {
            ExecuteNonQueryBatch(reader, transaction, null);
        }

        /// <summary>
        /// Runs the script after replacing each key of replacements with its value.
        /// </summary>
        public void ExecuteNonQueryBatch(StreamReader reader, SqlTransaction transaction, NameValueCollection replacements) {
            string script = reader.ReadToEnd();
            if (replacements != null)
                foreach (string key in replacements)
                    script = script.Replace(key, replacements[key]);
            using (MySqlConnection connection = new MySqlConnection(ConnectionString)) {
                connection.Open();
                new MySqlCommand(script, connection).ExecuteNonQuery();
            }
        }
    }
}
