/*
 * Finds extension attributes of a given type on every type in every loaded assembly. It keeps only
 * attributes whose named integer properties contain all the bits of the matching filter values,
 * and sorts them by DisplayName. The result is cached for a year as not removable, under a key
 * built from the attribute type and the filter. Later calls with the same filter therefore skip
 * the scan.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Web;
using System.Web.Caching;
using GarlaZa.Core;
using GarlaZa.Core.Cache;

namespace GarlaZa.Core.Web.Extension
{
	public abstract class GuiExtensionHandlerBase
	{
		public GuiExtensionHandlerBase()
		{
		}

		protected GuiExtensionAttributeBase[] GetExtensionAttributes(string[] filteredProperties, int[] filteredValues, Type extensionType)
		{
			if (!typeof(GuiExtensionAttributeBase).IsAssignableFrom(extensionType))
				throw new ArgumentException("Extension type must inherit GuiExtensionAttributeBase.", "extensionType");

			if (filteredProperties.Length != filteredValues.Length)
				throw new ArgumentException("filteredProperties and filteredValues must be of same length.");

			// Names come first, then values, each followed by an underscore; properties Area and
			// Mode with values 2 and 4 give Area_Mode_2_4_.
			string filterString = "";
			for(int i = 0; i < filteredProperties.Length; i++)
				filterString += filteredProperties[i] + "_";

			for(int i = 0; i < filteredValues.Length; i++)
				filterString += filteredValues[i] + "_";

			GuiExtensionAttributeBase[] extensions = (GuiExtensionAttributeBase[]) Cache.CacheHandler.GetCachedObject(Settings.CACHE_KEY, extensionType.ToString(), filterString);
			if (extensions != null)
				return extensions;

			ArrayList extensionsList = new ArrayList();
			Hashtable uniqueHash = new Hashtable();

			foreach(Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach(Type type in assembly.GetTypes())
				{
					object[] extensionAttributes = type.GetCustomAttributes(extensionType, true);

					foreach(GuiExtensionAttributeBase extensionAttribute in extensionAttributes)
					{
						// Attribute equality compares field values, so equal attributes found on
						// different types are counted once.
						if (uniqueHash.Contains(extensionAttribute))
							continue;

						uniqueHash.Add(extensionAttribute, extensionAttribute);

						bool include = true;
						for(int i = 0; i < filteredProperties.Length; i++)
						{
							PropertyInfo pi = extensionType.GetProperty(filteredProperties[i]);
							int val = (int) pi.GetValue(extensionAttribute, null);

							// Every bit of the filter must be set. With val 6, filter 4 passes and
							// filter 1 fails; a filter of 0 always passes.
							if ((val & filteredValues[i]) != filteredValues[i])
							{
								include = false;
								break;
							}
						}

						if (include)
							extensionsList.Add(extensionAttribute);
					}
				}
			}
			GuiExtensionAttributeBase[] retVal = new GuiExtensionAttributeBase[extensionsList.Count];
			extensionsList.Sort(new ObjectComparer("DisplayName"));
			extensionsList.CopyTo(retVal, 0);
			GarlaZa.Core.Cache.CacheHandler.SetCachedObject(retVal, System.DateTime.Now.AddYears(1), CacheItemPriority.NotRemovable, Settings.CACHE_KEY, extensionType.ToString(), filterString);
			return retVal;
		}
	}
}
