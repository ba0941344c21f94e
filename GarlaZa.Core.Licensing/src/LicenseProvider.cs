namespace GarlaZa.Core.Licensing
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Remoting.Messaging;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Xml;
    using System.Threading;
    using System.Web;
    using System.Xml;
    using System.Text.RegularExpressions;

    /// <summary>
    /// XML based license provider that verifies user-defined restrictions
    /// in addition to validating against an RSA-signature.
    /// <para>Call the <see cref="LicenseProvider.InitializeLicensing"/> method
    /// to perform initialization with custom data to use while validating the
    /// user-defined license right.</para>
    /// <para>Assume <see cref="LicenseProvider.InitializeLicensing"/> was called once,
    /// and on startup, product licensing can be checked as follows:</para>
    /// <code>
    /// if (LicenseProvider.ActiveLicense.IsLicensed(typeof(SomeTypeInAssemblyToValidate)))
    /// {
    ///    // Create an instance of SomeTypeInAssemblyToValidate.
    /// }
    /// </code>
    /// </summary>
    public static class LicenseProvider
    {
        #region Private Fields And Constants

        // Constants
        private const string LICENSE_FILENAME = "TorletiaLicense.xml";
        private const string TRASS_FILENAME = "TorletiaTrass.xml";

        // The following string (public key) is required by the methods that
        // validates the signature in the license's XML representation.
        private const string PUBLIC_KEY = "<RSAKeyValue><Modulus>qzgeqRuEN+2d6NmztNO+dpKSpLg8mEBjgBYKLpYdbSKM2V9c9lQ/89FyOkdf7LdMWXS/F0hZuYCnLouuDlQW/0m0tNNBKwV/U1lT131Ak+Up0isQhWQtf+r9sBL+PlhW7krdSZzo2A0qpsxnpLrqT+l0RNq8aKpB18gTbgrHglU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        // Private state
        private static License m_license;
        /// <summary>
        /// Written by the mutex holder thread and read by the loading thread after the event is
        /// signalled, hence volatile.
        /// </summary>
        private static volatile bool m_licenseAlreadyActive = false;
        private static ManualResetEvent m_licenseCheckDone = new ManualResetEvent(false);
        private static Hashtable m_trustedAssemblies = new Hashtable();

        // Variables used with thread static trusted mode (TRASS).
        private static readonly string TRASS_MODE_KEY = "TRASS_MODE_" + Guid.NewGuid();

        #endregion Private Fields And Constants

        #region Public Methods And Properties

        /// <summary>
        /// Gets the <see cref="License">license</see>. This property throws a <see cref="LicenseException"/>
        /// if the license has not been initialized.
        /// </summary>
        /// <value>The <see cref="License">license</see>.</value>
        public static License ActiveLicense
        {
            get
            {
                if (m_license == null)
                {
                    throw new LicenseException("No license is currently active");
                }
                return m_license;
            }
        }

        /// <summary>
        /// Begins the trusted mode.
        /// </summary>
        /// <example>
        /// LicenseProvider.BeginTrustedMode();
        /// try
        /// {
        ///    SqlAdapter adapter = new SqlAdapter("SELECT * FROM Table1");
        ///    // Do something
        ///    adapter.Fill(myDataSet);
        /// }
        /// finally()
        /// {
        ///    LicenseProvider.EndTrustedMode();
        /// }
        /// </example>
        public static void BeginTrustedMode()
        {
            // Only the immediate caller's simple assembly name is checked, compared with the names
            // loaded from the trusted assemblies file.
            string callingAssembly = Assembly.GetCallingAssembly().GetName().Name;
            if (!m_trustedAssemblies.Contains(callingAssembly))
            {
                throw new LicenseException(string.Format("Assembly '{0}' is not trusted.", callingAssembly));
            }
            // Trusted mode is a nesting counter stored per request in a web context and per
            // logical call context otherwise, so each Begin must be matched by one End.
            int numberOfTrustedModeCalls = 0;
            if (HttpContext.Current != null)
            {
                // We're running in a web context
                if (HttpContext.Current.Items.Contains(TRASS_MODE_KEY))
                {
                    numberOfTrustedModeCalls = (int)HttpContext.Current.Items[TRASS_MODE_KEY];
                }
                HttpContext.Current.Items[TRASS_MODE_KEY] = numberOfTrustedModeCalls + 1;
            }
            else
            {
                // We're running in a remoting or winform context
                if (CallContext.GetData(TRASS_MODE_KEY) != null)
                {
                    numberOfTrustedModeCalls = (int)CallContext.GetData(TRASS_MODE_KEY);
                }
                CallContext.SetData(TRASS_MODE_KEY, numberOfTrustedModeCalls + 1);
            }
        }

        /// <summary>
        /// Ends the trusted mode.
        /// </summary>
        /// <example>
        /// LicenseProvider.BeginTrustedMode();
        /// try
        /// {
        ///    SqlAdapter adapter = new SqlAdapter("SELECT * FROM Table1");
        ///    // Do something
        ///    adapter.Fill(myDataSet);
        /// }
        /// finally()
        /// {
        ///    LicenseProvider.EndTrustedMode();
        /// }
        /// </example>
        public static void EndTrustedMode()
        {
            // Starting at 1 means an End with no stored counter writes 0 rather than -1.
            int numberOfTrustedModeCalls = 1;
            if (HttpContext.Current != null)
            {
                // We're running in a web context
                if (HttpContext.Current.Items.Contains(TRASS_MODE_KEY))
                {
                    numberOfTrustedModeCalls = (int)HttpContext.Current.Items[TRASS_MODE_KEY];
                }
                HttpContext.Current.Items[TRASS_MODE_KEY] = numberOfTrustedModeCalls - 1;
            }
            else
            {
                // We're running in a remoting or winform context
                if (CallContext.GetData(TRASS_MODE_KEY) != null)
                {
                    numberOfTrustedModeCalls = (int)CallContext.GetData(TRASS_MODE_KEY);
                }
                CallContext.SetData(TRASS_MODE_KEY, numberOfTrustedModeCalls - 1);
            }
        }

        /// <summary>
        /// Gets a value indicating whether trusted mode has been activated.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is running in trusted mode; otherwise, <c>false</c>.
        /// </value>
        public static bool IsTrustedMode
        {
            get
            {
                int numberOfTrustedCalls = 0;
                if (HttpContext.Current != null)
                {
                    // We're running in a web context
                    if (HttpContext.Current.Items.Contains(TRASS_MODE_KEY))
                    {
                        numberOfTrustedCalls = (int)HttpContext.Current.Items[TRASS_MODE_KEY];
                    }
                }
                else
                {
                    // We're running in a winform context
                    object trustedMode = CallContext.GetData(TRASS_MODE_KEY);
                    if (trustedMode != null)
                    {
                        numberOfTrustedCalls = (int)trustedMode;
                    }
                }
                // Any positive nesting depth counts as trusted; zero or a negative value does not.
                return numberOfTrustedCalls > 0;
            }
        }

        /// <summary>
        /// Determines whether the specified licensed type is licensed
        /// or not.
        /// </summary>
        /// <param name="licensedType">Type of the licensed.</param>
        /// <returns>
        /// 	<c>true</c> if the specified licensed type is licensed
        /// otherwise, <c>false</c>.
        /// </returns>
        public static bool IsLicensed(Type licensedType)
        {
            // ActiveLicense throws when no license is loaded, so this branch does not return false
            // in that case; the exception propagates instead.
            if (ActiveLicense == null)
            {
                return false;
            }
            return ActiveLicense.IsLicensed(licensedType);
        }

        /// <summary>
        /// Validates the specified licensed type.
        /// </summary>
        /// <param name="licensedType">Type of the licensed.</param>
        public static void Validate(Type licensedType)
        {
            if (!IsTrustedMode)
            {
                ActiveLicense.Validate(licensedType);
            }
        }

        /// <summary>
        /// Validates the specified licensed type.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        public static void Validate(string assemblyName)
        {
            if (!IsTrustedMode)
            {
                ActiveLicense.Validate(assemblyName);
            }
        }

        /// <summary>
        /// Validates the specified number of sites.
        /// </summary>
        /// <param name="numSites">Num sites.</param>
        /// <param name="numUsers">Num users.</param>
        public static void Validate(int numSites, int numUsers)
        {
            ValidateNumSites(numSites);
            ValidateNumUsers(numUsers);
        }

        /// <summary>
        /// Validates the number of sites.
        /// </summary>
        /// <param name="sites">Number of sites.</param>
        public static void ValidateNumSites(int sites)
        {
            // A maximum of zero or less means no site limit; the limit itself is inclusive.
            if (!IsTrustedMode &&
                ActiveLicense.MaxNumSites > 0 &&
                ActiveLicense.MaxNumSites < sites)
            {
                throw new LicenseException(String.Format("The maximum number of sites ({0}) has been exceeded.", ActiveLicense.MaxNumSites));
            }
        }

        /// <summary>
        /// Validates the number of users.
        /// </summary>
        /// <param name="users">Number of users.</param>
        public static void ValidateNumUsers(int users)
        {
            if (!IsTrustedMode &&
                ActiveLicense.MaxNumUsers > 0 &&
                ActiveLicense.MaxNumUsers < users)
            {
                throw new LicenseException(String.Format("The maximum number of users ({0}) has been exceeded.", ActiveLicense.MaxNumUsers));
            }
        }

        /// <summary>
        /// Initializes the license mechanism. This method must be called prior
        /// to using the license methods from the hosting product.
        /// </summary>
        /// <param name="numSitesDelegate">A delegate responsible from returning the number of Sites is
        /// currently active in the hosting environment.</param>
        /// <param name="numUsersDelegate">A delegate responsible from returning the number of users is
        /// currently active in the hosting environment.</param>
        public static void InitializeLicensing(LicenseEnvironmentInformationGetter numSitesDelegate, LicenseEnvironmentInformationGetter numUsersDelegate)
        {
            // Trusted assemblies must load first; if either file is missing or fails its signature
            // check, the exception leaves no license active.
            LoadTrustedAssemblies();
            LoadLicense(numSitesDelegate, numUsersDelegate);
        }

        #endregion Public Methods And Properties

        #region Private Static Methods

        private static void LoadTrustedAssemblies()
        {
            string trassFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"bin\TorletiaTrass.xml");
            if (!File.Exists(trassFileName))
            {
                throw new LicenseException("No trusted assemblies license file could be found.");
            }

            // Verify that the license was correctly sourced (no posing by a third-party application).
            if (!VerifyXmlFile(trassFileName))
            {
                throw new LicenseException("The trusted assemblies license file did not pass validation, " +
                    "it might have been modified efter creation.");
            }

            // Load the XML file that contains the trusted assemblies.
            TrassSettings trass = new TrassSettings();
            trass.ReadXml(trassFileName);
            // Only the first TrustedAssemblies row is read; further rows in the file are ignored.
            TrassSettings.TrustedAssembliesRow trustedAssembliesRow = (TrassSettings.TrustedAssembliesRow)trass.TrustedAssemblies.Rows[0];

            foreach (TrassSettings.TrustedAssemblyRow trustedAssemblyRow in trustedAssembliesRow.GetTrustedAssemblyRows())
            {
                // The name is used as the key, so duplicate entries collapse into one.
                m_trustedAssemblies[trustedAssemblyRow.AssemblyName] = trustedAssemblyRow.AssemblyName;
            }
        }

        private static void LoadLicense(LicenseEnvironmentInformationGetter numSitesDelegate, LicenseEnvironmentInformationGetter numUsersDelegate)
        {
            List<RestrictionGroup> restrictionGroups = new List<RestrictionGroup>();
            List<ProductLicense> productLicenses = new List<ProductLicense>();

            // Verify the XML file was not tampered by a third-party application.
            string licenseFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"bin\TorletiaLicense.xml");
            if (!File.Exists(licenseFileName))
            {
                throw new LicenseException("No license file could be found.");
            }

            // Verify that the license was correctly sourced (no posing by a third-party application).
            if (!VerifyXmlFile(licenseFileName))
            {
                throw new LicenseException("The license file did not pass validation, " +
                    "it might have been modified efter creation.");
            }

            // Load the XML file that contains the restrictions for the user's license.
            LicenseSettings settings = new LicenseSettings();
            settings.ReadXml(licenseFileName);

            // Only the first License row is used; this throws if the file holds none.
            LicenseSettings.LicenseRow licenseRow = (LicenseSettings.LicenseRow)settings.License.Rows[0];

            // Create "Any" restriction group for any IP restrictions
            LicenseSettings.IPRestrictionsRow[] ipRestrictionsRows = licenseRow.GetIPRestrictionsRows();
            // IP addresses form an ANY group: running on a machine with any one listed address is
            // enough.
            if (ipRestrictionsRows.Length > 0)
            {
                IList<Restriction> restrictions = new List<Restriction>();
                LicenseSettings.IPRestrictionsRow row = ipRestrictionsRows[0];
                foreach (LicenseSettings.IPRestrictionRow restrictionRow in row.GetIPRestrictionRows())
                {
                    restrictions.Add(new IpRestriction(restrictionRow.IPAddress));
                }
                restrictionGroups.Add(new RestrictionGroup(restrictions, RestrictionCondition.ANY));
            }

            // Create "Any" restriction group for any MAC address restrictions
            LicenseSettings.MACRestrictionsRow[] macRestrictionsRows = licenseRow.GetMACRestrictionsRows();
            if (macRestrictionsRows.Length > 0)
            {
                IList<Restriction> restrictions = new List<Restriction>();
                foreach (LicenseSettings.MACRestrictionRow restrictionRow in macRestrictionsRows[0].GetMACRestrictionRows())
                {
                    restrictions.Add(new MacRestriction(restrictionRow.MACAddress));
                }
                restrictionGroups.Add(new RestrictionGroup(restrictions, RestrictionCondition.ANY));
            }

            // Iterate licensed assemblies
            LicenseSettings.ProductsRow[] productsRows = licenseRow.GetProductsRows();
            if (productsRows.Length > 0)
            {
                // Only the first Products element is read, so products in later Products elements
                // are ignored.
                LicenseSettings.ProductsRow productsRow = licenseRow.GetProductsRows()[0];
                foreach (LicenseSettings.ProductRow productRow in productsRow.GetProductRows())
                {
                    LicenseSettings.LicensedAssembliesRow[] licensedAssembliesRows = productRow.GetLicensedAssembliesRows();
                    Hashtable licensedAssemblies = new Hashtable();
                    if (licensedAssembliesRows.Length > 0)
                    {
                        LicenseSettings.LicensedAssembliesRow licensedAssembliesRow = licensedAssembliesRows[0];
                        LicenseSettings.LicensedAssemblyRow[] licensedAssemblyRows = licensedAssembliesRow.GetLicensedAssemblyRows();
                        foreach (LicenseSettings.LicensedAssemblyRow licensedAssemblyRow in licensedAssemblyRows)
                        {
                            // MinValue stands for "no expiry" and is skipped by ProductLicense
                            // checks.
                            DateTime assemblyExpires = DateTime.MinValue;
                            if (!licensedAssemblyRow.IsExpiresNull())
                            {
                                assemblyExpires = licensedAssemblyRow.Expires;
                            }
                            // A repeated assembly name overwrites the earlier entry, so the last
                            // one in the file wins.
                            licensedAssemblies[licensedAssemblyRow.AssemblyName] = new LicensedAssembly(licensedAssemblyRow.AssemblyName, assemblyExpires);
                        }
                    }
                    string productName = productRow.Name;
                    DateTime productExpires = DateTime.MinValue;
                    if (!productRow.IsExpiresNull())
                    {
                        productExpires = productRow.Expires;
                    }
                    // Create the product license
                    productLicenses.Add(new ProductLicense(productName, productExpires, licensedAssemblies));
                }
            }

            // Create "All" restriction groups for any time restriction
            if (!licenseRow.IsExpiresNull())
            {
                // Expiry, sites and users each form their own ALL group with a single restriction,
                // so every present limit must pass.
                restrictionGroups.Add(new RestrictionGroup(new Restriction[] { new TimeRestriction(licenseRow.Expires) }, RestrictionCondition.ALL));
            }

            // Create "All" restriction groups for the maximum number of sites
            if (licenseRow.MaxNumSites > 0)
            {
                restrictionGroups.Add(new RestrictionGroup(new Restriction[] { new SitesRestriction(numSitesDelegate, licenseRow.MaxNumSites) }, RestrictionCondition.ALL));
            }

            // Create "All" restriction groups for the maximum number of users
            if (licenseRow.MaxNumUsers > 0)
            {
                restrictionGroups.Add(new RestrictionGroup(new Restriction[] { new UsersRestriction(numUsersDelegate, licenseRow.MaxNumUsers) }, RestrictionCondition.ALL));
            }

            // Create the license and validate its content
            License license = new License(licenseRow.IssuedTo, licenseRow.Issued, restrictionGroups, productLicenses);
            // Validation happens before the license is published to m_license, so a failing
            // license never becomes active.
            license.Validate();
            m_license = license;

            // Make sure no two assemblies are in use with the same license id at
            // the same time (not supported by our license model).
            if (m_license.IssuedTo != "GENERAL")
            {
                System.Threading.Thread licenseMutexHolder = new System.Threading.Thread(LicenseMutexHolderThreadMethod);
                licenseMutexHolder.Name = "GarlaZa License";
                licenseMutexHolder.IsBackground = true;
                licenseMutexHolder.Priority = System.Threading.ThreadPriority.Lowest;
                licenseMutexHolder.Start();
                // The background thread owns the mutexes and must stay alive to hold them; this
                // wait only ensures the result flag is set before it is read.
                m_licenseCheckDone.WaitOne();
                if (m_licenseAlreadyActive)
                {
                    throw new LicenseException(string.Format("License '{0}' is already active on the current machine.", m_license.IssuedTo));
                }
            }
        }

        private static void LicenseMutexHolderThreadMethod()
        {
            bool globalCreated = true;
            System.Threading.Mutex globalMutex = null;
            bool webIdCreated = true;
            System.Threading.Mutex webIdMutex = null;

            // The web ID distinguishes IIS sites; outside ASP.NET it is empty, so all non-web
            // processes share one web ID mutex name.
            string webID = HttpRuntime.AppDomainAppId;
            if (webID == null)
            {
                webID = string.Empty;
            }

            Regex regex = new Regex("W3SVC/([^/]+)/", RegexOptions.IgnoreCase);
            Match match = regex.Match(webID);
            if (match.Success)
            {
                // For an ID like "/LM/W3SVC/3/ROOT" this keeps "3", the site number.
                webID = match.Groups[1].Value;
            }

            globalMutex = new System.Threading.Mutex(false, "GarlaZaLicense_" + m_license.IssuedTo, out globalCreated);
            webIdMutex = new System.Threading.Mutex(false, "GarlaZaLicense_" + m_license.IssuedTo + "_webId_" + webID, out webIdCreated);
            // The license counts as already active when only one of the two mutexes is new: a
            // mutex held by another site, or a new global mutex beside an existing one for this
            // site. If both are new or both already exist, the check passes.
            m_licenseAlreadyActive = globalCreated != webIdCreated;
            m_licenseCheckDone.Set();
            try
            {
                // This sleeps forever so the named mutexes stay open for the life of the process;
                // the thread is a background thread and does not block shutdown.
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            catch (System.Threading.ThreadInterruptedException)
            {
            }
            finally
            {
                if (globalMutex != null)
                {
                    globalMutex.Close();
                }
                if (webIdMutex != null)
                {
                    webIdMutex.Close();
                }
            }
        }

        /// <summary>
        /// Verifies the signature in an XML document against the embedded
        /// RSA key.
        /// </summary>
        /// <param name="xmlFileName">Filename of the XML file for which to validate its signature.</param>
        /// <returns>True is the signature in the XML is consistent with the content of the XML.</returns>
        /// <remarks>The .NET methods used to validate the signature examines all nodes in
        /// the XML.</remarks>
        private static bool VerifyXmlFile(string xmlFileName)
        {
            // Create CSP parameters for specific CSP key
            CspParameters cspParams = new CspParameters();
            // The machine key store avoids needing a loaded user profile, as under IIS service
            // accounts.
            cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
            // Create a new RSA signing key and return its public key.
            RSACryptoServiceProvider csp = new RSACryptoServiceProvider(cspParams);
            csp.FromXmlString(PUBLIC_KEY);

            // Verify the signature in the XML.
            XmlDocument xmlDoc = new XmlDocument();
            // Without a resolver, external entities and DTDs in the file are not fetched while
            // loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlFileName);
            SignedXml signedXml = new SignedXml(xmlDoc);
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");
            // Only the first Signature element is checked; a file with no Signature element throws
            // here instead of returning false.
            signedXml.LoadXml((XmlElement)nodeList[0]);

            // Validate the signature against the embedded signature.
            return signedXml.CheckSignature(csp);
        }

        #endregion Private Static Methods
    }
}
