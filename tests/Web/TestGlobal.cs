using System;
using System.Reflection;
using System.Web;
using GarlaZa.Core;
using GarlaZa.Core.Globalization;
using GarlaZa.Core.Licensing;
using GarlaZa.Core.Web;

namespace GarlaZa.Tests.Web
{
    /// <summary>
    /// The application class of a site copy served behind the licence (SiteHost): runs
    /// Global.OnStart, which stops at the licence check, then sets the test licence and runs the
    /// start-up steps that follow it; the other events go to Global's public static methods.
    /// </summary>
    public class TestGlobal : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            StartBehindLicence(Global.OnStart);
        }

        protected void Application_AcquireRequestState(object sender, EventArgs e)
        {
            Global.OnAcquireRequestState();
        }

        protected void Application_EndRequest(object sender, EventArgs e)
        {
            Global.OnEndRequest();
        }

        protected void Application_Error(object sender, EventArgs e)
        {
            Global.OnError(Server.GetLastError());
        }

        internal static void StartBehindLicence(Action start)
        {
            try
            {
                start();
            }
            catch (LicenseException)
            {
            }
            TestEnvironment.SetLicence(0, 0);
            typeof(Settings).GetMethod("LoadModules", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            typeof(GlobalizationHandler).GetMethod("LoadGlobalization", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            typeof(Settings).GetField("m_startUpException", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }
    }

    /// <summary>
    /// Registered in web.config in place of GarlaZa.Core.Web.HttpModule (SiteHost.UseHttpModule):
    /// each HttpApplication gets a real HttpModule; the first one's start runs behind the licence.
    /// </summary>
    public class TestHttpModule : IHttpModule
    {
        private static readonly object s_lock = new object();
        private static bool s_started;

        public void Init(HttpApplication context)
        {
            lock (s_lock)
            {
                if (s_started)
                {
                    new HttpModule().Init(context);
                    return;
                }
                TestGlobal.StartBehindLicence(() => new HttpModule().Init(context));
                // HttpModule marks itself started only when its start returns.
                typeof(HttpModule).GetField("m_started", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
                s_started = true;
            }
        }

        public void Dispose()
        {
        }
    }
}
