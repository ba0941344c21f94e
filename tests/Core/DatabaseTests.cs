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
