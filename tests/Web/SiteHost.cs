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

namespace GarlaZa.Tests.Web
{
    /// <summary>
    /// Serves a copy of site/ (with its bin, built by Security.slnx) from a temp folder through
    /// fastcgi-mono-server4 behind nginx (scripts/nginx.conf) on free loopback ports. Behind the
    /// licence (the default), the copy's Global.asax inherits <see cref="TestGlobal"/> and this
    /// assembly goes into its bin. Create it, adjust files in the copy (BaseUrl is known already),
    /// Start(), drive it with <see cref="Browser"/>; Dispose stops everything and deletes the copy.
    /// </summary>
    public sealed class SiteHost : IDisposable
    {
        private readonly string m_dir;
        private readonly int m_port;
        private readonly int m_fastCgiPort;
        private readonly bool m_behindLicence;
        private readonly List<Process> m_processes = new List<Process>();
        private readonly StringBuilder m_log = new StringBuilder();

        public SiteHost(bool behindLicence = true)
        {
            m_behindLicence = behindLicence;
            m_dir = Path.Combine(Path.GetTempPath(), "garlaza-site-" + Guid.NewGuid().ToString("N"));
            string site = Path.Combine(TestEnvironment.RepositoryRoot, "site");
            if (!File.Exists(Path.Combine(site, "bin", "GarlaZa.Core.Web.dll")))
                throw new InvalidOperationException("site/bin is empty: build Security.slnx first.");
            Copy(site, Root);
            Directory.CreateDirectory(Path.Combine(m_dir, ".run", "tmp"));
            m_port = FreePort();
            m_fastCgiPort = FreePort();
            if (behindLicence)
            {
                CopyTestAssemblies();
                WriteFile("Global.asax", "<%@ Application Language=\"C#\" Inherits=\"" + typeof(TestGlobal).FullName + "\" %>\n");
            }
        }

        /// <summary>The physical web root of the copy.</summary>
        public string Root
        {
            get { return Path.Combine(m_dir, "site"); }
        }

        /// <summary>"http://127.0.0.1:port/", the application root.</summary>
        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + m_port + "/"; }
        }

        /// <summary>The admin root R (web.md §0).</summary>
        public string AdminUrl
        {
            get { return BaseUrl + "Torletia/Admin/"; }
        }

        public int Port
        {
            get { return m_port; }
        }

        /// <summary>Writes a file (path relative to the copy's root, '/' separated).</summary>
        public void WriteFile(string relativePath, string text)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public string ReadFile(string relativePath)
        {
            return File.ReadAllText(Path.Combine(Root, relativePath));
        }

        /// <summary>Replaces text in a file of the copy; throws when the text is not there.</summary>
        public void Replace(string relativePath, string oldText, string newText)
        {
            string text = ReadFile(relativePath);
            if (!text.Contains(oldText))
                throw new ArgumentException("'" + oldText + "' is not in " + relativePath);
            WriteFile(relativePath, text.Replace(oldText, newText));
        }

        /// <summary>
        /// Starts through GarlaZa.Core.Web.HttpModule registered in web.config instead of Global.asax
        /// (behind the licence through <see cref="TestHttpModule"/>, which wraps it).
        /// </summary>
        public void UseHttpModule()
        {
            File.Delete(Path.Combine(Root, "Global.asax"));
            string type = m_behindLicence ? typeof(TestHttpModule).FullName + ", " + typeof(TestHttpModule).Assembly.GetName().Name
                : "GarlaZa.Core.Web.HttpModule, GarlaZa.Core.Web";
            Replace("web.config", "<httpModules>", "<httpModules>\n      <add name=\"GarlaZa\" type=\"" + type + "\" />");
        }

        /// <summary>Starts fastcgi-mono-server4 and nginx and waits until the site answers.</summary>
        public SiteHost Start()
        {
            string config = File.ReadAllText(Path.Combine(TestEnvironment.RepositoryRoot, "scripts", "nginx.conf"))
                .Replace("127.0.0.1:8080", "127.0.0.1:" + m_port).Replace("127.0.0.1:9000", "127.0.0.1:" + m_fastCgiPort);
            File.WriteAllText(Path.Combine(m_dir, ".run", "nginx.conf"), config);
            Launch("fastcgi-mono-server4", "--applications=/:" + Root + " --socket=tcp:127.0.0.1:" + m_fastCgiPort);
            Launch("nginx", "-p " + m_dir + "/ -c .run/nginx.conf -e .run/error.log");
            DateTime until = DateTime.Now.AddMinutes(3);
            while (true)
            {
                int status = new Browser(BaseUrl).Get("Torletia/Admin/Blank.aspx").Status;
                if (status != 502 && status != 504 && status != 0)
                    return this;
                if (DateTime.Now > until || m_processes.Exists(p => p.HasExited))
                {
                    string log = Log;
                    Dispose();
                    throw new InvalidOperationException("The site did not start:\n" + log);
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>A new browser (own cookies) on this site.</summary>
        public Browser Browser()
        {
            return new Browser(BaseUrl);
        }

        /// <summary>What the servers wrote so far, nginx's error log and the site's EventLog entries.</summary>
        public string Log
        {
            get
            {
                StringBuilder log = new StringBuilder();
                lock (m_log)
                    log.Append(m_log);
                string errors = Path.Combine(m_dir, ".run", "error.log");
                if (File.Exists(errors))
                    log.Append(File.ReadAllText(errors));
                string events = Path.Combine(m_dir, ".run", "eventlog", "Application");
                if (Directory.Exists(events))
                    foreach (string entry in Directory.GetFiles(events).OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f))))
                        log.AppendLine(File.ReadAllText(entry));
                return log.ToString();
            }
        }

        public void Dispose()
        {
            foreach (Process process in m_processes)
            {
                try
                {
                    if (!process.HasExited)
                        process.Kill();
                    process.WaitForExit(10000);
                }
                catch (InvalidOperationException)
                {
                }
            }
            try
            {
                Directory.Delete(m_dir, true);
            }
            catch (IOException)
            {
            }
        }

        private void Launch(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.WorkingDirectory = m_dir;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // ASP.NET's compiled pages go to the temp folder: the copy's own, deleted with it.
            info.EnvironmentVariables["TMPDIR"] = Path.Combine(m_dir, ".run", "tmp");
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(m_dir, ".run", "eventlog");
            Process process = new Process();
            process.StartInfo = info;
            DataReceivedEventHandler log = delegate(object sender, DataReceivedEventArgs e)
            {
                if (e.Data != null)
                    lock (m_log) m_log.AppendLine(e.Data);
            };
            process.OutputDataReceived += log;
            process.ErrorDataReceived += log;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            m_processes.Add(process);
        }

        /// <summary>
        /// This assembly and those it needs that site/bin lacks (xunit's): start-up loads every dll in
        /// bin and reads all their types.
        /// </summary>
        private void CopyTestAssemblies()
        {
            string from = Path.GetDirectoryName(typeof(SiteHost).Assembly.Location);
            string bin = Path.Combine(Root, "bin");
            Queue<AssemblyName> queue = new Queue<AssemblyName>();
            queue.Enqueue(typeof(SiteHost).Assembly.GetName());
            while (queue.Count > 0)
            {
                AssemblyName name = queue.Dequeue();
                string source = Path.Combine(from, name.Name + ".dll");
                string target = Path.Combine(bin, name.Name + ".dll");
                if (!File.Exists(source) || File.Exists(target))
                    continue;
                File.Copy(source, target);
                foreach (AssemblyName reference in Assembly.LoadFrom(source).GetReferencedAssemblies())
                    queue.Enqueue(reference);
            }
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
