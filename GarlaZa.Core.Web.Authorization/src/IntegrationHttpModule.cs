/*
 * Keeps the local security store in step with the membership user who authenticated on each
 * request. Init hooks context_AuthenticateRequest, which reads the identity and asks
 * Settings.DefaultSecurity for the current local user. A known local user is synchronized once per
 * browser session, tracked by a cookie, and nothing is created. An unknown one is created from the
 * membership record. ShouldSynchronize is the override point that can veto either path.
 */
namespace GarlaZa.Core.Web.Authorization
{
	using GarlaZa.Core.Modules.Security;
	using System;
	using System.Web;
	using System.Web.Security;

	internal class IntegrationHttpModule : IHttpModule
	{
		static private object m_lockObject = new object();
		static private bool m_started = false;

		protected virtual string StateCookieName
		{
			get
			{
				// Uses the runtime type's full name, so a subclass gets its own cookie, e.g.
				// GarlaZa.Core.Web.Authorization.IntegrationHttpModule_state.
				return this.GetType().ToString() + "_state";
			}
		}

		public void Init(HttpApplication context)
		{
			context.AuthenticateRequest += new EventHandler(context_AuthenticateRequest);
			if ( ! m_started )
			{
				lock (m_lockObject)
				{
					if ( ! m_started )
					{
						m_started = true;
					}
				}
			}
		}

		protected void context_AuthenticateRequest(object sender, EventArgs e)
		{
			if (HttpContext.Current == null)
			{
				return;
			}

			if (HttpContext.Current.User == null)
			{
				return;
			}

			if (HttpContext.Current.User.Identity == null)
			{
				return;
			}

			string userName = HttpContext.Current.User.Identity.Name;
			if (userName != null)
			{

				IUser user = Settings.DefaultSecurity.CurrentUser;
				if (user != null)
				{
					//Tell platform who we are.
					if (HttpContext.Current.Request.Cookies[StateCookieName] == null)
					{
						// The cookie is set before synchronizing and has no expiry, so the browser
						// keeps it only for its session and later requests skip the sync.
						HttpContext.Current.Response.Cookies.Add(new HttpCookie(StateCookieName, "1"));
						//Synchronize user and groups if new login
						System.Web.Security.MembershipUser membershipUser = Membership.GetUser();
						if (membershipUser != null && ShouldSynchronize(membershipUser))
						{
							Integrator.SynchronizeUser(membershipUser, null, false);
						}
					}
				}
				else
				{
					System.Web.Security.MembershipUser membershipUser = Membership.GetUser();
					// Creation is allowed only when the membership record's name matches the
					// identity name, ignoring case.
					if (membershipUser != null && ShouldSynchronize(membershipUser) && membershipUser.UserName.Equals(userName, StringComparison.InvariantCultureIgnoreCase))
					{
						Integrator.SynchronizeUser(membershipUser, null, true);
					}
				}
			}
		}

		protected virtual bool ShouldSynchronize(System.Web.Security.MembershipUser user)
		{
			return true;
		}

		public void Dispose() {}
	}
}
