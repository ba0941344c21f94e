/*
 * Carries one event's unique ID, name, optional payload object and optional site. The site is
 * stored only as its ID and is resolved through SiteHandler.GetSite on every read. The three
 * shorter constructors pass null for whatever they omit to the four-argument one.
 */
using GarlaZa.Core.Modules;

namespace GarlaZa.Core
{
    public class GarlaZaEventArgs : ISiteAssignable
    {
        private string m_uniqueId;
        private string m_eventName;
        /// <summary>
        /// This is -1 when no site was given.
        /// </summary>
        private int m_siteId;
        private object m_object;

        public GarlaZaEventArgs(string uniqueId, string eventName, object o)
            : this(uniqueId, eventName, null, o) { }
        public GarlaZaEventArgs(string uniqueId, string eventName)
            : this(uniqueId, eventName, null, null) { }
        public GarlaZaEventArgs(string uniqueId, string eventName, Site site)
            : this(uniqueId, eventName, site, null) { }
        public GarlaZaEventArgs(string uniqueId, string eventName, Site site, object o)
        {
            m_uniqueId = uniqueId;
            m_eventName = eventName;
            // Only the site ID is kept, with -1 meaning no site; the Site property looks the site
            // up again on every read.
            m_siteId = (site != null) ? site.ID : -1;
            m_object = o;
        }

        public string EventName
        {
            get
            {
                return m_eventName;
            }
            set
            {
                m_eventName = value;
            }
        }
        public Modules.ISite Site
        {
            get
            {
                // Get site from id.
                return SiteHandler.GetSite(m_siteId);
            }
            set
            {
                // This follows the same rule as the constructor: null becomes -1.
                m_siteId = (value != null) ? value.ID : -1;
            }
        }
        public object Object
        {
            get
            {
                return m_object;
            }
            set
            {
                m_object = value;
            }
        }
        public string UniqueID
        {
            get
            {
                return m_uniqueId;
            }
            set
            {
                m_uniqueId = value;
            }
        }
    }
}
