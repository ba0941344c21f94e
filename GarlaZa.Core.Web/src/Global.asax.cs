/*
 * Application hooks that connect request handling to the shared Settings and module context.
 * Startup registers component keys and loads settings. On each request, once request state is
 * acquired, the code rethrows any startup failure, resolves the site from the host header, sets
 * the thread cultures, enforces admin access, turns off caching for admin pages and then notifies
 * the modules. At end of request the modules are notified again and a notice script may be
 * appended. Unhandled errors go either to the access-denied page or to the module context.
 */
namespace GarlaZa.Core.Web
{
	using System;
	using System.Web;
	using System.Web.SessionState;
	using System.Threading;
	using System.Globalization;
	using GarlaZa.Core.Licensing;
	using GarlaZa.Core.Modules;

	public class Global : System.Web.HttpApplication
	{
		protected void Application_Start(object sender, EventArgs e)
		{
			OnStart();
		}
		
		protected void Session_Start(object sender, EventArgs e)
		{
			
		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{
			
		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{
			OnEndRequest();
		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_Error(Object sender, EventArgs e)
		{
			OnError(Server.GetLastError());
		}

		protected void Session_End(Object sender, EventArgs e)
		{

		}

		protected void Application_End(Object sender, EventArgs e)
		{

		}
		protected void Application_AcquireRequestState(Object sender, EventArgs e)
		{
			OnAcquireRequestState();
		}
		
		public static void OnAcquireRequestState()
		{
			// Have GarlaZa throw startup exceptions
			if (Settings.StartUpException != null)
				throw Settings.StartUpException;

			HttpContext context = HttpContext.Current;

			License license = LicenseProvider.ActiveLicense;  // Evaluate expired licenses

			// Resolve site
			SiteHandler.CurrentSite = SiteHandler.ResolveSite(context.Request.ServerVariables["HTTP_HOST"]);

			// Admin pages and the listed tool paths use the signed-in user's culture, and every
			// other path uses the resolved site's culture. If neither is available, the thread
			// cultures stay as they were.
			CultureInfo userCulture = null;
			string pagePath = context.Request.Path.ToLower();
			// Change Culture
			if (Settings.IsInAdmin || pagePath.IndexOf("/torletia/docstar/editor") > -1 || pagePath.IndexOf("/torletia/starcommunity") > -1 || pagePath.IndexOf("/torletia/starmail") > -1 || pagePath.IndexOf("/torletia/starstats") > -1)
			{
				if (Settings.DefaultSecurity.CurrentUser != null)
					userCulture = Settings.DefaultSecurity.CurrentUser.Culture;
			}
			else if (SiteHandler.CurrentSite != null)
				userCulture = SiteHandler.CurrentSite.Culture;

			if (userCulture != null)
			{
				// CurrentCulture is given a specific culture from GetSpecificCulture, while
				// CurrentUICulture takes the chosen culture unchanged.
				Thread.CurrentThread.CurrentCulture = Global.GetSpecificCulture(userCulture);
				Thread.CurrentThread.CurrentUICulture = userCulture;
			}
			
			// The access-denied page is exempt so a denied user can be shown it without being
			// denied again. A null user passes this check.
			if (Settings.IsInAdmin && !context.Request.Path.ToLower().EndsWith("accessdenied.aspx"))
			{
				// Administration access control
				GarlaZa.Core.Modules.Security.IUser user = Settings.DefaultSecurity.CurrentUser;
				if (user != null && !user.TotalAdministrativeAccessRights.GarlaZa)
					throw new GarlaZa.Security.AccessDeniedException();
				
				// No cache in admin
				context.Response.CacheControl = "no-cache";
				context.Response.AddHeader("Pragma", "no-cache");
				context.Response.Expires = -1; 
			}

			Settings.ModuleContext.OnBeforeWebRequest();
		}

		public static void OnEndRequest()
		{
			Settings.ModuleContext.OnWebRequest();
			
			// For General license users, JavaScript is used to modify HTML pages.
			// Modified pages contains message telling visitor that the license is not for commercial use
			if ((LicenseProvider.ActiveLicense.IssuedTo == "GENERAL") &&
				(HttpContext.Current.Response.ContentType.ToLower() == "text/html") &&
				(HttpContext.Current.Request.Browser.EcmaScriptVersion.Major >= 1))
			{
				
				HttpContext.Current.Response.Write("<SCRIPT language=\"javascript\">document.title = document.title + ' - TORLETIA LICENSE NOT FOR COMMERCIAL USE';</SCRIPT>");
			}
		}

		/// <summary>
		/// Denial is detected on the exception itself or on its innermost inner exception, because
		/// page exceptions can arrive wrapped. Only admin requests are redirected, and Redirect
		/// with true ends the response. All other errors, including denials outside admin, go to
		/// the module context.
		/// </summary>
		public static void OnError(Exception ex)
		{
			HttpContext context = HttpContext.Current;
			if (ex == null)
				return;
			Exception rootException = ex;
			while (rootException.InnerException != null)
				rootException = rootException.InnerException;
			if (ex is GarlaZa.Security.AccessDeniedException ||
				rootException is GarlaZa.Security.AccessDeniedException)
			{
				if (Settings.IsInAdmin)
				{
					context.Response.Redirect(Settings.AdminFolder + "AccessDenied.aspx", true);
					return;
				}
			}
			if (Settings.ModuleContext != null)
				Settings.ModuleContext.OnUnhandledException(ex);
			else
				throw new ApplicationException("No ModuleContext has been loaded", ex);
		}

		public static void OnStart()
		{
			HttpContext context = HttpContext.Current;
			
			// Register ComponentArt WebUI license
			context.Application["GarlaZa_ComponentArtWebUI_AppKey"] = "This edition of ComponentArt Web.UI is licensed for GarlaZa application only.";
			context.Application["GarlaZa_ComponentArtWebChart_AppKey"] = "This edition of ComponentArt WebChart is licensed for GarlaZa application only.";
			// load settings
			Settings.LoadSettings();
		}
		/// <summary>
		/// Returns the input when it is already specific. For a neutral culture, returns the first
		/// specific culture whose parent equals it, in GetCultures order, or null when none
		/// matches.
		/// </summary>
		private static CultureInfo GetSpecificCulture(CultureInfo neutralCulture)
		{
			if (neutralCulture.IsNeutralCulture)
			{
				CultureInfo[] specificCultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
				foreach (CultureInfo ci in specificCultures)
					if (ci.Parent.Equals(neutralCulture))
						return ci;
				return null;
			}
			else
				return neutralCulture;
		}
	}
}
