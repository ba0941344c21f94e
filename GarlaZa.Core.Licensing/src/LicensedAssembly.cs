using System;

namespace GarlaZa.Core.Licensing
{
	/// <summary>
	/// Represents an assembly that is licensed with a product license
	/// </summary>
	public class LicensedAssembly
	{
		private string m_assemblyName;
		private DateTime m_expires;

		internal LicensedAssembly(string assemblyName, DateTime expires) 
		{
			// The name is used as the key in the license's assembly-to-product lookup, so it must
			// match the simple assembly name.
			m_assemblyName = assemblyName;
			m_expires = expires;
		}

		public string AssemblyName
		{
			get { return m_assemblyName; }
		}

		public DateTime Expires
		{
			get 
			{
				return m_expires;	
			}
		}
	}
}
