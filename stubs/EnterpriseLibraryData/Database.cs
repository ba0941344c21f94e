// Stand-in for the Enterprise Library Data Access Application Block (Database, DatabaseFactory):
// only the members GarlaZa.Core.Data.DatabaseHandler calls. The real work is done by MySqlConnector
// against MariaDB.
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Text;
using MySqlConnector;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class Database
    {
        private readonly string m_connectionString;

        public Database(string connectionString) {
            m_connectionString = connectionString;
        }

        public DbConnection CreateConnection() {
            return new MySqlConnection(m_connectionString);
        }

        /// <summary>
        /// A call of the stored procedure whose arguments are bound by position: @p0, @p1, ...
        /// </summary>
        public DbCommand GetStoredProcCommand(string storedProcedureName, params object[] parameterValues) {
            StringBuilder sql = new StringBuilder("CALL ").Append(storedProcedureName).Append('(');
            MySqlCommand command = new MySqlCommand();
            int count = parameterValues == null ? 0 : parameterValues.Length;
            for (int i = 0; i < count; i++) {
                string name = BuildParameterName("p" + i);
                sql.Append(i == 0 ? "" : ", ").Append(name);
                command.Parameters.AddWithValue(name, parameterValues[i] ?? DBNull.Value);
            }
            command.CommandText = sql.Append(')').ToString();
            return command;
        }

        public DbCommand GetSqlStringCommand(string query) {
            return new MySqlCommand(query);
        }

        public string BuildParameterName(string name) {
            return name.StartsWith("@") ? name : "@" + name;
        }
    }

    public static class DatabaseFactory
    {
        /// <summary>
        /// The database of the named connection string; an unknown name throws a ConfigurationErrorsException.
        /// </summary>
        public static Database CreateDatabase(string name) {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
            if (settings == null)
                throw new ConfigurationErrorsException("The connection string '" + name + "' is not configured.");
            return new Database(settings.ConnectionString);
        }
    }
}
