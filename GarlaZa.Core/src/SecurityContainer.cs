/*
 * Indexes a fixed set of security handlers two ways: by unique name, and by the user type and
 * group type each handler provides. Both maps are filled once in the constructor. When a name or
 * type repeats, the handler later in the array wins.
 */
using System;
using System.Collections;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Core
{
	public class SecurityContainer
	{
		private ISecurityHandler[] m_handlers;

		// key = uniqueName, value = ISecurityHandler instance
		private Hashtable m_handlersByNameHash = new Hashtable();

		//key = types of users or groups, value = ISecurityHandler instance
		private Hashtable m_handlersByTypeHash = new Hashtable();

		internal SecurityContainer(ISecurityHandler[] handlers)
		{
			this.m_handlers = handlers;
			foreach (ISecurityHandler security in handlers)
			{
				this.m_handlersByNameHash[security.UniqueName] = security;
				this.m_handlersByTypeHash[security.ProvidedUserType] = security;
				this.m_handlersByTypeHash[security.ProvidedGroupType] = security;
			}
		}

		public string[] UniqueNames 
		{
			get 
			{
				// Names come out in Hashtable order, not in the order of the handler array.
				string[] retVal = new string[m_handlersByNameHash.Count];
				m_handlersByNameHash.Keys.CopyTo(retVal, 0);
				return retVal;
			}
		}

		public ISecurityHandler this[string uniqueName]
		{
			// An unknown name gives null.
			get { return (ISecurityHandler)m_handlersByNameHash[uniqueName]; }
		}

		public ISecurityHandler this[Type type]
		{
			// A type no handler provides gives null.
			get { return (ISecurityHandler)m_handlersByTypeHash[type]; }
		}
	}
}
