/*
 * Exercises the security web service by posting hand-built SOAP 1.1 envelopes over HTTP and
 * reading the reply body. Call builds each request from alternating name and value arguments. It
 * turns a SOAP fault into an InvalidOperationException that carries the fault text, so AssertFault
 * can look for a server exception name in it. LogOn and LogOnAdmin return session keys that later
 * calls pass as sessionKey. Each test logs on for itself, so no test reuses another test's
 * session.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using GarlaZa.Core.Data;
using GarlaZa.Core.Modules.Security;
using GarlaZa.Core.Web.Services;
using GarlaZa.Tests.Web;
using Xunit;
using static GarlaZa.Tests.Security.SecurityTest;

namespace GarlaZa.Tests.WebServices
{
    /// <summary>Torletia/WebServices/SecurityService.asmx, called with SOAP 1.1 envelopes over HTTP.</summary>
    [Collection("Site")]
    public class SecurityServiceTests
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        /// <summary>
        /// Used both for the body elements and as the prefix of the SOAPAction header, so it has to
        /// match the service's own namespace.
        /// </summary>
        private static readonly XNamespace Ns = "http://vendor.example/GarlaZa/Security";
        private readonly string m_url;

        public SecurityServiceTests(SiteFixture fixture)
        {
            TestEnvironment.StartBehindLicence();
            m_url = fixture.Site.BaseUrl + "Torletia/WebServices/SecurityService.asmx";
        }

        /// <summary>Posts the call; returns the method's result element (null when nil) or throws the fault's text.</summary>
        private XElement Call(string method, params object[] parameters)
        {
            XElement call = new XElement(Ns + method);
            // Arguments alternate name and value: ("sessionKey", key, "id", 5) gives child
            // elements sessionKey and id. An odd count throws IndexOutOfRangeException on the last
            // name. A value can be an object[] of elements, as NewUser returns, which become
            // nested children.
            for (int i = 0; i < parameters.Length; i += 2)
                call.Add(new XElement(Ns + (string)parameters[i], parameters[i + 1]));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            // The header is the quoted namespace, a slash and the method name, e.g. the namespace
            // followed by "/LogOnUser".
            request.Headers["SOAPAction"] = "\"" + Ns.NamespaceName + "/" + method + "\"";
            byte[] body = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XElement(Soap + "Body", call)).ToString());
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            {
                // Single throws unless the Body holds exactly one element.
                XElement reply = XDocument.Load(response.GetResponseStream()).Root.Element(Soap + "Body").Elements().Single();
                if (reply.Name == Soap + "Fault")
                    throw new InvalidOperationException((string)reply.Element("faultstring"));
                XElement result = reply.Element(Ns + method + "Result");
                // Null when the Result element is missing or carries xsi:nil="true". A missing nil
                // attribute casts to a null bool?, which is not equal to true, so the element is
                // returned.
                return result == null || (bool?)result.Attribute(XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "nil") == true ? null : result;
            }
        }

        private string LogOn(string userName, string password)
        {
            // Casting a null element to string gives null, which is what a wrong password returns.
            return (string)Call("LogOnUser", "userName", userName, "password", password);
        }

        private string LogOnAdmin()
        {
            return LogOn(SiteFixture.AdminName, SiteFixture.AdminPassword);
        }

        private static object[] NewUser(string name)
        {
            // The password "pw" is the one the tests later log on with.
            return new object[] { new XElement(Ns + "ID", -1), new XElement(Ns + "UserName", name), new XElement(Ns + "Password", "pw"),
                new XElement(Ns + "EMail", name + "@example.org"), new XElement(Ns + "GivenName", "Given"), new XElement(Ns + "SurName", "Sur"),
                new XElement(Ns + "Culture", "sv-SE"), new XElement(Ns + "BirthDate", "1980-02-03") };
        }

        private void AssertFault(string exception, string method, params object[] parameters)
        {
            // Passes when the name appears anywhere in the fault text, not only as its exact type.
            Assert.Contains(exception, Assert.Throws<InvalidOperationException>(() => Call(method, parameters)).Message);
        }

        [Fact]
        public void LogOnUserGivesAKeyOnlyForTheRightPassword()
        {
            // Guid.Parse throws on text that is not a GUID, so a malformed key also fails the
            // test.
            Assert.NotEqual(Guid.Empty, Guid.Parse(LogOnAdmin()));
            Assert.Null(LogOn(SiteFixture.AdminName, "wrong"));
        }

        [Fact]
        public void GetCurrentUserGivesTheSessionsUserAndGetUserNeedsSecurityRead()
        {
            string admin = LogOnAdmin();
            IUser plain = AddUser(Unique("ws"));
            string key = LogOn(plain.UserName, "pw");
            Assert.Equal(SiteFixture.AdminName, (string)Call("GetCurrentUser", "sessionKey", admin).Element(Ns + "UserName"));
            XElement user = Call("GetUser", "sessionKey", admin, "id", plain.ID);
            Assert.Equal(new[] { plain.ID.ToString(), plain.UserName, "1980-02-03" },
                new[] { "ID", "UserName", "BirthDate" }.Select(n => (string)user.Element(Ns + n)));
            // The plain user's own key is refused where the admin's key succeeded.
            AssertFault("AccessDeniedException", "GetUser", "sessionKey", key, "id", plain.ID);
        }

        [Fact]
        public void AddUserNeedsSecurityCreate()
        {
            string name = Unique("ws");
            XElement added = Call("AddUser", "sessionKey", LogOnAdmin(), "user", NewUser(name));
            // The user is read back from the server side using the ID returned by the service, so
            // this checks what was actually stored.
            IUser user = Handler.GetUser((int)added.Element(Ns + "ID"));
            Assert.Equal(new[] { name, name, "sv-SE" }, new[] { user.UserName, user.Alias, user.Culture.Name });
            // The new user's own key is refused when it tries to add a further user.
            AssertFault("AccessDeniedException", "AddUser", "sessionKey", LogOn(name, "pw"), "user", NewUser(Unique("ws")));
        }

        [Fact]
        public void AddGroupMemberPutsTheUserInTheGroupAndNeedsSecurityChange()
        {
            IUser user = AddUser(Unique("ws"));
            IGroup group = AddGroup(Unique("g"));
            AssertFault("AccessDeniedException", "AddGroupMember", "sessionKey", LogOn(user.UserName, "pw"), "groupId", group.ID, "userId", user.ID);
            Call("AddGroupMember", "sessionKey", LogOnAdmin(), "groupId", group.ID, "userId", user.ID);
            // GetScalar yields a single value, so this holds only when that group is the one
            // returned first for the user.
            Assert.Equal(group.ID, Convert.ToInt32(DatabaseHandler.GetScalar("spGarlaZaGetUserGroups", user.ID)));
        }

        [Fact]
        public void LogOffUserEndsTheSession()
        {
            string key = LogOnAdmin();
            int id = Handler.GetUserByUserName(SiteFixture.AdminName).ID;
            Assert.NotNull(Call("GetUser", "sessionKey", key, "id", id));
            Call("LogOffUser", "sessionKey", key);
            AssertFault("InvalidSessionKeyException", "GetUser", "sessionKey", key, "id", id);
            // After log off, GetUser faults, but GetCurrentUser returns nil rather than a fault.
            Assert.Null(Call("GetCurrentUser", "sessionKey", key));
        }

        [Fact]
        public void RemoveSessionOfAUserEndsItsLatestSession()
        {
            IUser user = AddUser(Unique("ws"));
            Guid first = SessionHandler.CreateSession(user);
            Guid latest = SessionHandler.CreateSession(user);
            // Only the latest session goes; the first one still verifies afterwards.
            SessionHandler.RemoveSession(user);
            Assert.Null(SessionHandler.GetSessionUser(latest));
            Assert.Equal(user.ID, SessionHandler.VerifySession(first).ID);
        }
    }
}
