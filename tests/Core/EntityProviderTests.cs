/*
 * Empties the handler's private provider table through reflection, checks that a lookup then
 * fails, reloads from configuration through the private loader, and expects Site to map to
 * SiteEntityProvider again.
 */
using System;
using System.Collections;
using System.Reflection;
using GarlaZa.Core;
using GarlaZa.Core.Data;
using Xunit;

namespace GarlaZa.Tests.Core
{
    public class EntityProviderTests
    {
        public EntityProviderTests()
        {
            TestEnvironment.Init();
        }

        [Fact]
        public void EntityProvidersConfigMapsSiteToItsProvider()
        {
            ((Hashtable)typeof(EntityProviderHandler).GetField("m_entityProviderHash", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            Assert.Throws<ApplicationException>(() => EntityProviderHandler.GetEntityProvider(typeof(Site)));
            typeof(Settings).GetMethod("LoadEntityProviders", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            Assert.IsType<SiteEntityProvider>(EntityProviderHandler.GetEntityProvider(typeof(Site)));
        }
    }
}
