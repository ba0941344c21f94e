/*
 * Drives the administrative and module rights editors and the site editor as the administrator,
 * then checks the saved rights in later page loads and through Handler. Boxes maps each right of a
 * row to its checkbox's posted name and checked state; Tick rewrites the form fields so exactly
 * the chosen rights are posted; Ticked reads back the checked ones. SearchAndAdd adds a group or
 * user row through the search box. Tests save, reload, sometimes save again from the page the
 * first save returned, and sign other users in to check what they are denied.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GarlaZa.Core;
using GarlaZa.Core.Modules.Security;
using GarlaZa.Tests.Web;
using Xunit;
using static GarlaZa.Tests.Security.SecurityTest;

namespace GarlaZa.Tests.WebRights
{
    /// <summary>The rights editors (admin sections, modules) and the site editor with its two tabs.</summary>
    [Collection("Site")]
    public class RightsPagesTests
    {
        private const string Security = "Torletia/Admin/Security/AdministrativeAccessRights.aspx?securityHandler=GarlaZa&accessRightSectionId=11";
        private const string Sites = "Torletia/Admin/Sites/EditSite.aspx";
        private readonly SiteFixture m_site;
        private readonly Browser m_admin;

        public RightsPagesTests(SiteFixture site)
        {
            TestEnvironment.StartBehindLicence();
            m_site = site;
            // Each test instance signs in its own administrator browser.
            m_admin = LogIn(SiteFixture.AdminName, SiteFixture.AdminPassword);
        }

        private Browser LogIn(string userName, string password)
        {
            Browser browser = m_site.Site.Browser();
            m_site.LogIn(browser, userName, password);
            return browser;
        }

        /// <summary>Searches with the page's (or tab's) search box and adds the only hit.</summary>
        private static WebPage SearchAndAdd(WebPage page, string text, string by)
        {
            // Assert.Single makes sure exactly one add button was rendered, so buttonAdd adds the
            // intended row; the regex matches any name ending in $buttonAdd.
            page = page.Set("textBoxSearchFor", text).Set("dropDownListSearchBy", by).Submit("buttonSearch");
            Assert.Single(Regex.Matches(page.Html, @"name=""[^""]*\$buttonAdd"""));
            return page.Submit("buttonAdd");
        }

        /// <summary>The rights checkboxes of a row ("group_12", "user_7"): right name → (posted name, checked).</summary>
        private static Dictionary<string, KeyValuePair<string, bool>> Boxes(WebPage page, string owner)
        {
            Dictionary<string, KeyValuePair<string, bool>> boxes = new Dictionary<string, KeyValuePair<string, bool>>();
            // For owner "group_12", a box named "...access_checkbox_group_12_3" with
            // checked="checked" and value="Read" gives "Read" → (that name, true). A repeated
            // right name keeps its last box.
            foreach (Match box in Regex.Matches(page.Html, @"name=""([^""]*access_checkbox_" + owner + @"_\d+)""( checked=""checked"")? value=""(\w+)"""))
                boxes[box.Groups[3].Value] = new KeyValuePair<string, bool>(box.Groups[1].Value, box.Groups[2].Success);
            return boxes;
        }

        /// <summary>Ticks exactly the given rights of a row.</summary>
        private static WebPage Tick(WebPage page, string owner, params string[] rights)
        {
            foreach (KeyValuePair<string, KeyValuePair<string, bool>> box in Boxes(page, owner))
            {
                // An unchecked box posts nothing, so every box's field is removed first, and only
                // the chosen rights are added back with the value "on".
                page.Fields.RemoveAll(f => f.Key == box.Value.Key);
                if (Array.IndexOf(rights, box.Key) >= 0)
                    page.Fields.Add(new KeyValuePair<string, string>(box.Value.Key, "on"));
            }
            return page;
        }

        private static string[] Ticked(WebPage page, string owner)
        {
            List<string> ticked = new List<string>();
            foreach (KeyValuePair<string, KeyValuePair<string, bool>> box in Boxes(page, owner))
                if (box.Value.Value)
                    ticked.Add(box.Key);
            return ticked.ToArray();
        }

        [Fact]
        public void GroupGetsSecuritySectionRightsKeptAfterReloadThenRowIsRemoved()
        {
            IUser member = NewUser(Unique("member"), "pw");
            member.AdministrativeAccessRights.GarlaZa = true;
            member = Handler.AddUser(member);
            IGroup group = AddGroup(Unique("sec"), member);
            string row = "group_" + group.ID;
            try
            {
                // A member signed in before the group's rights change gets them, and loses them with the row.
                Browser browser = LogIn(member.UserName, "pw");
                // The member signs in before the group has rights and is denied at first.
                Assert.EndsWith("/AccessDenied.aspx", browser.Get(Security).Url.AbsolutePath);
                WebPage page = SearchAndAdd(m_admin.Get(Security), group.Name, "groups");
                // The row offers exactly Read, Create, Change and Remove, in page order.
                Assert.Equal(new[] { "Read", "Create", "Change", "Remove" }, new List<string>(Boxes(page, row).Keys).ToArray());
                page = Tick(page, row, "Read", "Change").Submit("buttonSave");
                // The same browser, with no new sign-in, is now let through.
                Assert.EndsWith("/AdministrativeAccessRights.aspx", browser.Get(Security).Url.AbsolutePath);
                // A fresh admin load shows the saved Read and Change.
                Assert.Equal(new[] { "Read", "Change" }, Ticked(m_admin.Get(Security), row));

                // The page the save gave still has the row for a further postback.
                page.Submit("removeButton_Group_" + group.ID).Submit("buttonSave");
                // After the row is removed it has no boxes, and the member is denied again.
                Assert.Empty(Boxes(m_admin.Get(Security), row));
                Assert.EndsWith("/AccessDenied.aspx", browser.Get(Security).Url.AbsolutePath);
            }
            finally
            {
                Handler.RemoveGroup(group);
                Handler.RemoveUser(member, true);
            }
        }

        [Fact]
        public void UserModuleRightIsKeptAndChangedAcrossSavesAndNamesAreShownAsText()
        {
            IUser user = NewUser(Unique("mod"), "pw");
            // Markup in the given name and the group name checks that the page writes names as
            // text.
            user.GivenName = "<b>Given</b>";
            user = Handler.AddUser(user);
            string prefix = Unique("mod");
            IGroup group = AddGroup(prefix + " <i>group</i>");
            // The module name is unique; the title carries %26 and +, which must show as "Sales
            // &amp; Marketing".
            string url = "Torletia/Admin/Security/ModuleAccessRights.aspx?module=" + Unique("m") + "&title=Sales+%26+Marketing";
            string row = "user_" + user.ID;
            // The page gets a group row and a user row, and only the user row is ticked.
            WebPage page = SearchAndAdd(SearchAndAdd(m_admin.Get(url), prefix, "groups"), user.UserName, "users");
            Assert.Contains("Sales &amp; Marketing", page.Html);
            page = Tick(page, row, "Read").Submit("buttonSave");
            Assert.Equal(new[] { "Read" }, Ticked(m_admin.Get(url), row));

            // A second save from the page the first one gave.
            Tick(page, row, "Administrate").Submit("buttonSave");
            page = m_admin.Get(url);
            // The second save posted only Administrate, so Read is gone.
            Assert.Equal(new[] { "Administrate" }, Ticked(page, row));
            Assert.True(page.Contains("&lt;b&gt;Given&lt;/b&gt;") && page.Contains("&lt;i&gt;group&lt;/i&gt;"), page.Html);
            Assert.DoesNotContain("<b>Given", page.Html);
            Assert.DoesNotContain("<i>group", page.Html);
            Handler.RemoveUser(user, true);
            Handler.RemoveGroup(group);
        }

        [Fact]
        public void SiteIsCreatedResolvedEditedGivenGroupRightsAndRemoved()
        {
            // The two aliases are unique, so site resolution can find only this site.
            string id = Unique("s"), first = "first-" + id + ".test", second = "second-" + id + ".test";
            // Each alias is added with its own postback before the site is named and saved.
            WebPage page = m_admin.Get(Sites + "?task=new").Set("textBoxAddAlias", first).Submit("buttonAddAlias");
            page = page.Set("textBoxAddAlias", second).Submit("buttonAddAlias");
            page = page.Set("textBoxSiteName", "Site " + id).Set("dropDownListCulture", "sv-SE").Submit("buttonSave");
            // The saved page's URL carries siteId; the edit URL built from it is compared with the
            // ID, name and culture of the site that the first alias resolves to.
            string edit = Sites + "?siteId=" + Regex.Match(page.Url.Query, @"siteId=(\d+)").Groups[1].Value;
            Site site = SiteHandler.ResolveSite(first);
            Assert.Equal(new object[] { edit, "Site " + id, "sv-SE" }, new object[] { Sites + "?siteId=" + site.ID, site.Name, site.Culture.Name });

            // The second alias is selected in the list box, removed by the link's postback and
            // saved, so it no longer resolves.
            m_admin.Get(edit).Set("listBoxAlias", second).PostBack("linkButtonRemoveAlias").Submit("buttonSave");
            Assert.Null(SiteHandler.ResolveSite(second));
            page = m_admin.Get(edit);
            Assert.True(page.Contains(first) && !page.Contains(second));

            IGroup group = AddGroup(Unique("site"));
            // The group row is added on the site editor and saved with Read; the second save adds
            // Change.
            page = Tick(SearchAndAdd(page, group.Name, "groups"), "group_" + group.ID, "Read").Submit("buttonSave");
            // A second save from the page the first one gave.
            Tick(page, "group_" + group.ID, "Read", "Change").Submit("buttonSave");
            ISiteAccessRights rights = Handler.GetGroup(group.ID).GetSiteAccessRights(site);
            // The order is Read, Create, Change, Remove, Administrate.
            Assert.Equal(new[] { true, false, true, false, false }, new[] { rights.Read, rights.Create, rights.Change, rights.Remove, rights.Administrate });

            // A user without the site's Remove right cannot remove it.
            IUser outsider = NewUser(Unique("outsider"), "pw");
            outsider.AdministrativeAccessRights.GarlaZa = true;
            outsider = Handler.AddUser(outsider);
            // The outsider has the GarlaZa right but no right on this site, so Remove is denied
            // and the site remains (no panelNotFound).
            Assert.EndsWith("/AccessDenied.aspx", LogIn(outsider.UserName, "pw").Get(edit).Submit("buttonRemove").Url.AbsolutePath);
            Assert.DoesNotContain("id=\"panelNotFound\"", m_admin.Get(edit).Html);
            Handler.RemoveUser(outsider, true);

            // Removal redirects to Blank.aspx, and the editor then shows panelNotFound with no
            // form.
            Assert.EndsWith("/Torletia/Admin/Blank.aspx", m_admin.Get(edit).Submit("buttonRemove").Url.AbsolutePath);
            page = m_admin.Get(edit);
            Assert.True(page.Contains("id=\"panelNotFound\"") && !page.Contains("textBoxSiteName"));
            Handler.RemoveGroup(group);
        }

        [Fact]
        public void SiteWithoutNameIsRefused()
        {
            string alias = Unique("noname-") + ".test";
            // An alias is added, then the site is saved with no name.
            WebPage page = m_admin.Get(Sites).Set("textBoxAddAlias", alias).Submit("buttonAddAlias").Submit("buttonSave");
            // With no siteId in the URL, the save did not take, the validator shows, and the alias
            // does not resolve.
            Assert.DoesNotContain("siteId", page.Url.Query);
            Assert.Contains("id=\"tabPageSettings_validatorSiteName\"", page.Html);
            Assert.Null(SiteHandler.ResolveSite(alias));
        }

        [Fact]
        public void SecurityReadAloneDisablesSaveAndWithoutItTheRightsPagesAreDenied()
        {
            IUser reader = NewUser(Unique("reader"), "pw"), outsider = NewUser(Unique("outsider"), "pw");
            reader.AdministrativeAccessRights.GarlaZa = outsider.AdministrativeAccessRights.GarlaZa = true;
            reader.AdministrativeAccessRights.Security.Read = true;
            reader.GivenName = "<b>Given</b>";
            reader = Handler.AddUser(reader);
            outsider = Handler.AddUser(outsider);

            string html = LogIn(reader.UserName, "pw").Get(Security).Html;
            // Security.Read alone renders buttonSave disabled.
            Assert.Matches(@"<input type=""submit"" name=""buttonSave"" [^>]*disabled", html);
            // The row text is the encoded given name, then "Sur" and the user name in parentheses.
            Assert.Contains("&lt;b&gt;Given&lt;/b&gt; Sur (" + reader.UserName + ")", html);
            Browser browser = LogIn(outsider.UserName, "pw");
            Assert.EndsWith("/AccessDenied.aspx", browser.Get(Security).Url.AbsolutePath);
            // The outsider, without Security rights, is denied both the section page and the
            // module rights page.
            Assert.EndsWith("/AccessDenied.aspx", browser.Get("Torletia/Admin/Security/ModuleAccessRights.aspx?module=M").Url.AbsolutePath);
            Handler.RemoveUser(reader, true);
            Handler.RemoveUser(outsider, true);
        }
    }
}
