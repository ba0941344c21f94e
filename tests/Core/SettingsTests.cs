/*
 * Checks that Settings answers reads from its cache. A value written straight to the database with
 * spGarlaZaSetSetting stays hidden behind the cached "a", and RemoveSetting then clears both
 * copies, because the next read is null.
 */
using System;
using GarlaZa.Core;
using GarlaZa.Core.Data;
using Xunit;

namespace GarlaZa.Tests.Core
{
    public class SettingsTests
    {
        public SettingsTests()
        {
            TestEnvironment.Init();
        }

        [Fact]
        public void SetGetAndRemoveSettingThroughTheCache()
        {
            string key = "test-" + Guid.NewGuid();
            Assert.Null(Settings.GetSetting(key));
            Settings.SetSetting(key, "a");
            Assert.Equal("a", Settings.GetSetting(key));
            DatabaseHandler.ExecuteNonQuery("spGarlaZaSetSetting", key, "b");
            Assert.Equal("a", Settings.GetSetting(key));
            Settings.RemoveSetting(key);
            Assert.Null(Settings.GetSetting(key));
        }
    }
}
