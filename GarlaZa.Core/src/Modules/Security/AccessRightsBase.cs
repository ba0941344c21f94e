using System;

namespace GarlaZa.Core.Modules.Security
{
	/// <summary>
	/// Base class for storing object access rights.
	/// </summary>
	[Serializable()]
	public abstract class AccessRightsBase
	{
		/// <summary>
		/// Abstract property implemented in derived classes for the purpose of
		/// providing an array of boolean values that are easily converted to
		/// and from an access level integer.
		/// </summary>
		public abstract bool[] AccessRights { get; set; }

		/// <summary>
		/// Creates a new instances of the AccessRights class.
		/// </summary>
		protected AccessRightsBase()
		{
		}

		/// <summary>
		/// Merges the specified instance of AccessRights with this instance of AccessRights.
		/// </summary>
		/// <param name="rights">The AccessRights instance to merge with the current instance.</param>
		/// <returns>A new instance of AccessRights that is the result of the merge.</returns>
		public AccessRightsBase Merge(AccessRightsBase rights)
		{
			// Merging is only defined for the same concrete type, since bit positions mean
			// different rights in each type.
			if (!GetType().Equals(rights.GetType()))
			{
				throw new ArgumentException("The type of the called instance (" + GetType() + ") and the supplied instance (" + rights.GetType() + ") do not match.");
			}
			Type t = rights.GetType();
			// Needs a public parameterless constructor on the derived type.
			AccessRightsBase newRights = (AccessRightsBase)Activator.CreateInstance(t);
			// A bitwise OR grants each right held by either side; for example 0101 | 0011 = 0111.
			newRights.AccessLevel = this.AccessLevel | rights.AccessLevel;
			return newRights;
		}

		/// <summary>
		/// Gets or sets the AccessLevel from an integer.
		/// </summary>
		public int AccessLevel
		{
			// Bit i holds AccessRights[i]; for example {true,false,true,false} gives 1 + 4 = 5.
			get
			{
				bool[] rights = AccessRights;
				int result = 0;
				for (int i = 0; i < rights.Length; i++)
				{
					result |= (rights[i] ? 1 : 0) << i;
				}
				return result;
			}
			// Bits beyond the array length are ignored; with four rights, 21 (10101) becomes 5.
			set
			{
				int rights = value;
				bool[] r = new bool[AccessRights.Length];
				for (int i = 0; i < r.Length; i++)
				{
					r[i] = (rights & (1 << i)) > 0;
				}
				AccessRights = r;
			}
		}
	}
}
