/*
 * Holds the process-wide set of loaded modules, indexed by unique name for lookup. It also exposes
 * three events that other code raises through the On methods: one per web request, one before it,
 * and one for unhandled exceptions. CreateInstance builds the single instance on its first call;
 * later calls return that same instance and ignore their argument.
 */
using System;
using GarlaZa.Core.Modules;
using System.Collections;

namespace GarlaZa.Core.Modules
{
	public class ModuleContext
	{
		#region Static fields
		private static ModuleContext m_context;
		#endregion

		#region Fields 
		private ModuleCollection m_modules;
		private Hashtable m_moduleHash;
		#endregion

		#region Constructors

		private ModuleContext(ModuleCollection modules)
		{
			m_modules = modules;
			m_moduleHash = new Hashtable();

			// A later module with the same UniqueName replaces an earlier one in the lookup, while
			// both stay in the Modules collection.
			foreach (IModule module in modules)
				m_moduleHash[module.UniqueName] = module;
		}

		internal static ModuleContext CreateInstance(ModuleCollection modules)
		{
			if (m_context == null)
				m_context = new ModuleContext(modules);
			return m_context;
		}

		#endregion

		#region Module Methods

		public bool IsModuleInstalled(string module)
		{
			// The Hashtable uses the string's default equality, so the name must match exactly,
			// including case.
			return m_moduleHash.Contains(module);
		}

		public IModule GetModule(string module)
		{
			// An unknown name gives null.
			return (IModule) m_moduleHash[module];
		}

		public ModuleCollection Modules
		{
			get {return m_modules;}
		}
			
		#endregion

		#region Web request delegate
		public delegate void WebRequestEventHandler();

		public event WebRequestEventHandler WebRequest;

		public void OnWebRequest()
		{
			// Raising with no handler attached does nothing.
			if (WebRequest != null)
				WebRequest();
		}
		#endregion  
    
		#region Before web request delegate

		public delegate void BeforeWebRequestEventHandler();

		public event BeforeWebRequestEventHandler BeforeWebRequest;

		public void OnBeforeWebRequest()
		{
			if (BeforeWebRequest != null)
				BeforeWebRequest();
		}		
		#endregion  

		#region Unhandled Exception

		public delegate void UnhandledExceptionEventHandler(Exception ex);

		public event UnhandledExceptionEventHandler UnhandledException;

		public void OnUnhandledException(Exception ex)
		{
			if (UnhandledException != null)
				UnhandledException(ex);
		}
		#endregion
	}
}
