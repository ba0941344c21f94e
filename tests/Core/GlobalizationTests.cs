/*
 * Tests translations by key and culture after a start behind the licence. Each instance works
 * under its own random key, and Dispose removes that key after every test. The tests cover
 * neutral-culture fallback, text search, removal of one culture or the whole key, and reloading
 * rows written straight to the database.
 */
using System;
using System.Globalization;
using System.Reflection;
using GarlaZa.Core.Data;
using GarlaZa.Core.Globalization;
using Xunit;

namespace GarlaZa.Tests.Core
{
    public class GlobalizationTests : IDisposable
    {
        private readonly string m_key = "Test.Translation." + Guid.NewGuid().ToString("N");
        private static readonly CultureInfo Swedish = new CultureInfo("sv"), British = new CultureInfo("en-GB");

        public GlobalizationTests()
        {
            TestEnvironment.StartBehindLicence();
        }

        public void Dispose()
        {
            GlobalizationHandler.RemoveKey(m_key);
        }

        [Fact]
        public void SetTranslationIsReadWithFallbackToTheNeutralCulture()
        {
            GlobalizationHandler.SetTranslation(m_key, "Hej", Swedish);
            GlobalizationHandler.SetTranslation(m_key, "Hello", British);
            // sv-FI has no translation of its own, so it falls back to the neutral sv.
            Assert.Equal("Hej", GlobalizationHandler.GetTranslation(m_key, new CultureInfo("sv-FI")));
            Assert.Equal("Hello", GlobalizationHandler.GetTranslation(m_key, British));
            // en-GB is not a parent of en-US and no neutral en exists, so the result is an empty
            // string, not null.
            Assert.Equal("", GlobalizationHandler.GetTranslation(m_key, new CultureInfo("en-US")));
        }

        [Fact]
        public void FindTranslationGivesTheKeyOfAMatchingText()
        {
            GlobalizationHandler.SetTranslation(m_key, "Text " + m_key + " end", British);
            // Matches on part of the text: "<key> en" occurs inside "Text <key> end".
            Assert.Equal(new[] { m_key }, GlobalizationHandler.FindTranslation(m_key + " en"));
        }

        [Fact]
        public void RemoveOneCultureThenTheWholeKey()
        {
            GlobalizationHandler.SetTranslation(m_key, "Hej", Swedish);
            GlobalizationHandler.SetTranslation(m_key, "Hello", British);
            GlobalizationHandler.RemoveTranslation(m_key, Swedish);
            Assert.Equal("", GlobalizationHandler.GetTranslation(m_key, Swedish));
            Assert.Equal("Hello", GlobalizationHandler.GetTranslation(m_key, British));
            GlobalizationHandler.RemoveKey(m_key);
            Assert.Empty(GlobalizationHandler.GetKeyCultures(m_key));
        }

        [Fact]
        public void LoadGlobalizationReadsEveryStoredTranslation()
        {
            // Writing through the stored procedure bypasses the handler's in-memory copy. The
            // translation stays empty until the private loader rereads the store.
            DatabaseHandler.ExecuteNonQuery("spGarlaZaGlobalizationSetTranslation", m_key, "sv", "Lagrad");
            Assert.Equal("", GlobalizationHandler.GetTranslation(m_key, Swedish));
            typeof(GlobalizationHandler).GetMethod("LoadGlobalization", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            Assert.Equal("Lagrad", GlobalizationHandler.GetTranslation(m_key, Swedish));
        }
    }
}
