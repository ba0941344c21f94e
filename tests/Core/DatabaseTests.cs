using System;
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
            Assert.False(DatabaseHandler.InTransaction);
            Assert.Equal("x", DatabaseHandler.GetScalar("spGarlaZaGetSetting", key));
            DatabaseHandler.ExecuteNonQuery("spGarlaZaRemoveSetting", key);
        }

        [Fact]
        public void RunInTransactionRollsBackOnException()
        {
            DatabaseHandler.ExecuteNonQuery("spGarlaZaRemoveSetting", "tx-test");
            Assert.Throws<InvalidOperationException>(() => DatabaseHandler.RunInTransaction(delegate {
                DatabaseHandler.ExecuteNonQuery(true, "spGarlaZaSetSetting", "tx-test", "x");
                throw new InvalidOperationException();
            }));
            Assert.Null(DatabaseHandler.GetScalar("spGarlaZaGetSetting", "tx-test"));
        }
    }
}
