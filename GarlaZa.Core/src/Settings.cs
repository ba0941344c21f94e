/*
 * Runs application startup and serves static settings. LoadSettings loads the bin assemblies,
 * entity providers, cache, security handlers, licensing, modules and globalization in that order,
 * and records a failure in StartUpException before rethrowing it. Handler and module types are
 * found by scanning every loaded assembly, and GetModuleTree orders them so that
 * ModuleDependencyAttribute dependencies come first. Key/value settings are read through a cache
 * backed by stored procedures, and writes commit only when no transaction was open beforehand.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using GarlaZa.Core.Cache;
using GarlaZa.Core.Data;
using GarlaZa.Core.Licensing;
using GarlaZa.Core.Globalization;
using GarlaZa.Core.Modules;
using GarlaZa.Core.Modules.Security;


namespace GarlaZa.Core
{
	/// <summary>
	/// Utility class for Settings.
	/// </summary>
	public class Settings
	{
		#region Constants

		/// <summary>
		/// Embedded resources whose names end with this, and a file of this name under Torletia,
		/// are fed to EntityProviderHandler.
		/// </summary>
		private const string ENTITY_PROVIDERS_CONFIG_NAME = "EntityProviders.config";

		/// <summary>
		/// Used as the cache region for settings and extension attributes, and also as the unique
		/// name of the default security handler.
		/// </summary>
		internal const string CACHE_KEY = "GarlaZa";
		internal const string GET_TYPES_CACHE_KEY = "GetTypesOfBaseType";

		#endregion

		#region Static fields

		/// <summary>
		/// Set when LoadSettings fails and cleared when it succeeds, so callers can report why
		/// startup failed.
		/// </summary>
		private static Exception m_startUpException;
		private static SecurityContainer m_securityContainer;
		private static ModuleContext m_moduleContext;

		#endregion

		#region Constructors
		public Settings()
		{
		}
		#endregion

		#region Paths and folders
		public static bool IsInAdmin
		{
			get
			{
				// True only during a web request whose path starts with the base folder, compared
				// without case; with application path /app, the path /app/Torletia/Page.aspx
				// counts.
				return (HttpContext.Current != null) && HttpContext.Current.Request.Path.StartsWith(BaseFolder, StringComparison.InvariantCultureIgnoreCase);
			}
		}

		public static string AdminFolder
		{
			get
			{
				// Trimming the slash first avoids a double slash: /app/Torletia/ becomes
				// /app/Torletia/Admin/.
				return BaseFolder.TrimEnd(new char[] {'/'}) + "/Admin/";
			}
		}

		static string BaseFolder
		{
			get 
			{
				string file = "/Torletia/";
				if (HttpContext.Current != null)
				{
					string applicationPath = HttpContext.Current.Request.ApplicationPath;
					// At the site root the application path is /, so the result is /Torletia/
					// there and /app/Torletia/ under /app.
					return applicationPath.TrimEnd(new char[] {'/'}) + file;
				}
				return file;
			}
		}

		#endregion

		#region Init stuff

		public static Exception StartUpException
		{
			get
			{
				return m_startUpException;
			}
		}

		public static void LoadSettings()
		{
			try
			{
				LogHandler.WriteLogEntry("Starting Up...", LogEntryType.Information);
				// Bin assemblies are loaded first so the later assembly scans see their types and
				// resources.
				LoadAssembliesIntoAppDomain();
				LoadEntityProviders();
				CacheHandler.InitializeCache();

				// LoadLicenseValidationUsers reads DefaultSecurity, which depends on the container
				// built by this step.
				LoadSecurityHandlers();
				LoadLicensing();
				LoadModules();
				GlobalizationHandler.LoadGlobalization();

				LogHandler.WriteLogEntry("Done Starting Up!", LogEntryType.Information);
				m_startUpException = null;
			}
			catch(Exception e)
			{
				m_startUpException = e;
				// A bare throw keeps the original stack trace.
				throw;
			}
		}

		public static string GetConfigName(string defaultConfigPath)
		{
			// Under IIS the id contains W3SVC/ followed by the site id; for /LM/W3SVC/1/ROOT the
			// id 1 turns EntityProviders.config into EntityProviders1.config.
			string appsetting = HttpRuntime.AppDomainAppId;
			// With no app domain id, the default path is returned unchanged.
			if(appsetting == null)
				return defaultConfigPath;

			Regex reg = new Regex("W3SVC/([^/]+)/", RegexOptions.IgnoreCase);

			Match m = reg.Match(appsetting);
			if(m.Success)
				appsetting = m.Groups[1].Value;
			else
				return defaultConfigPath;

			// The site id goes just before the last dot, so the path needs an extension. The
			// variant is used only if that file exists.
			string tempName = defaultConfigPath.Insert(defaultConfigPath.LastIndexOf("."), appsetting);

			if(File.Exists(tempName))
				return tempName;
			else
				return defaultConfigPath;
		}

		/// <summary>
		/// Creates one instance of each public, non-abstract type assignable to baseType, then
		/// returns the instances in dependency order. A type-load failure for an assembly is logged
		/// and that assembly is skipped. A failure while constructing an instance is not caught
		/// here and leaves the method.
		/// </summary>
		public static object[] GetInstancesOfBaseType(System.Type baseType)
		{
			Hashtable resultHash = new Hashtable();

			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly is AssemblyBuilder)
					continue; // ignore run time created assemblies

				try
				{
					foreach(Type type in assembly.GetTypes())
					{
						if (type.IsSubclassOf(baseType) ||
							baseType.IsAssignableFrom(type))
						{
							if ((type.IsPublic) && (!type.IsAbstract))
							{
								object instance = Activator.CreateInstance(type);
								// Keyed by type so the ordering step below can look up each
								// instance by type.
								resultHash[type] = instance;
							}
						}
					}
				}
				catch (ReflectionTypeLoadException ex)
				{
					LogHandler.WriteLogEntry(
						CACHE_KEY, 
						String.Format(
							"GetInstancesOfBaseType: Unable to load types from assembly {0}, missing references?" + 
							"{1}Message: {2}", 
							assembly.ToString(), 
							Environment.NewLine, 
							ex.Message
						),
						LogEntryType.Error
					);
				}
			}

			ArrayList sorted = new ArrayList();

			// Hashtable order is arbitrary, so the order comes from GetModuleTree with repeats
			// dropped; if A depends on B, B comes before A.
			foreach(object instance in resultHash.Values)
			{
				foreach(Type type in GetModuleTree(instance.GetType(), new ArrayList()))
				{
					if(!sorted.Contains(type))
						sorted.Add(type);
				}
			}

			object[] retArr = new object[sorted.Count];

			for(int i = 0; i < retArr.Length; i++)
			{
				Type t = (Type)sorted[i];
				retArr[i] = resultHash[t];
			}

			return retArr;
		}

		/// <summary>
		/// Unlike GetInstancesOfBaseType, types are not constructed. Each type must have a public
		/// static parameterless method with the given name and exact return type, and that method
		/// is invoked to get the instance. A missing method, an assembly load failure or a throwing
		/// method aborts the whole call with ApplicationException.
		/// </summary>
		public static object[] GetSingletonInstancesOfBaseType(System.Type baseType, string staticMethodName, System.Type returnType)
		{
			ArrayList types = new ArrayList();
			// aggregate all the types we want objects for
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly is AssemblyBuilder)
					continue; // ignore run time created assemblies

				try
				{
					foreach(Type type in assembly.GetTypes())
					{
						if (type.IsSubclassOf(baseType) ||
							baseType.IsAssignableFrom(type))
						{
							if ((type.IsPublic) && (!type.IsAbstract))
							{
								MethodInfo miStatic = type.GetMethod(staticMethodName);
								if ((miStatic == null) || (!miStatic.IsStatic) || (miStatic.ReturnType != returnType) || (miStatic.GetParameters().Length != 0))
								{
									throw new ApplicationException(string.Format("The singleton class '{0}' does not have the required static method {1}() defined. It must return a singleton {2} instance.", type.ToString(), staticMethodName, returnType.ToString()));
								}

								types.Add(type);
							}
						}
					}
				}
				catch (ReflectionTypeLoadException e)
				{
					StringBuilder exceptionMessages = new StringBuilder();
					foreach (Exception ex in e.LoaderExceptions)
						exceptionMessages.AppendFormat("[{0}: {1}]", ex.GetType().Name, ex.Message).Append(Environment.NewLine);
					// Each loader exception is written as [TypeName: message] on its own line, so
					// the unresolved reference appears in the message.
					throw new ApplicationException(string.Format("Unable to load types from '{0}'. LoaderExceptions: {1}", assembly.FullName, exceptionMessages.ToString()), e);
				}
			}

			// use a hierarchical order for applications with dependencies to retain consistence.
			ArrayList typesInOrder = new ArrayList();
			// Types reached only as dependencies are invoked as well, so they need the same static
			// method.
			foreach (Type type in types)
				foreach (Type eachType in GetModuleTree(type, new ArrayList()))
					if (!typesInOrder.Contains(eachType))
						typesInOrder.Add(eachType);

			// get instance of each singleton type
			object[] returnValues = new object[typesInOrder.Count];

			for(int i = 0; i < returnValues.Length; i++)
			{
				Type t = (Type)typesInOrder[i];

				MethodInfo miStatic = t.GetMethod(staticMethodName);
				object oReturn = null;

				try
				{
					// The method is static, so it is invoked with no target and no arguments.
					oReturn = miStatic.Invoke(null, null);
				}
				catch (Exception ex)
				{
					throw new ApplicationException(string.Format("Getting the instance of singleton class '{0}' threw an exception.", t.ToString()), ex);
				}
				returnValues[i] = oReturn;
			}

			return returnValues;
		}

		/// <summary>
		/// Reads every embedded resource whose name ends in EntityProviders.config, then the file
		/// under Torletia in the application base directory or its site-specific variant. A failure
		/// is logged and loading moves on; an error inside one assembly ends the reading of that
		/// assembly's remaining resources.
		/// </summary>
		private static void LoadEntityProviders()
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly is AssemblyBuilder)
					continue; // ignore run time created assemblies

				try
				{
					foreach (string manifestResourceName in assembly.GetManifestResourceNames())
					{
						if (manifestResourceName.EndsWith(ENTITY_PROVIDERS_CONFIG_NAME))
						{
							using (System.IO.Stream schemaStream = assembly.GetManifestResourceStream(manifestResourceName))
							{
								if (schemaStream != null)
									EntityProviderHandler.LoadEntityProviders(schemaStream);
							} 
						}
					}
				}
				catch (Exception ex)
				{
					LogHandler.WriteLogEntry(string.Format("An exception occured when an {0} was read from the assembly '{1}'. {2} {3}", ENTITY_PROVIDERS_CONFIG_NAME, assembly.FullName, ex.Message, ex.StackTrace), LogEntryType.Error);
				}
			}

			string defaultConfigPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Torletia\\" + ENTITY_PROVIDERS_CONFIG_NAME);
			string configFile = GetConfigName(defaultConfigPath);
			if (File.Exists(configFile))
			{                
				using (System.IO.Stream schemaStream = File.OpenRead(configFile))
				{
					if (schemaStream != null)
					{
						try
						{
							EntityProviderHandler.LoadEntityProviders(schemaStream);
						}
						catch(Exception ex)
						{
							LogHandler.WriteLogEntry(string.Format("An exception occured when an {0} was read from the file '{1}'. {2} {3}", ENTITY_PROVIDERS_CONFIG_NAME, configFile, ex.Message, ex.StackTrace), LogEntryType.Error);
						}
					}
				} 
			}
		}

		/// <summary>
		/// Depth-first: returns the dependencies of moduleType, each after its own dependencies,
		/// and then moduleType last. processedDeps is shared across the recursion, so a dependency
		/// reached twice is expanded once. If A needs B and C, and C needs B, the result is B, C,
		/// A. With a cycle a type can appear twice, and the callers drop the repeats.
		/// </summary>
		static ArrayList GetModuleTree(Type moduleType, ArrayList processedDeps)
		{
			ArrayList list = new ArrayList();

			Type[] deps = GetModuleDependencies(moduleType);

			foreach(Type t in deps)
			{
				if(processedDeps.Contains(t))
					continue;
				processedDeps.Add(t);
				foreach(Type t2 in GetModuleTree(t, processedDeps))
				{
					list.Add(t2);
				}
			}

			list.Add(moduleType);

			return list;
		}

		static Type[] GetModuleDependencies(Type moduleType)
		{
			// With inherit set to true, the attribute is also found on base classes; only the
			// first attribute found is used.
			object[] attrs =  moduleType.GetCustomAttributes(typeof(ModuleDependencyAttribute), true);

			if(attrs.Length > 0)
			{
				return ((ModuleDependencyAttribute)attrs[0]).Dependencies;
			}
			else 
			{
				return new Type[]{};
			}

		}
		#endregion

		#region Encoding

		public static Encoding Encoding
		{
			get { return System.Text.Encoding.UTF8; }
		}

		#endregion

		#region Settings

		/// <summary>
		/// Reads through the cache, where the text "NULL" marks a key known to be absent so the
		/// database is not asked again. As a result, a setting whose stored value is the text NULL
		/// also reads as null. On a cache miss, the stored procedure result is cached.
		/// </summary>
		public static string GetSetting(string key)
		{
			string retVal;

			retVal = (string) Cache.CacheHandler.GetCachedObject(CACHE_KEY, "setting", key);

			if (retVal == "NULL")
				return null;
			else if (retVal != null)
				return retVal;

			retVal = null;
			try
			{
				retVal = (string) DatabaseHandler.GetScalar("spGarlaZaGetSetting", new object[] {
				                                                                                 	key
				                                                                                 });
				GarlaZa.Core.Cache.CacheHandler.SetCachedObject(retVal == null ? "NULL" : retVal, CACHE_KEY, "setting", key);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return retVal;
		}

		/// <summary>
		/// Null values are refused because GetSetting reports a missing key as null. The write
		/// joins any open transaction, and this method commits or rolls back only a transaction it
		/// did not find already open.
		/// </summary>
		public static void SetSetting(string key, string val)
		{
			if(val == null)
				throw new ArgumentException("Value can not be null", "val");

			// Recorded before the write so the method knows whether an outer caller owns the
			// transaction.
			bool previousTran = DatabaseHandler.InTransaction;

			try
			{
				DatabaseHandler.ExecuteNonQuery(true, "spGarlaZaSetSetting", new object[] {
				                                                                            	key, val
				                                                                            });
				// Dropping the cached entry makes the next GetSetting read the new value from the
				// database.
				CacheHandler.RemoveCachedObject(CACHE_KEY, "setting", key);
				if(!previousTran)
					DatabaseHandler.Commit();
			}
			catch(Exception ex)
			{
				if(!previousTran)

					DatabaseHandler.Rollback();
				throw ex;
			}
		}

		/// <summary>
		/// Uses the same transaction handling as SetSetting; the cache entry is removed so that a
		/// later read caches "NULL".
		/// </summary>
		public static void RemoveSetting(string key)
		{
			bool previousTran = DatabaseHandler.InTransaction;

			try
			{
				DatabaseHandler.ExecuteNonQuery(true, "spGarlaZaRemoveSetting", new object[] {
				                                                                               	key
				                                                                               });
				CacheHandler.RemoveCachedObject(CACHE_KEY, "setting", key);
				if(!previousTran)
					DatabaseHandler.Commit();
			}
			catch(Exception ex)
			{
				if(!previousTran)
					DatabaseHandler.Rollback();
				throw ex;
			}
		}

		#endregion

		#region Licensing

		/// <summary>
		/// Gives licensing two callbacks: one counts the sites and one reads the default security
		/// handler's user count.
		/// </summary>
		private static void LoadLicensing()
		{
			LicenseProvider.InitializeLicensing(
				new LicenseEnvironmentInformationGetter(GarlaZa.Core.Settings.LoadLicenseValidationSites),
				new LicenseEnvironmentInformationGetter(GarlaZa.Core.Settings.LoadLicenseValidationUsers)
				);
		}

		static int LoadLicenseValidationSites()
		{
			return SiteHandler.GetSiteList().Count;
		}

		static int LoadLicenseValidationUsers()
		{
			return DefaultSecurity.UserCount;
		}


		#endregion

		#region Security Handling

		private static void LoadSecurityHandlers()
		{
			// Every ISecurityHandler type must expose a static GetSecurityHandlerInstance()
			// returning ISecurityHandler; the instances come back in dependency order.
			object[] availableHandlers = GetSingletonInstancesOfBaseType(typeof(ISecurityHandler), "GetSecurityHandlerInstance", typeof(ISecurityHandler));
			ISecurityHandler[] handlers = new ISecurityHandler[availableHandlers.Length];
			// The scan returns object[], so the results are copied into a typed array.
			Array.Copy(availableHandlers, handlers, availableHandlers.Length);
			m_securityContainer = new SecurityContainer(handlers);
		}

		public static SecurityContainer Security
		{
			get
			{
				return m_securityContainer;
			}
		}

		public static ISecurityHandler DefaultSecurity
		{
			get
			{
				// The default handler is the one whose UniqueName equals CACHE_KEY; if none is
				// registered, this is null.
				return m_securityContainer[CACHE_KEY];
			}
		}
		#endregion

		#region Module Handling
		public static ModuleContext ModuleContext
		{
			get { return m_moduleContext; }
		}
    
		/// <summary>
		/// Instantiates every IModule type, publishes the modules through ModuleContext, and then
		/// starts each one in dependency order. A module that throws is logged and skipped but
		/// stays in the collection. The log uses the inner exception when there is one. Finally the
		/// list is re-sorted by AdministrationNode.Title, so its stored order becomes display order
		/// rather than start order.
		/// </summary>
		private static void LoadModules()
		{
			ModuleCollection modules = new ModuleCollection();

			foreach (IModule module in GetInstancesOfBaseType(typeof(IModule)))
				modules.Add(module);

			// If a context already exists, CreateInstance returns it and ignores this collection.
			m_moduleContext = ModuleContext.CreateInstance(modules);  

			foreach (IModule module in modules)
			{
				LogHandler.WriteLogEntry("Trying to start module '" + module.UniqueName + "'", LogEntryType.Information);
				try
				{
					module.OnApplicationStart(m_moduleContext);
				}
				catch (Exception ex)
				{
					if(ex.InnerException != null)
						ex = ex.InnerException;

					LogHandler.WriteLogEntry("Module '" + module.UniqueName + "' failed to start because: " + ex.Message + " " + ex.StackTrace, LogEntryType.Error);
					continue;
				}

				LogHandler.WriteLogEntry("Module '" + module.UniqueName + "' successfully started!", LogEntryType.Information);
			}
    
			m_moduleContext.Modules.Sort(new ObjectComparer("AdministrationNode.Title"));
		}

		#endregion
    
		/// <summary>
		/// Loads every dll in bin so the later scans find their types. A file that fails to load is
		/// logged and skipped; a failure to list the folder is logged and returns false.
		/// </summary>
		private static bool LoadAssembliesIntoAppDomain()
		{
			string binDir;
			try
			{
				binDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin");
				foreach (string filePath in System.IO.Directory.GetFiles(binDir, "*.dll"))
				{
					try
					{
						Assembly.LoadFrom(filePath);
					}
					catch (Exception ex)
					{
						LogHandler.WriteLogEntry(string.Format("Error while loading assembly '{0}' into the application domain: {1}, {2}", filePath, ex.Message, ex.StackTrace), LogEntryType.Warning);
					}
				}
			}
			catch (Exception ex)
			{
				LogHandler.WriteLogEntry(string.Format("An error occurred while trying to load assemblies into the application domain: {0}, {1}", ex.Message, ex.StackTrace), LogEntryType.Warning);
				return false;
			}

			return true;
		}


	}
}
