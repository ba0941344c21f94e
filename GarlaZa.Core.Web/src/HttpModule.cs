/*
 * Forwards the application's request-state, error and end-request events to Global, and runs
 * Global.OnStart once per application domain.
 */
using System;
using System.Web;

namespace GarlaZa.Core.Web
{
	public class HttpModule : IHttpModule
	{
		private static object m_lockObject = new Object();
		private static Boolean m_started = false;
  
    #region IHttpModule Members
		public void Init(HttpApplication context)
		{
			context.AcquireRequestState += new EventHandler(context_AcquireRequestState);
			context.Error += new EventHandler(context_Error);
			context.EndRequest += new EventHandler(context_EndRequest);
			
			// Several HttpApplication instances may each call Init, so events are hooked per
			// instance, while the static flag, checked again under the lock, lets only the first
			// call run OnStart.
			if (!m_started)
			{
				lock(m_lockObject)
				{
					if (!m_started)
						Global.OnStart();

					m_started = true;
				}
			}
		}
		
		private void context_EndRequest(Object sender, EventArgs e)
		{
			Global.OnEndRequest();
		}
    private void context_Error(Object sender, EventArgs e)
    {
      HttpApplication app = (HttpApplication)sender;

			Global.OnError(app.Server.GetLastError());
    }
		private void context_AcquireRequestState(Object sender, EventArgs e)
		{
			Global.OnAcquireRequestState();
		}

		public void Dispose()
		{
		}
    #endregion
	}
}
