/*
 * Runs two copies of a site, A and B, that share one database, and checks that replication keeps
 * them in step. A settings change drops the other copy's cached value through UDP datagrams, and
 * file changes in the "files" section travel through a replication service process started
 * separately. ReplicationSites is an xUnit class fixture, so each test class gets its own pair of
 * sites and its own service port. ProbeHandler, served by each copy as Probe.ashx, lets tests read
 * and write settings and count cache removals inside one instance. Tests poll with a 60-second
 * limit because replication arrives asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using GarlaZa.Core;
using GarlaZa.Core.Cache;
using GarlaZa.Core.Data;
using GarlaZa.Services.Replication.Shared;
using GarlaZa.Tests.Web;
using Xunit;

namespace GarlaZa.Tests.Replication
{
    /// <summary>
    /// Probe.ashx of a site copy: ?get=KEY and ?set=KEY&amp;value=V go to Settings inside that
    /// instance; ?removals=KEY counts the RemovedCache events of that setting's cache key there.
    /// </summary>
    public class ProbeHandler : IHttpHandler
    {
        /// <summary>
        /// Removal counts per cache key within one instance; every read and write takes this
        /// dictionary's lock, since removal events and probe requests can run at the same time.
        /// </summary>
        private static readonly Dictionary<string, int> s_removals = new Dictionary<string, int>();

        static ProbeHandler()
        {
            CacheHandler.RemovedCache += delegate(string key, object value, System.Web.Caching.CacheItemRemovedReason reason)
            {
                // Every removal reason counts alike; an unseen key starts at 0, so its first event
                // stores 1.
                lock (s_removals) s_removals[key] = (s_removals.ContainsKey(key) ? s_removals[key] : 0) + 1;
            };
        }

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            // All three parameters may come together, and set runs before get, so
            // ?set=K&value=V&get=K echoes V.
            string get = context.Request["get"], set = context.Request["set"], removals = context.Request["removals"];
            if (set != null)
                Settings.SetSetting(set, context.Request["value"]);
            if (get != null)
                context.Response.Write(Settings.GetSetting(get));
            if (removals != null)
                lock (s_removals) context.Response.Write(s_removals.ContainsKey(ReplicationSites.Key(removals)) ? s_removals[ReplicationSites.Key(removals)] : 0);
        }
    }

    /// <summary>
    /// Two copies of site/ (A and B) sharing the database, whose Replication.config give each its own
    /// name, crossed UDP ports on 127.0.0.1, a section folder "files" and the replication service,
    /// which is not running when they start (StartService starts the stand-in, which keeps requests
    /// for both until they subscribe).
    /// </summary>
    public class ReplicationSites : IDisposable
    {
        public readonly SiteHost A, B;
        /// <summary>
        /// GUID-suffixed names keep one fixture's subscriptions and datagrams apart from any
        /// other's.
        /// </summary>
        public readonly string NameA = "A-" + Guid.NewGuid().ToString("N"), NameB = "B-" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// B's UDP port, exposed so that tests can send datagrams straight to B.
        /// </summary>
        public readonly int PortB;
        /// <summary>
        /// Chosen when the fixture is created and written into both Replication.config files,
        /// before any service process exists.
        /// </summary>
        private readonly int m_servicePort = FreePort(SocketType.Stream, ProtocolType.Tcp);
        private Process m_service;

        public ReplicationSites()
        {
            TestEnvironment.Init();
            int portA = FreePort(SocketType.Dgram, ProtocolType.Udp);
            PortB = FreePort(SocketType.Dgram, ProtocolType.Udp);
            // The ports are crossed: each copy's own Port is the other copy's AlternatePort.
            A = Copy(NameA, portA, PortB);
            B = Copy(NameB, PortB, portA);
            A.Start();
            B.Start();
        }

        public static string Key(string setting)
        {
            // Builds the cache key for a setting, matching the key whose removals ProbeHandler
            // counts.
            return CacheHandler.GenerateCacheKey("GarlaZa", "setting", setting);
        }

        public static string Get(SiteHost site, string query)
        {
            // Requests the probe through the site's own browser and returns the response body.
            return site.Browser().Get("Probe.ashx?" + query).Html;
        }

        /// <summary>
        /// Starts the stand-in; one that dies at the first subscription is killed as soon as an
        /// instance has subscribed, while that one waits to exchange its missed requests.
        /// </summary>
        public void StartService(bool dieAtFirstSubscription = false)
        {
            // Runs the assembly holding ReplicationService.RequestHandler under mono, with the TCP
            // port and both subscriber identities in the name/instance form that
            // Replication.config gives each copy.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(ReplicationService.RequestHandler).Assembly.Location + "\" " + m_servicePort + " " + NameA + "/i1 " + NameB + "/i1");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            m_service = Process.Start(info);
            ManualResetEvent subscribed = new ManualResetEvent(false);
            m_service.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e)
            {
                // Only a line starting with "Subscribed " is watched, and the first one sets the
                // event.
                if (e.Data != null && e.Data.StartsWith("Subscribed "))
                    subscribed.Set();
            };
            m_service.BeginOutputReadLine();
            if (dieAtFirstSubscription)
            {
                // Killing the service right after the first subscription leaves that instance in
                // the middle of its exchange; a later StartService call starts a new service on
                // the same m_servicePort.
                Assert.True(subscribed.WaitOne(60000), "no instance subscribed");
                m_service.Kill();
                m_service.WaitForExit();
            }
        }

        /// <summary>The running service, as the instances reach it.</summary>
        public IRequestHandler Service()
        {
            // A .NET remoting proxy for the RequestHandler at the service's TCP port; each call on
            // it goes to the running process.
            return (IRequestHandler)Activator.GetObject(typeof(IRequestHandler), "tcp://127.0.0.1:" + m_servicePort + "/RequestHandler");
        }

        public void Dispose()
        {
            A.Dispose();
            B.Dispose();
            // m_service stays null when no test in the class started the service.
            if (m_service != null)
                m_service.Kill();
        }

        private SiteHost Copy(string name, int port, int alternatePort)
        {
            SiteHost site = new SiteHost();
            // The "files" folder is the replicated section, so it must exist before the site
            // starts.
            Directory.CreateDirectory(Path.Combine(site.Root, "files"));
            // The .ashx only names ProbeHandler, so the site serves the handler from this test
            // assembly.
            site.WriteFile("Probe.ashx", "<%@ WebHandler Language=\"C#\" Class=\"" + typeof(ProbeHandler).FullName + "\" %>\n");
            // Each config gives the copy's subscriber name and instance i1, its own and the
            // other's UDP port, loopback as broadcast and server address, the service's TCP port,
            // and the files section by absolute path.
            site.WriteFile("Torletia/Modules/Replication/Replication.config", "<SettingsData><Subscriber><Name>" + name
                + "</Name><Instance>i1</Instance><Port>" + port + "</Port><AlternatePort>" + alternatePort
                + "</AlternatePort><BroadcastAddress>127.0.0.1</BroadcastAddress><ServerAddress>127.0.0.1</ServerAddress><ServerPort>"
                + m_servicePort + "</ServerPort></Subscriber><Section><Name>files</Name><Path>" + Path.Combine(site.Root, "files")
                + "</Path></Section></SettingsData>");
            return site;
        }

        private static int FreePort(SocketType type, ProtocolType protocol)
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, type, protocol))
            {
                // Binding to port 0 lets the system pick a free port, which is read back before
                // the socket is disposed.
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)socket.LocalEndPoint).Port;
            }
        }
    }

    public class ReplicationTests : IClassFixture<ReplicationSites>
    {
        private readonly ReplicationSites m_sites;

        public ReplicationTests(ReplicationSites sites)
        {
            m_sites = sites;
        }

        internal static void Eventually(Func<bool> condition, string what)
        {
            // Checks the condition before each 200 ms pause, so a condition that already holds
            // returns at once; after 60 seconds the assert fails with the given message.
            for (DateTime until = DateTime.Now.AddSeconds(60); !condition(); Thread.Sleep(200))
                Assert.True(DateTime.Now < until, what);
        }

        [Fact]
        public void SettingChangedOnAIsDroppedFromBsCacheAndNotSentBack()
        {
            string key = "replication-" + Guid.NewGuid();
            // Set and get in one request: A writes "one", and B's read then caches "one" on B.
            Assert.Equal("one", ReplicationSites.Get(m_sites.A, "set=" + key + "&value=one&get=" + key));
            Assert.Equal("one", ReplicationSites.Get(m_sites.B, "get=" + key));
            Assert.Equal("two", ReplicationSites.Get(m_sites.A, "set=" + key + "&value=two&get=" + key));
            // B can only show "two" after its cached entry has been dropped.
            Eventually(() => ReplicationSites.Get(m_sites.B, "get=" + key) == "two", "B still has the old value");
            // A's count must still be 2 after a second's wait, so no datagram from B removed A's
            // entry again.
            Thread.Sleep(1000);
            Assert.Equal("2", ReplicationSites.Get(m_sites.A, "removals=" + key));
        }

        [Fact]
        public void DatagramThatIsNoCacheRequestOrCarriesTheReceiversNameIsIgnored()
        {
            string key = "replication-" + Guid.NewGuid();
            // The stored procedure changes the database without touching any cache, so B keeps
            // serving "one" until a valid datagram drops its entry.
            DatabaseHandler.ExecuteNonQuery("spGarlaZaSetSetting", key, "one");
            Assert.Equal("one", ReplicationSites.Get(m_sites.B, "get=" + key));
            DatabaseHandler.ExecuteNonQuery("spGarlaZaSetSetting", key, "two");
            using (UdpClient udp = new UdpClient())
            {
                // Neither datagram may act: the first lacks the request prefix, and the second
                // carries B's own name.
                foreach (string datagram in new[] { "hello" + Environment.NewLine + ReplicationSites.Key(key), "CRQ10 " + m_sites.NameB + Environment.NewLine + ReplicationSites.Key(key) })
                    udp.Send(Encoding.UTF8.GetBytes(datagram), Encoding.UTF8.GetByteCount(datagram), "127.0.0.1", m_sites.PortB);
                Thread.Sleep(1000);
                Assert.Equal("one", ReplicationSites.Get(m_sites.B, "get=" + key));
                // The same prefix with a different name is accepted, so B's next read goes to the
                // database and gets "two".
                string valid = "CRQ10 other" + Environment.NewLine + ReplicationSites.Key(key);
                udp.Send(Encoding.UTF8.GetBytes(valid), Encoding.UTF8.GetByteCount(valid), "127.0.0.1", m_sites.PortB);
            }
            Eventually(() => ReplicationSites.Get(m_sites.B, "get=" + key) == "two", "B did not take the valid datagram");
        }

        /// <summary>
        /// Writes as editors do, the content first and then a rename into place: under Mono, opening
        /// a file for write (ProcessQueue's readiness test) does not wait for another process's writer.
        /// </summary>
        internal static void Write(string path, string text)
        {
            // The file is written in full in a temp file and then put in place with Replace or
            // Move, so the watched folder sees the finished file appear in one step.
            string staged = Path.GetTempFileName();
            File.WriteAllText(staged, text);
            if (File.Exists(path))
                File.Replace(staged, path, null);
            else
                File.Move(staged, path);
        }

        internal static string Read(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                // Any IOException, such as a missing file or one still in use, reads as null, so
                // Eventually keeps polling.
                return null;
            }
        }

        [Fact]
        public void FileQueuedWhileTheServiceIsDownThenEachChangeOnAFollowOnB()
        {
            string a = Path.Combine(m_sites.A.Root, "files"), b = Path.Combine(m_sites.B.Root, "files");
            // Written before the service runs; B still lacks it three seconds later, and it must
            // arrive once the service starts, which shows the change was queued.
            File.WriteAllText(Path.Combine(a, "queued.txt"), "queued");
            Thread.Sleep(3000);
            Assert.False(File.Exists(Path.Combine(b, "queued.txt")));
            m_sites.StartService();
            Eventually(() => Read(Path.Combine(b, "queued.txt")) == "queued", "the queued file did not arrive");

            Write(Path.Combine(a, "new.txt"), "one");
            Eventually(() => Read(Path.Combine(b, "new.txt")) == "one", "the new file did not arrive");
            Write(Path.Combine(a, "new.txt"), "two");
            Eventually(() => Read(Path.Combine(b, "new.txt")) == "two", "the change did not arrive");
            // Renames, deletions and folder moves on A must each reach B as the same change, with
            // no old name left behind on B.
            File.Move(Path.Combine(a, "new.txt"), Path.Combine(a, "renamed.txt"));
            Eventually(() => Read(Path.Combine(b, "renamed.txt")) == "two" && !File.Exists(Path.Combine(b, "new.txt")), "the rename did not arrive");
            File.Delete(Path.Combine(a, "renamed.txt"));
            Eventually(() => !File.Exists(Path.Combine(b, "renamed.txt")), "the deletion did not arrive");
            Directory.CreateDirectory(Path.Combine(a, "dir"));
            Write(Path.Combine(a, "dir", "inner.txt"), "inner");
            Eventually(() => Read(Path.Combine(b, "dir", "inner.txt")) == "inner", "the new folder did not arrive");
            Directory.Move(Path.Combine(a, "dir"), Path.Combine(a, "moved"));
            Eventually(() => Read(Path.Combine(b, "moved", "inner.txt")) == "inner" && !Directory.Exists(Path.Combine(b, "dir")), "the folder's rename did not arrive");
            // A ends with exactly the moved folder and the queued file, so nothing replicated back
            // into A brought a removed name back.
            Assert.Equal(new[] { "moved", "queued.txt" }, Directory.GetFileSystemEntries(a).Select(Path.GetFileName).OrderBy(n => n));
        }
    }

    /// <summary>
    /// Instances whose service dies while the first of them to subscribe waits to exchange its missed
    /// requests, and is back a few seconds later.
    /// </summary>
    public class ReplicationServiceLostTests : IClassFixture<ReplicationSites>
    {
        private readonly ReplicationSites m_sites;

        public ReplicationServiceLostTests(ReplicationSites sites)
        {
            m_sites = sites;
        }

        [Fact]
        public void ServiceLostWhileMissedRequestsAreExchangedLosesNoRequest()
        {
            string a = Path.Combine(m_sites.A.Root, "files"), b = Path.Combine(m_sites.B.Root, "files");
            // Both copies write a file while no service runs, so both have missed requests to
            // exchange.
            File.WriteAllText(Path.Combine(a, "fromA.txt"), "A");
            File.WriteAllText(Path.Combine(b, "fromB.txt"), "B");
            Thread.Sleep(3000);
            // The first service dies as soon as one instance subscribes, and a second starts three
            // seconds later; both files must still arrive.
            m_sites.StartService(true);
            Thread.Sleep(3000);
            m_sites.StartService();
            ReplicationTests.Eventually(() => ReplicationTests.Read(Path.Combine(b, "fromA.txt")) == "A" && ReplicationTests.Read(Path.Combine(a, "fromB.txt")) == "B", "a request queued while the service was down was lost");
        }
    }

    public class ReplicationFailureTests : IClassFixture<ReplicationSites>
    {
        private readonly ReplicationSites m_sites;

        public ReplicationFailureTests(ReplicationSites sites)
        {
            m_sites = sites;
        }

        /// <summary>
        /// An update whose content cannot be had (the file was gone on its way) leaves the file as it
        /// was; a folder that B cannot move aside to delete it (a staging folder is left over there)
        /// does not hold up what follows.
        /// </summary>
        [Fact]
        public void FailedUpdateKeepsTheFileAndAFolderThatCannotBeDeletedHoldsUpNothing()
        {
            string a = Path.Combine(m_sites.A.Root, "files"), b = Path.Combine(m_sites.B.Root, "files");
            m_sites.StartService();
            ReplicationTests.Write(Path.Combine(a, "kept.txt"), "kept");
            Directory.CreateDirectory(Path.Combine(a, "stuck"));
            ReplicationTests.Eventually(() => ReplicationTests.Read(Path.Combine(b, "kept.txt")) == "kept" && Directory.Exists(Path.Combine(b, "stuck")), "the file and folder did not arrive");

            // Enqueued straight on the service under a name that is neither A nor B, as a Create
            // of kept.txt in the files section.
            FileReplicationRequest update = new FileReplicationRequest("files", "kept.txt", FileRequestAction.Create, FileType.File);
            update.SubscriberName = "other";
            m_sites.Service().EnqueueForReplication(update);
            // Leaves the staging folder named "stuck_proxyrequest" on B so that B cannot move
            // "stuck" aside to delete it.
            Directory.CreateDirectory(Path.Combine(b, "stuck_proxyrequest"));
            Directory.Delete(Path.Combine(a, "stuck"));
            ReplicationTests.Write(Path.Combine(a, "after.txt"), "after");
            // after.txt arriving shows the failed deletion did not block what followed, and
            // kept.txt must still read "kept" on both copies.
            ReplicationTests.Eventually(() => ReplicationTests.Read(Path.Combine(b, "after.txt")) == "after", "the change after the deletion did not arrive");
            Assert.Equal("kept", ReplicationTests.Read(Path.Combine(a, "kept.txt")));
            Assert.Equal("kept", ReplicationTests.Read(Path.Combine(b, "kept.txt")));
        }
    }

    /// <summary>
    /// The module's steps for an item whose folder went away before the watcher's callback ran (the
    /// watcher's timing cannot be arranged from outside, so the steps are called directly).
    /// </summary>
    public class ReplicationModuleTests
    {
        [Fact]
        public void CaseCorrectionAndScanOfAFolderGoneMeanwhileReturn()
        {
            // The module is loaded by name and its non-public methods are called through
            // reflection.
            Type type = Assembly.Load("GarlaZa.Modules.Replication").GetType("GarlaZa.Modules.Replication.ReplicationModule");
            object module = Activator.CreateInstance(type);
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            // A path under a random folder that is never created, so the folder counts as already
            // gone.
            string gone = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "dir");
            // Each call runs on its own task, so a method that keeps retrying shows up as the
            // 10-second timeout rather than a hung test.
            Task<object> corrected = Task.Run(() => type.GetMethod("CorrectCase", flags, null, new[] { typeof(FileInfo), typeof(string) }, null)
                .Invoke(module, new object[] { new FileInfo(Path.Combine(gone, "file.txt")), "dir/file.txt" }));
            Task<object> scanned = Task.Run(() => type.GetMethod("EnqueueRecursiveFileRequests", flags).Invoke(module, new object[] { "files", new DirectoryInfo(gone) }));
            Assert.True(Task.WaitAll(new Task[] { corrected, scanned }, 10000), "the module kept trying a folder that is gone");
            // For a file under the missing folder, CorrectCase returns the relative path it was
            // given, unchanged.
            Assert.Equal("dir/file.txt", corrected.Result);
        }
    }
}
