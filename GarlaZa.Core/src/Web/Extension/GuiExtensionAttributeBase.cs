/*
 * Attribute base holding a GUI extension's display name and URL. When nameIsGlobKey is true, the
 * name is a translation key: DisplayName looks it up on every read in the current UI culture. It
 * returns "" when no translation exists.
 */
using System;
using GarlaZa.Core.Globalization;

namespace GarlaZa.Core.Web.Extension
{
	public abstract class GuiExtensionAttributeBase : Attribute
	{
		private string m_displayName;
		private bool m_nameIsGlobKey;
		private string m_url;

		protected GuiExtensionAttributeBase(string displayName, bool nameIsGlobKey, string url)
		{
			m_displayName	 = displayName;
			m_nameIsGlobKey	 = nameIsGlobKey;
			m_url			 = url;
		}

		public virtual string DisplayName
		{
			get
			{
				if (!m_nameIsGlobKey)
				{
					return m_displayName;
				}
				else
				{
					return GlobalizationHandler.GetTranslation(m_displayName);
				}
			}
		}

		public virtual string Url
		{
			get
			{
				return m_url;
			}
		}
	}
}
