/*
 * Tests the static cache handler: one fetch per key through the getter, cascading removal with its
 * event, concurrent inserts under a new key path, and expiry of an item reachable under two keys.
 * Each test instance gets its own random id as the second key segment, so entries never clash
 * between tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using GarlaZa.Core.Cache;
using Xunit;

namespace GarlaZa.Tests.Core
{
    public class CacheTests
    {
        /// <summary>
        /// A fresh value per test, because each test runs on a new instance of the class.
        /// </summary>
        private readonly string m_id = Guid.NewGuid().ToString("N");

        public CacheTests()
        {
            TestEnvironment.Init();
        }

        private class Item : ICacheable
        {
            public string[] CacheKey { get; set; }
        }

        [Fact]
        public void GetterRunsOnceThenTheCachedObjectIsReturned()
        {
            int calls = 0;
            Func<int, string> getter = delegate(int i) { calls++; return "value " + i; };
            Assert.Equal("value 1", CacheHandler.GetCachedObject(getter, new object[] { 1 }, "Test", m_id));
            // The key is built only from the "Test" and id segments, not from the getter's
            // arguments. The second call therefore returns "value 1", and the getter has run only
            // once.
            Assert.Equal("value 1", CacheHandler.GetCachedObject(getter, new object[] { 2 }, "Test", m_id));
            Assert.Equal(1, calls);
        }

        [Fact]
        public void RemovingAnItemDropsTheCollectionHoldingItAndRaisesRemovedCache()
        {
            Item item = new Item { CacheKey = new[] { "Test", m_id, "item" } };
            CacheHandler.SetCachedObject(new ArrayList { item }, "Test", m_id, "list");
            // An item cached inside a collection can also be reached under its own key.
            Assert.Same(item, CacheHandler.GetCachedObject(item.CacheKey));
            List<string> removed = new List<string>();
            CacheHandler.RemoveCacheEventHandler handler = delegate(string key, object val, System.Web.Caching.CacheItemRemovedReason reason) { removed.Add(key); };
            CacheHandler.RemovedCache += handler;
            try
            {
                // The handler is detached in finally, so the static event does not outlive this
                // test.
                CacheHandler.RemoveCachedObject(item);
            }
            finally
            {
                CacheHandler.RemovedCache -= handler;
            }
            Assert.Null(CacheHandler.GetCachedObject("Test", m_id, "list"));
            // The collection's key is reported first, then the item's key.
            Assert.Equal(new[] { CacheHandler.GenerateCacheKey("Test", m_id, "list"), CacheHandler.GenerateCacheKey(item.CacheKey) }, removed.ToArray());
        }

        [Fact]
        public void SiblingsCachedAtOnceUnderANewPathAreAllAdded()
        {
            int failures = 0;
            // Repeats 1000 rounds to make a race likely. Each round uses a new parent path, so all
            // 8 siblings create it at the same moment.
            for (int i = 0; i < 1000; i++)
            {
                Barrier barrier = new Barrier(8);
                List<Thread> threads = new List<Thread>();
                for (int t = 0; t < 8; t++)
                {
                    string[] key = { "Test", m_id, "parent" + i, "child" + t };
                    Thread thread = new Thread(delegate() {
                        // The barrier releases all 8 threads together before any of them caches.
                        barrier.SignalAndWait();
                        // Failures are counted rather than thrown, because an exception on a
                        // worker thread would not fail the test.
                        try { CacheHandler.SetCachedObject("value", key); }
                        catch (Exception) { Interlocked.Increment(ref failures); }
                    });
                    thread.Start();
                    threads.Add(thread);
                }
                threads.ForEach(thread => thread.Join());
            }
            Assert.Equal(0, failures);
        }

        [Fact]
        public void ItemCachedUnderAnotherPathExpiresUnderItsOwnKeyToo()
        {
            Item item = new Item { CacheKey = new[] { "Test", m_id, "own" } };
            // Expires after 500 ms. The item is also registered under its own key.
            CacheHandler.SetCachedObject(item, DateTime.Now.AddMilliseconds(500), "Test", m_id, "path");
            Assert.Same(item, CacheHandler.GetCachedObject(item.CacheKey));
            // Waits well past the expiry before checking that both keys are gone.
            Thread.Sleep(2000);
            Assert.Null(CacheHandler.GetCachedObject("Test", m_id, "path"));
            Assert.Null(CacheHandler.GetCachedObject(item.CacheKey));
        }
    }
}
