/*
 * Runs database calls through static helpers over Enterprise Library and keeps one shared
 * transaction per web request or logical call. The reader, scalar and non-query helpers all build
 * their command through GetCommand, which takes its connection from GetConnection: the connection
 * of the current transaction, or a newly opened one. The transaction is stored in
 * HttpContext.Items when a request is present and in CallContext otherwise, so BeginTransaction,
 * the commands that join it, and Commit or Rollback must run in that same context. Connections
 * opened outside a transaction are closed by FinalizeCommand or by the reader.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Runtime.Remoting.Messaging;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace GarlaZa.Core.Data
{
    public static class DatabaseHandler
    {
        /// <summary>
        /// Key for the transaction in both HttpContext.Items and CallContext.
        /// </summary>
        private static readonly string TRANSACTION_KEY = "GARLAZA_DB_TRANSACTION";
        private static readonly string DEFAULT_CONNECTION_STRING_NAME = "GarlaZa";
        /// <summary>
        /// Static cache, so the name is resolved on the first read and then shared by every request
        /// in the AppDomain.
        /// </summary>
        private static string m_connectionStringName = null;
        /// <summary>
        /// Positional names for text commands: p0, p1 and so on; BuildParameterName then adds the
        /// provider's prefix.
        /// </summary>
        private const string SQL_PARAM_FORMAT = "p{0}";

        private static string ConnectionStringName {
            get {
                if (m_connectionStringName == null) {
                    m_connectionStringName = GetConnectionStringName(DEFAULT_CONNECTION_STRING_NAME);
                }
                return m_connectionStringName;
            }
        }

        /// <summary>
        /// Gives "GarlaZa_&lt;site&gt;" when the code runs under an IIS site and that connection
        /// name is configured, and the default name in every other case.
        /// </summary>
        private static string GetConnectionStringName(string defaultConnection) {
            string applicationName = HttpRuntime.AppDomainAppId;
            // AppDomainAppId is null when no ASP.NET application hosts the code, as in a console
            // process.
            if (applicationName == null) return defaultConnection;
            // Pulls the site identifier out of an app id such as "/LM/W3SVC/3/ROOT", giving "3"
            // and the name "GarlaZa_3".
            Regex regularExpression = new Regex("W3SVC/([^/]+)/", RegexOptions.IgnoreCase);
            Match match = regularExpression.Match(applicationName);
            if (match.Success)
                applicationName = match.Groups[1].Value;
            else return defaultConnection; // auto connection string generator didn't work
            string connection = defaultConnection + "_" + applicationName;
            // Connection string needs to be defined in the configuration file with a custom connection name
            try {
                // The created Database is discarded; the call only probes whether the
                // configuration defines this name, throwing ConfigurationException when it does
                // not.
                DatabaseFactory.CreateDatabase(connection);
            } catch (ConfigurationException) {
                // Custom connection string not defined in the configuration file. Use default connection name
                return defaultConnection;
            }
            return connection;
        }

        /// <summary>
        /// Returns a connection to the database
        /// </summary>
        /// <param name="inTransaction">If true, the current transaction connection will be returned</param>
        public static DbConnection GetConnection(bool inTransaction) {
            DbConnection connection;
            // Joining an active transaction reuses its already open connection instead of opening
            // a second one.
            if (inTransaction && CurrentTransaction != null)
                connection = CurrentTransaction.Connection;
            else {
                Database database = DatabaseFactory.CreateDatabase(ConnectionStringName);
                connection = database.CreateConnection();
                connection.Open();
                // With inTransaction true and no active transaction, a transaction is started
                // implicitly and stored, so it must later be ended by Commit or Rollback.
                if (inTransaction) {
                    // In this case, we open a new transaction
                    DbTransaction newTransaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
                    CurrentTransaction = newTransaction;
                }
            }
            return connection;
        }

        /// <summary>
        /// Starts a DB transaction
        /// </summary>
        public static void BeginTransaction() {
            // Nested begins are refused; RunInTransaction checks InTransaction and joins the outer
            // transaction instead.
            if (InTransaction) throw new InvalidOperationException("There is already an active transaction.");
            GetConnection(true);
        }

        public static DbCommand GetCommand(bool inTransaction, string sp, params object[] args) {
            return GetCommand(inTransaction, sp, CommandType.StoredProcedure, args);
        }

        public static DbCommand GetCommand(bool inTransaction, string sp, CommandType commandType, params object[] args) {
            Database database = DatabaseFactory.CreateDatabase(ConnectionStringName);
            DbConnection connection = GetConnection(inTransaction);
            DbCommand command;
            try {
                // Null arguments become DBNull.Value so the parameters send SQL NULL.
                object[] parsedArgs = ReplaceNullWithDbNull(args);
                // Enterprise Library matches these values to the procedure's parameters by
                // position, so the argument order must follow the procedure's parameter order.
                if (commandType == CommandType.StoredProcedure)
                    command = database.GetStoredProcCommand(sp, parsedArgs);
                else if (commandType == CommandType.Text) {
                    command = database.GetSqlStringCommand(sp);
                    // Binds the arguments by position, e.g. text "... WHERE A = @p0 AND B = @p1"
                    // with args (5, null) binds 5 to p0 and DBNull to p1.
                    for (int i = 0; i < parsedArgs.Length; i++) {
                        DbParameter parameter = command.CreateParameter();
                        parameter.ParameterName = database.BuildParameterName(string.Format(SQL_PARAM_FORMAT, i));
                        parameter.Value = parsedArgs[i];
                        command.Parameters.Add(parameter);
                    }
                } else throw new NotSupportedException("Only CommandType.StoredProcedure and CommandType.Text are supported.");
            } catch {
                // The caller gets no command to close the connection through.
                if (!inTransaction) connection.Close();
                throw;
            }
            // The command runs on the connection from GetConnection, so a joined transaction and
            // its command share one connection.
            command.Connection = connection;
            // If we are handling a transaction, manually assign the transaction to the command
            if (inTransaction) command.Transaction = CurrentTransaction;
            return command;
        }

        /// <summary>
        /// Passing InTransaction makes these overloads join any active transaction without the
        /// caller asking.
        /// </summary>
        public static DbCommand GetCommand(string sp, params object[] args) {
            return GetCommand(InTransaction, sp, args);
        }

        public static DbDataReader GetReader(bool inTransaction, string sp, params object[] args) {
            return GetReader(inTransaction, sp, CommandType.StoredProcedure, args);
        }

        public static DbDataReader GetReader(bool inTransaction, string sp, CommandType commandType, params object[] args) {
            DbCommand command = GetCommand(inTransaction, sp, commandType, args);
            try {
                // Inside a transaction, closing the reader must leave the shared connection open;
                // outside one, CloseConnection makes disposing the reader close the connection
                // GetCommand opened.
                if (inTransaction) return command.ExecuteReader();
                else return command.ExecuteReader(CommandBehavior.CloseConnection);
            } catch {
                // No reader exists to close the connection.
                FinalizeCommand(inTransaction, command);
                throw;
            }
        }

        public static DbDataReader GetReader(string sp, params object[] args) {
            return GetReader(InTransaction, sp, args);
        }

        public static DbDataReader GetReader(string sp, CommandType commandType, params object[] args) {
            return GetReader(InTransaction, sp, commandType, args);
        }

        public static object GetScalar(bool inTransaction, string sp, params object[] args) {
            return GetScalar(inTransaction, sp, CommandType.StoredProcedure, args);
        }

        public static object GetScalar(bool inTransaction, string sp, CommandType commandType, params object[] args) {
            object result;
            // Disposing the reader also releases the connection when no transaction is active.
            using (DbDataReader reader = GetReader(inTransaction, sp, commandType, args)) {
                // An empty result or zero columns gives null, while a NULL in the first column
                // gives DBNull.Value.
                if (reader.Read() && reader.FieldCount > 0)
                    result = reader.GetValue(0);
                else
                    result = null;
            }
            return result;
        }

        public static object GetScalar(string sp, params object[] args) {
            return GetScalar(InTransaction, sp, args);
        }

        public static object GetScalar(string sp, CommandType commandType, params object[] args) {
            return GetScalar(InTransaction, sp, commandType, args);
        }

        public static void ExecuteNonQuery(bool inTransaction, string sp, CommandType commandType, params object[] args) {
            DbCommand command = GetCommand(inTransaction, sp, commandType, args);
            try {
                // FinalizeCommand runs in the finally block, so the connection is closed even when
                // execution throws.
                command.ExecuteNonQuery();
            } finally {
                FinalizeCommand(inTransaction, command);
            }
        }

        public static void ExecuteNonQuery(bool inTransaction, string sp, params object[] args) {
            ExecuteNonQuery(inTransaction, sp, CommandType.StoredProcedure, args);
        }

        public static void ExecuteNonQuery(string sp, CommandType commandType, params object[] args) {
            ExecuteNonQuery(InTransaction, sp, commandType, args);
        }

        public static void ExecuteNonQuery(string sp, params object[] args) {
            ExecuteNonQuery(InTransaction, sp, args);
        }

        /// <summary>
        /// Rolls back the current transaction
        /// </summary>
        public static void Rollback() {
            DbTransaction transaction = CurrentTransaction;
            if (transaction == null) throw new InvalidOperationException("No transaction is available for rollback.");
            // Read before the rollback because a finished transaction may no longer report its
            // connection, as with SqlClient.
            DbConnection connection = transaction.Connection;
            try {
                transaction.Rollback();
            } finally {
                // Cleared in the finally block so a failed rollback does not leave a stale
                // transaction that would make BeginTransaction throw.
                CurrentTransaction = null;
                if (connection != null) connection.Close();
            }
        }

        /// <summary>
        /// Commits the current transaction
        /// </summary>
        public static void Commit() {
            DbTransaction transaction = CurrentTransaction;
            if (transaction == null) throw new InvalidOperationException("No transaction is available for commit.");
            DbConnection connection = transaction.Connection;
            try {
                transaction.Commit();
            } finally {
                // A failed commit also ends the transaction, so nothing is left to roll back.
                CurrentTransaction = null;
                connection.Close();
            }
        }

        /// <summary>
        /// Disposes the command; the connection is closed only outside a transaction, since a
        /// transaction's connection must stay open until Commit or Rollback.
        /// </summary>
        public static void FinalizeCommand(bool inTransaction, DbCommand command) {
            DbConnection connection = command.Connection;
            command.Dispose();
            if (!inTransaction) connection.Close();
        }

        public static DbTransaction CurrentTransaction {
            get {
                // Items is per request; CallContext serves code outside a request, and a missing
                // entry casts to null.
                if (HttpContext.Current != null) return (DbTransaction)HttpContext.Current.Items[TRANSACTION_KEY];
                else return (DbTransaction)CallContext.GetData(TRANSACTION_KEY);
            }
            set {
                if (HttpContext.Current != null) HttpContext.Current.Items[TRANSACTION_KEY] = value;
                else CallContext.SetData(TRANSACTION_KEY, value);
            }
        }

        public static bool InTransaction { get { return CurrentTransaction != null; } }

        /// <summary>
        /// Starts a transaction and runs the code provided. If no error occurs, commits the transaction; if some error occurs, rolls back the transaction
        /// </summary>
        /// <param name="transactionCode">Delegate thet points to the code to run</param>
        public static void RunInTransaction(TransactionCode transactionCode) {
            // A nested call runs its delegate inside the outer transaction and neither commits nor
            // rolls back. If the inner delegate throws, the exception reaches the outer call's
            // catch, which rolls the whole transaction back.
            bool alreadyInTransaction = InTransaction;
            if (!alreadyInTransaction) BeginTransaction();
            try {
                transactionCode.Invoke();
                if (!alreadyInTransaction) Commit();
            } catch {
                // Rethrows the original exception after rolling back, so callers still see the
                // failure; a failed commit has already ended the transaction.
                if (!alreadyInTransaction && InTransaction) Rollback();
                throw;
            }
        }

        /// <summary>
        /// Builds a new array, so the caller's argument array is left unchanged; a null array comes
        /// back as null.
        /// </summary>
        private static object[] ReplaceNullWithDbNull(object[] args) {
            if (args == null) return null;
            object[] result = new object[args.Length];
            for (int i = 0; i < result.Length; i++) {
                if (args[i] == null) result[i] = DBNull.Value;
                else result[i] = args[i];
            }
            return result;
        }
    }

    /// <summary>
    /// Takes no arguments and returns nothing, so the code passed to RunInTransaction works on
    /// captured variables.
    /// </summary>
    public delegate void TransactionCode();
}
