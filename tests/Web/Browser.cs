/*
 * Drives an ASP.NET WebForms site over HTTP for tests. Browser sends every request with one shared
 * cookie container and follows redirects itself, turning each final response into a WebPage.
 * WebPage scans the HTML with regular expressions for the form's action and the name/value pairs a
 * browser would post. Tests change fields with Set and then call Submit or PostBack, which post a
 * copy of those fields through the same Browser and return the next page. This keeps the session
 * cookies. Controls may be named by their short ID, because NameOf maps it to the posted name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace GarlaZa.Tests.Web
{
    /// <summary>
    /// A small HTTP client that keeps its cookies and follows redirects: GET a page, then post its
    /// WebForms form back (<see cref="WebPage"/>).
    /// </summary>
    public class Browser
    {
        private readonly Uri m_base;
        /// <summary>
        /// One container serves every request, so session and login cookies from any response go
        /// with later requests.
        /// </summary>
        private readonly CookieContainer m_cookies = new CookieContainer();

        public Browser(string baseUrl)
        {
            // Relative URLs are resolved against this base, while an absolute URL passed to Get or
            // Post replaces it.
            m_base = new Uri(baseUrl);
        }

        public CookieContainer Cookies
        {
            get { return m_cookies; }
        }

        /// <summary>GET; url is absolute or relative to the site's base URL.</summary>
        public WebPage Get(string url)
        {
            // A null body is what makes Send issue a GET.
            return Send(new Uri(m_base, url), null);
        }

        /// <summary>POST of form fields (name, value), in order.</summary>
        public WebPage Post(string url, IEnumerable<KeyValuePair<string, string>> fields)
        {
            StringBuilder body = new StringBuilder();
            // Pairs are joined as key=value with '&' and UrlEncode uses UTF-8, so ("a b", "é")
            // becomes "a+b=%c3%a9"; repeated keys stay, which is how a multi-selection is posted.
            foreach (KeyValuePair<string, string> field in fields)
                body.Append(body.Length > 0 ? "&" : "").Append(HttpUtility.UrlEncode(field.Key)).Append('=').Append(HttpUtility.UrlEncode(field.Value));
            return Send(new Uri(m_base, url), body.ToString());
        }

        private WebPage Send(Uri uri, string body)
        {
            for (int redirects = 0; ; redirects++)
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.CookieContainer = m_cookies;
                // Redirects are handled by the loop instead, which turns each one into a GET and
                // stops following after ten.
                request.AllowAutoRedirect = false;
                // 300000 ms, five minutes, applies both to getting the response and to reading or
                // writing the streams.
                request.Timeout = request.ReadWriteTimeout = 300000;
                if (body != null)
                {
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(bytes, 0, bytes.Length);
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e)
                {
                    // GetResponse throws on 4xx and 5xx statuses, yet the error response is still
                    // read so the page carries its status and body. Without any response, such as
                    // on a timeout, the page gets status 0 and the exception message as its HTML.
                    response = (HttpWebResponse)e.Response;
                    if (response == null)
                        return new WebPage(this, uri, 0, e.Message);
                }
                using (response)
                {
                    int status = (int)response.StatusCode;
                    string location = response.Headers["Location"];
                    // Only a 3xx with a Location header is followed, at most ten times: on the
                    // eleventh such response redirects is 10 and the redirect itself is returned
                    // as the page.
                    if (status >= 300 && status < 400 && location != null && redirects < 10)
                    {
                        // Location is resolved against the current URI, and the body is dropped so
                        // the next request is a GET even after a POST.
                        uri = new Uri(uri, location);
                        body = null;
                        continue;
                    }
                    // StreamReader decodes as UTF-8 unless a byte order mark says otherwise; the
                    // response's declared charset is not consulted.
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        return new WebPage(this, uri, status, reader.ReadToEnd());
                }
            }
        }
    }

    /// <summary>
    /// A page as received: its final URL, status and HTML, and the fields its form would post
    /// (hidden fields such as __VIEWSTATE and __EVENTVALIDATION, text boxes, checked boxes,
    /// selected options). Controls are named by their name (UniqueID) or by their ID.
    /// </summary>
    public class WebPage
    {
        /// <summary>
        /// Group 1 is the tag kind and group 2 the raw attribute text of an opening input, select,
        /// textarea or form tag.
        /// </summary>
        private static readonly Regex s_tag = new Regex(@"<(input|select|textarea|form)\b([^>]*)>", RegexOptions.IgnoreCase);
        /// <summary>
        /// Only quoted name="value" or name='value' pairs are seen, so flags such as checked or
        /// selected count only when written with a value.
        /// </summary>
        private static readonly Regex s_attribute = new Regex(@"([\w:-]+)\s*=\s*(?:""([^""]*)""|'([^']*)')");
        private static readonly Regex s_option = new Regex(@"<option\b([^>]*)>", RegexOptions.IgnoreCase);
        /// <summary>
        /// Captures the first argument of __doPostBack calls, whether quoted plainly or
        /// HTML-escaped, stopping at the next quote or ampersand; these targets become extra names
        /// for NameOf.
        /// </summary>
        private static readonly Regex s_postBack = new Regex(@"__doPostBack\((?:'|&#39;|&#x27;|&quot;)([^'&""]+)");

        private readonly Browser m_browser;
        /// <summary>
        /// A list rather than a dictionary keeps field order and lets one name appear several
        /// times.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Holds every named control, including buttons and unchecked boxes that are not posted, so
        /// NameOf can find them.
        /// </summary>
        private readonly List<string> m_names = new List<string>();
        private string m_action;

        public WebPage(Browser browser, Uri url, int status, string html)
        {
            m_browser = browser;
            Url = url;
            Status = status;
            Html = html;
            foreach (Match tag in s_tag.Matches(html))
            {
                Dictionary<string, string> a = Attributes(tag.Groups[2].Value);
                string kind = tag.Groups[1].Value.ToLowerInvariant();
                string name = Get(a, "name");
                if (kind == "form")
                {
                    // Only the first form's action is kept; a form without one gives "", which
                    // posts back to the page's own URL.
                    m_action = m_action ?? Get(a, "action") ?? "";
                    continue;
                }
                // Controls without a name are never posted.
                if (name == null)
                    continue;
                m_names.Add(name);
                if (kind == "select")
                {
                    // Options are searched only between this select tag and its closing tag.
                    int end = html.IndexOf("</select>", tag.Index, StringComparison.OrdinalIgnoreCase);
                    string first = null;
                    bool any = false;
                    foreach (Match option in s_option.Matches(html.Substring(tag.Index, end - tag.Index)))
                    {
                        Dictionary<string, string> o = Attributes(option.Groups[1].Value);
                        first = first ?? Get(o, "value");
                        if (o.ContainsKey("selected"))
                        {
                            m_fields.Add(new KeyValuePair<string, string>(name, Get(o, "value")));
                            any = true;
                        }
                    }
                    // A single select with nothing selected posts its first option, as browsers
                    // do, while a multiple select then posts nothing.
                    if (!any && first != null && !a.ContainsKey("multiple"))
                        m_fields.Add(new KeyValuePair<string, string>(name, first));
                }
                else if (kind == "textarea")
                {
                    int end = html.IndexOf("</textarea>", tag.Index, StringComparison.OrdinalIgnoreCase);
                    int start = tag.Index + tag.Length;
                    // The text between the tag and "</textarea>" is HTML-decoded to give the
                    // posted value.
                    m_fields.Add(new KeyValuePair<string, string>(name, HttpUtility.HtmlDecode(html.Substring(start, end - start))));
                }
                else
                {
                    // An input without a type is treated as a text box.
                    string type = (Get(a, "type") ?? "text").ToLowerInvariant();
                    bool off = (type == "checkbox" || type == "radio") && !a.ContainsKey("checked");
                    // Buttons, files and unchecked boxes are not posted here; a clicked button is
                    // added only by Submit, and a checked box without a value posts "on".
                    if (type != "submit" && type != "image" && type != "button" && type != "reset" && type != "file" && !off)
                        m_fields.Add(new KeyValuePair<string, string>(name, Get(a, "value") ?? (type == "checkbox" || type == "radio" ? "on" : "")));
                }
            }
        }

        public Uri Url { get; private set; }
        public int Status { get; private set; }
        public string Html { get; private set; }

        /// <summary>The fields the form would post now, buttons left out.</summary>
        public List<KeyValuePair<string, string>> Fields
        {
            get { return m_fields; }
        }

        public bool Contains(string text)
        {
            return Html.Contains(text);
        }

        /// <summary>The field's (first) value, or null.</summary>
        public string Value(string idOrName)
        {
            string name = NameOf(idOrName);
            KeyValuePair<string, string> field = m_fields.Find(f => f.Key == name);
            // Find returns a default pair with a null Key when no field matches, which is what
            // marks "not found".
            return field.Key == null ? null : field.Value;
        }

        /// <summary>
        /// Sets a field (a checkbox: "on" checks it, null clears it); several values give a
        /// multi-selection.
        /// </summary>
        public WebPage Set(string idOrName, params string[] values)
        {
            string name = NameOf(idOrName);
            // All earlier values of the name are removed first, so Set replaces; a null array or
            // null values leave the field absent, as for an unchecked box.
            m_fields.RemoveAll(f => f.Key == name);
            foreach (string value in values ?? new string[0])
                if (value != null)
                    m_fields.Add(new KeyValuePair<string, string>(name, value));
            return this;
        }

        /// <summary>Posts the form back as a click on the submit button named or with that ID.</summary>
        public WebPage Submit(string button)
        {
            string name = NameOf(button);
            // A copy is posted, so the button pair is not kept on this page; that pair tells the
            // server which button was clicked.
            List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>(m_fields);
            fields.Add(new KeyValuePair<string, string>(name, ButtonValue(name)));
            // The action is HTML-decoded (for example &amp; in its query) and resolved against
            // this page's URL, giving an absolute URL that Post leaves as it is.
            return m_browser.Post(new Uri(Url, HttpUtility.HtmlDecode(m_action ?? "")).ToString(), fields);
        }

        /// <summary>Posts the form back as __doPostBack(target, argument) does (LinkButton, AutoPostBack).</summary>
        public WebPage PostBack(string target, string argument = "")
        {
            string name = NameOf(target);
            // Any existing hidden __EVENTTARGET and __EVENTARGUMENT fields are dropped first, so
            // each is posted exactly once with the new values.
            List<KeyValuePair<string, string>> fields = m_fields.FindAll(f => f.Key != "__EVENTTARGET" && f.Key != "__EVENTARGUMENT");
            fields.Add(new KeyValuePair<string, string>("__EVENTTARGET", name));
            fields.Add(new KeyValuePair<string, string>("__EVENTARGUMENT", argument));
            return m_browser.Post(new Uri(Url, HttpUtility.HtmlDecode(m_action ?? "")).ToString(), fields);
        }

        /// <summary>The posted name of a control given by name or ID (the name ending in "$" + ID).</summary>
        public string NameOf(string idOrName)
        {
            // Candidates are the tag names plus postback targets, so a LinkButton, which has no
            // input tag, can be addressed too.
            List<string> names = new List<string>(m_names);
            foreach (Match match in s_postBack.Matches(Html))
                names.Add(match.Groups[1].Value);
            if (names.Contains(idOrName))
                return idOrName;
            // Without an exact match, the first name ending in "$" or ":" plus the ID wins;
            // "ctl00$Main$Save" is found by "Save". A miss throws with the whole HTML in the
            // message.
            string found = names.Find(n => n.EndsWith("$" + idOrName) || n.EndsWith(":" + idOrName));
            if (found == null)
                throw new ArgumentException("No control '" + idOrName + "' on " + Url + ":\n" + Html);
            return found;
        }

        private string ButtonValue(string name)
        {
            // Rescans the tags for the button's value attribute, which is posted as the click's
            // value; "" when it has none or is not found.
            foreach (Match tag in s_tag.Matches(Html))
            {
                Dictionary<string, string> a = Attributes(tag.Groups[2].Value);
                if (Get(a, "name") == name)
                    return Get(a, "value") ?? "";
            }
            return "";
        }

        private static Dictionary<string, string> Attributes(string text)
        {
            // Attribute names match case-insensitively, a repeated attribute overwrites the
            // earlier one, and values are HTML-decoded.
            Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match match in s_attribute.Matches(text))
                attributes[match.Groups[1].Value] = HttpUtility.HtmlDecode(match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value);
            return attributes;
        }

        private static string Get(Dictionary<string, string> attributes, string key)
        {
            string value;
            // An absent attribute gives null, unlike the indexer, which would throw.
            return attributes.TryGetValue(key, out value) ? value : null;
        }
    }
}
