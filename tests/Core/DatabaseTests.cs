/*
 * Tests the transaction helper against the database: a commit becomes visible, an exception rolls
 * back and propagates unchanged, and a commit on a dropped connection surfaces the driver's error.
 * After each run the handler must report that no transaction is open.
 */
using System;
using System.Data;
using System.Data.Common;
using GarlaZa.Core.Data;
using Xunit;

namespace GarlaZa.Tests.Core
{
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            TestEnvironment.Init();
        }

        [Fact]
        public void RunInTransactionCommits()
        {
            string key = "tx-" + Guid.NewGuid();
            DatabaseHandler.RunInTransaction(delegate {
                DatabaseHandler.ExecuteNonQuery(true, "spGarlaZaSetSetting", key, "x");
            });
            // The flag must be clear once the delegate returns.
            Assert.False(DatabaseHandler.InTransaction);
            Assert.Equal("x", DatabaseHandler.GetScalar("spGarlaZaGetSetting", key));
            // Removes the random setting so the database does not accumulate test rows.
            DatabaseHandler.ExecuteNonQuery("spGarlaZaRemoveSetting", key);
        }

        [Fact]
        public void RunInTransactionRollsBackOnException()
        {
            // Clears any leftover row first, so the null check below can only pass by rollback.
            DatabaseHandler.ExecuteNonQuery("spGarlaZaRemoveSetting", "tx-test");
            Assert.Throws<InvalidOperationException>(() => DatabaseHandler.RunInTransaction(delegate {
                DatabaseHandler.ExecuteNonQuery(true, "spGarlaZaSetSetting", "tx-test", "x");
                throw new InvalidOperationException();
            }));
            Assert.Null(DatabaseHandler.GetScalar("spGarlaZaGetSetting", "tx-test"));
        }

        [Fact]
        public void FailedCommitEndsTheTransactionWithItsOwnError()
        {
            string key = "tx-" + Guid.NewGuid();
            Exception e = Record.Exception(() => DatabaseHandler.RunInTransaction(delegate {
                DatabaseHandler.ExecuteNonQuery(true, "spGarlaZaSetSetting", key, "x");
                // The transaction's connection drops before the commit.
                object id = DatabaseHandler.GetScalar(true, "SELECT CONNECTION_ID()", CommandType.Text);
                DatabaseHandler.ExecuteNonQuery(false, "KILL @p0", CommandType.Text, id);
            }));
            // The failure is the data provider's own exception, not a wrapped one.
            Assert.IsAssignableFrom<DbException>(e);
            Assert.False(DatabaseHandler.InTransaction);
            Assert.Null(DatabaseHandler.GetScalar("spGarlaZaGetSetting", key));
        }
    }
}
