/*
 * Carries two flags fixed at construction: whether a module appears in the menu, and whether it
 * appears in access-rights listings.
 */
using System;

namespace GarlaZa.Core.Modules
{	
	public class ModuleDisplayAttribute : Attribute
	{
		private bool m_displayInMenu;
		private bool m_displayInAccessRights;

		public ModuleDisplayAttribute(bool displayInMenu, bool displayInAccessRights)
		{
			this.m_displayInMenu = displayInMenu;
			this.m_displayInAccessRights = displayInAccessRights;
		}

		public bool DisplayInMenu
		{ get { return this.m_displayInMenu; } }

		public bool DisplayInAccessRights
		{ get { return this.m_displayInAccessRights; } }
	}
}
