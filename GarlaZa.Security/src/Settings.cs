/*
 * Holds the process-wide default PasswordProvider, chosen once from the security configuration
 * section, with CleartextPasswordProvider used when nothing is configured.
 */
using System;

using GarlaZa.Core.Data;
using GarlaZa.Core.Modules.Security;

using GarlaZa.Security.Configuration;

namespace GarlaZa.Security {
    /// <summary>
    /// Summary description for Settings
    /// </summary>
    public class Settings {

        public const string CACHE_KEY = "GarlaZa.Security";

        private static object m_lockObj = new object();
        private static PasswordProvider m_defaultPasswordProvider = null;

        public static PasswordProvider DefaultPasswordProvider {
            get {
                // Double-checked locking: the outer test skips the lock once the field is set, and
                // the inner test stops a second thread from building a provider after the first
                // one has finished.
                if (m_defaultPasswordProvider == null) {
                    lock (m_lockObj) {
                        if (m_defaultPasswordProvider == null) {
                            SecuritySection section = SecuritySection.Instance;
                            if (section != null) {
                                // See if the user specified a password provider type in the .config file
                                Type t = (section.DefaultPasswordProviderType != null) ? Type.GetType(section.DefaultPasswordProviderType, false) : null;
                                if ((section.DefaultPasswordProviderType != null) && (t == null)) {
                                    throw new TypeLoadException(string.Format("Could not locate PasswordProvider type '{0}'", section.DefaultPasswordProviderType));
                                }
                                if (t != null) {
                                    m_defaultPasswordProvider = PasswordProviderHandler.GetPasswordProvider(t);
                                }
                            }
                            // No provider was identified or configured, so use the "null" provider
                            if (m_defaultPasswordProvider == null) {
                                m_defaultPasswordProvider = PasswordProviderHandler.GetPasswordProvider(typeof(CleartextPasswordProvider));
                            }
                        }
                    }
                }
                // Only reached if the handler also returned null for the fallback type.
                if (m_defaultPasswordProvider == null) {
                    throw new TypeLoadException(string.Format("Could not locate a default PasswordProvider type."));
                }
                return m_defaultPasswordProvider;
            }
        }
    }
}
