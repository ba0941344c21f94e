/*
 * Orders objects by the translated text of one string property. The property value is appended to
 * a key prefix, translated for a fixed culture, and the two translations are compared as strings.
 * The culture defaults to the current thread's UI culture.
 */
using System;
using System.Reflection;
using System.Globalization;
using System.Threading;
using System.Collections;

namespace GarlaZa.Core.Globalization
{
	public class GlobalizationComparer: IComparer
	{
		private string m_keyPrefix;
		private string m_property;
		private CultureInfo m_culture;

		public GlobalizationComparer(string keyPrefix, string property)
			: this(keyPrefix, property, Thread.CurrentThread.CurrentUICulture)
		{
		}

		public GlobalizationComparer(string keyPrefix, string property, CultureInfo culture)
		{
			this.m_keyPrefix = keyPrefix;
			this.m_property = property;
			this.m_culture = culture;
		}
    
		public int Compare(Object o1, Object o2)
		{
			// The property is looked up on o1's type and read from both objects, so o2 must expose
			// the same property.
			PropertyInfo pi = o1.GetType().GetProperty(this.m_property);

			string s1 = GlobalizationHandler.GetTranslation(m_keyPrefix + (string) pi.GetValue(o1 , null) , this.m_culture);
			string s2 = GlobalizationHandler.GetTranslation(m_keyPrefix + (string) pi.GetValue(o2 , null) , this.m_culture);

			return s1.CompareTo(s2);
		}
	}
}
