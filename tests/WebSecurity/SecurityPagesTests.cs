/*
 * Drives the Security pages over HTTP as the administrator, whom the constructor signs into
 * m_browser. Users and groups are created through the forms, found through SearchGroupsAndUsers,
 * loaded, edited and removed, with checks against the pages and, for users, the database. Get
 * prefixes the Security folder and asserts status 200; AddUser and AddGroup fill the forms as a
 * browser would; Id, RemoveTarget, Select and Choose pick ids, postback targets and options out of
 * the HTML. Names come from Unique, so tests do not collide in the shared database.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Web;
using GarlaZa.Core;
using GarlaZa.Core.Data;
using GarlaZa.Core.Modules.Security;
using GarlaZa.Tests.Security;
using GarlaZa.Tests.Web;
using Xunit;

namespace GarlaZa.Tests.WebSecurity
{
    /// <summary>Security/EditUser, EditGroup and SearchGroupsAndUsers, driven over HTTP as the administrator.</summary>
    [Collection("Site")]
    public class SecurityPagesTests
    {
        /// <summary>Neither added nor failed: a validator stopped the save.</summary>
        private const string Refused = "^(?s)(?!.*panelEditUserMainProceed)(?!.*panelEditUserError)";

        private readonly SiteFixture m_fixture;
        private readonly Browser m_browser;

        public SecurityPagesTests(SiteFixture fixture)
        {
            TestEnvironment.Init();
            m_fixture = fixture;
            m_browser = fixture.Site.Browser();
            fixture.LogIn(m_browser);
        }

        [Fact]
        public void CreatedUserLoadsWithItsValuesAndGroups()
        {
            string g1 = Unique("g"), g2 = Unique("g"), name = Unique("u");
            AddGroup(g1);
            AddGroup(g2);
            // panelEditUserMainProceed is the page's sign that the user was added.
            Assert.Contains("id=\"panelEditUserMainProceed\"", AddUser(name, "Given", g1, g2).Html);
            WebPage user = Get("EditUser.aspx?task=load&userId=" + Id(Search(name, "users"), "userId", name));
            // These are the values Fill and AddUser posted: birth date 1980-2-3, language en-GB,
            // email and alias built from the name.
            Assert.Equal(new[] { "Given", "Sur", name + "@example.org", "1980", "2", "3", "en-GB", name, "alias-" + name },
                Array.ConvertAll(new[] { "textBoxGivenName", "textBoxSurName", "textBoxEmail", "dropDownListDateYear", "dropDownListDateMonth",
                    "dropDownListDateDay", "dropDownListLanguage", "textBoxUserName", "textBoxAlias" }, user.Value));
            // Group 2 of Select is the options markup of the selected-groups list.
            string selected = Select(user, "listBoxSelectedGroups").Groups[2].Value;
            Assert.Contains(">" + g1 + "<", selected);
            Assert.Contains(">" + g2 + "<", selected);
        }

        [Fact]
        public void MissingRequiredFieldOrDateAndDuplicateUserNameAreRefused()
        {
            string name = Unique("u");
            // An empty given name is refused, and so is a form filled without choosing a birth
            // date.
            Assert.Matches(Refused, AddUser(name, "").Html);
            Assert.Matches(Refused, Fill(Get("EditUser.aspx?task=new"), name, "No birth date").Submit("buttonSave").Html);
            // No user exists under the name after the two refusals.
            Assert.Null(DatabaseHandler.GetScalar("spGarlaZaGetUserByUserName", name));
            Assert.Contains("panelEditUserMainProceed", AddUser(name, "First").Html);
            // A second add with the same user name is refused, and the search lists a single user.
            Assert.Matches(Refused, AddUser(name, "Second").Html);
            Assert.Single(Regex.Matches(Search(name, "users").Html, "userId="));
        }

        [Fact]
        public void UserIsEditedThenRemovedForGood()
        {
            string name = Unique("u");
            AddUser(name, "Given");
            string url = "EditUser.aspx?task=load&userId=" + Id(Search(name, "users"), "userId", name);
            // The edit saves without the error panel, and a reload shows the new given name.
            Assert.DoesNotContain("panelEditUserError", Get(url).Set("textBoxGivenName", "Changed").Submit("buttonSave").Html);
            Assert.Equal("Changed", Get(url).Value("textBoxGivenName"));
            // Remove leads to Blank.aspx, and a lookup by user name then returns null.
            Assert.Equal("/Torletia/Admin/Blank.aspx", Get(url).Submit("buttonRemove").Url.AbsolutePath);
            Assert.Null(DatabaseHandler.GetScalar("spGarlaZaGetUserByUserName", name));
        }

        [Fact]
        public void GroupWithChildIsEditedRefusesACycleAndIsRemoved()
        {
            // Names with a markup character are shown as text.
            string child = Unique("c") + " & x", parent = Unique("p");
            // The " & x" in the child's name makes the pages encode it; AddGroup returns the id
            // found by search.
            string childUrl = "EditGroup.aspx?task=load&groupId=" + AddGroup(child);
            // The parent is created with the child already selected.
            int parentId = AddGroup(parent, child);
            string parentUrl = "EditGroup.aspx?task=load&groupId=" + parentId;
            Assert.Contains(">" + HttpUtility.HtmlEncode(child) + "<", Select(Get(parentUrl), "listBoxSelectedGroups").Groups[2].Value);
            Get(parentUrl).Set("textBoxGroupName", parent + " & x").Submit("buttonSave");
            Assert.Equal(parent + " & x", Get(parentUrl).Value("textBoxGroupName"));
            // Adding the renamed parent as a child of its own child would make a cycle, so the
            // save shows panelEditGroupError with the name encoded.
            WebPage cycle = Choose(Get(childUrl), "listBoxAvailableGroups", parent + " & x").Submit("buttonAddGroupToList").Submit("buttonSave");
            Assert.Contains("id=\"panelEditGroupError\"", cycle.Html);
            Assert.Contains(" &amp; x'.", cycle.Html);
            // After the refusal the child still has no groups, and the parent still lists the
            // child.
            Assert.DoesNotContain("<option", Select(Get(childUrl), "listBoxSelectedGroups").Groups[2].Value);
            Assert.Contains(">" + HttpUtility.HtmlEncode(child) + "<", Select(Get(parentUrl), "listBoxSelectedGroups").Groups[2].Value);
            // Removing the child leaves the parent with no selected groups, and saving the parent
            // still succeeds.
            Assert.Equal("/Torletia/Admin/Blank.aspx", Get(childUrl).Submit("buttonRemove").Url.AbsolutePath);
            WebPage parentPage = Get(parentUrl);
            Assert.DoesNotContain("<option", Select(parentPage, "listBoxSelectedGroups").Groups[2].Value);
            WebPage saved = parentPage.Submit("buttonSave");
            Assert.True(saved.Status == 200 && !saved.Contains("panelEditGroupError"), saved.Html);
            Assert.Equal("/Torletia/Admin/Blank.aspx", Get(parentUrl).Submit("buttonRemove").Url.AbsolutePath);
            // Once removed, the parent is no longer listed by search.
            Assert.DoesNotContain("groupId=" + parentId + "\"", Search(parent, "groups").Html);
        }

        [Fact]
        public void SearchListsGroupsAndUsersAndRemovesFromTheList()
        {
            string prefix = Unique("s");
            AddGroup(prefix + "g");
            AddUser(prefix + "u", "Given");
            WebPage found = Search(prefix, "all");
            int groupId = Id(found, "groupId", prefix + "g"), userId = Id(found, "userId", prefix + "u");
            // A search by "users" lists no group links.
            Assert.DoesNotContain("groupId=", Search(prefix, "users").Html);
            WebPage removed = found.PostBack(RemoveTarget(found, "userId=" + userId));
            // After removal from the list, the user's row can still be read, and the assertion
            // checks the boolean at column 9.
            using (DbDataReader reader = DatabaseHandler.GetReader("spGarlaZaGetUser", userId))
                Assert.True(reader.Read() && reader.GetBoolean(9), "the user is removed softly");
            Assert.DoesNotContain("userId=" + userId + "\"", removed.Html);
            // a second remove from the list the first one rebuilt
            Assert.DoesNotContain("groupId=" + groupId + "\"", removed.PostBack(RemoveTarget(removed, "groupId=" + groupId)).Html);
        }

        [Fact]
        public void SecurityReadAloneGivesNoRemoveButtonsAndDisablesSaving()
        {
            TestEnvironment.StartBehindLicence();
            IUser reader = SecurityTest.NewUser(Unique("reader"), "pw");
            reader.AdministrativeAccessRights.GarlaZa = reader.AdministrativeAccessRights.Security.Read = true;
            reader = Settings.DefaultSecurity.AddUser(reader);
            try
            {
                Browser browser = m_fixture.Site.Browser();
                m_fixture.LogIn(browser, reader.UserName, "pw");
                // The reader can search and sees itself listed, but no __doPostBack remove links
                // are rendered.
                WebPage found = Search(reader.UserName, "all", browser);
                Assert.Contains("userId=" + reader.ID + "\"", found.Html);
                Assert.DoesNotContain("javascript:__doPostBack", found.Html);
                // Save on a new user and Remove on an existing one are both rendered disabled for
                // the reader.
                Assert.Matches("name=\"buttonSave\"[^>]*disabled", Get("EditUser.aspx?task=new", browser).Html);
                Assert.Matches("name=\"buttonRemove\"[^>]*disabled", Get("EditUser.aspx?task=load&userId=" + reader.ID, browser).Html);
            }
            finally
            {
                Settings.DefaultSecurity.RemoveUser(reader, true);
            }
        }

        private static string Unique(string prefix)
        {
            // 12 hex characters of a GUID are appended, so "u" gives a 13-character name.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        private WebPage Get(string url, Browser browser = null)
        {
            WebPage page = (browser ?? m_browser).Get("Torletia/Admin/Security/" + url);
            // On any status but 200, the failure message is the page's HTML.
            Assert.True(page.Status == 200, page.Html);
            return page;
        }

        private int AddGroup(string name, params string[] children)
        {
            WebPage page = Get("EditGroup.aspx?task=new");
            // Children are selected and moved into the list before the name is set and saved.
            if (children.Length > 0)
                page = Choose(page, "listBoxAvailableGroups", children).Submit("buttonAddGroupToList");
            page = page.Set("textBoxGroupName", name).Submit("buttonSave");
            Assert.Contains("id=\"panelEditGroupMainProceed\"", page.Html);
            // The proceed panel shows the saved name in bold and encoded; the id is then found by
            // searching for that name.
            Assert.Contains("<b>" + HttpUtility.HtmlEncode(name) + "</b>", page.Html);
            return Id(Search(name, "groups"), "groupId", name);
        }

        /// <summary>Fills the new-user form as a browser does (year and month post back) and saves it.</summary>
        private WebPage AddUser(string name, string givenName, params string[] groups)
        {
            // Year and month each post back before the next field is set, so every request carries
            // the state the previous postback returned.
            WebPage page = Get("EditUser.aspx?task=new").Set("dropDownListDateYear", "1980").PostBack("dropDownListDateYear");
            page = page.Set("dropDownListDateMonth", "2").PostBack("dropDownListDateMonth").Set("dropDownListDateDay", "3");
            if (groups.Length > 0)
                page = Choose(page, "listBoxAvailableGroups", groups).Submit("buttonAddGroupToList");
            return Fill(page, name, givenName).Submit("buttonSave");
        }

        private static WebPage Fill(WebPage page, string name, string givenName)
        {
            // The password and its confirmation are the same, so only the fields under test can
            // cause a refusal.
            return page.Set("textBoxGivenName", givenName).Set("textBoxSurName", "Sur").Set("textBoxEmail", name + "@example.org")
                .Set("dropDownListLanguage", "en-GB").Set("textBoxUserName", name).Set("textBoxAlias", "alias-" + name)
                .Set("textBoxPassword", "pw").Set("textBoxConfirmPassword", "pw");
        }

        private WebPage Search(string text, string by, Browser browser = null)
        {
            return Get("SearchGroupsAndUsers.aspx", browser).Set("textBoxSearchFor", text).Set("dropDownListSearchBy", by).Submit("buttonSearch");
        }

        /// <summary>The id in the link to the editor of the row showing name.</summary>
        private static int Id(WebPage page, string key, string name)
        {
            // The regex takes the digits of key= in a link whose text starts with the encoded
            // name; for "userId=42\" ...>u1234…" it returns 42.
            Match link = Regex.Match(page.Html, key + "=(\\d+)\"[^>]*>[^<]*" + Regex.Escape(HttpUtility.HtmlEncode(name)));
            Assert.True(link.Success, name + " is not listed:\n" + page.Html);
            return int.Parse(link.Groups[1].Value);
        }

        /// <summary>The __doPostBack target of the remove button in the row that links to link.</summary>
        private static string RemoveTarget(WebPage page, string link)
        {
            // A non-digit after link keeps "userId=4" from matching "userId=42", and the tempered
            // dot stops at </tr>, so the postback found is in the same row.
            Match button = Regex.Match(page.Html, Regex.Escape(link) + "\\D(?:(?!</tr>).)*?__doPostBack\\((?:'|&#39;)([^'&]+)", RegexOptions.Singleline);
            Assert.True(button.Success, link + " has no remove button:\n" + page.Html);
            return button.Groups[1].Value;
        }

        /// <summary>A select element: group 1 its name, group 2 its options.</summary>
        private static Match Select(WebPage page, string id)
        {
            // The lazy match with Singleline stops at the first </select>, and a name that ends
            // with id also matches names with a container prefix.
            return Regex.Match(page.Html, "<select[^>]*name=\"([^\"]*" + id + ")\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
        }

        /// <summary>Selects the options with these texts in a (multi-)select, which the page may not post yet.</summary>
        private static WebPage Choose(WebPage page, string id, params string[] texts)
        {
            Match select = Select(page, id);
            // The select's fields are removed first, so only the chosen options are posted, one
            // field per option.
            page.Fields.RemoveAll(f => f.Key == select.Groups[1].Value);
            foreach (string text in texts)
            {
                // Option texts are matched HTML-encoded, as the page renders them; the option's
                // numeric value is what gets posted.
                Match option = Regex.Match(select.Groups[2].Value, "value=\"(\\d+)\">" + Regex.Escape(HttpUtility.HtmlEncode(text)) + "<");
                Assert.True(option.Success, text + " is not offered");
                page.Fields.Add(new KeyValuePair<string, string>(select.Groups[1].Value, option.Groups[1].Value));
            }
            return page;
        }
    }
}
