/*
 * Lists the types a module depends on; Settings orders these dependencies before the type that
 * declares them.
 */
using System;

namespace GarlaZa.Core.Modules
{
	public class ModuleDependencyAttribute : Attribute
	{
		private Type[] m_dependencies;

		public ModuleDependencyAttribute(params Type[] dependencies)
		{
			this.m_dependencies = dependencies;
		}

		public Type[] Dependencies
		{ get { return this.m_dependencies; } }
	}
}
