namespace GarlaZa.Core.Licensing
{
	/// <summary>
	/// Used in license restriction groups
	/// </summary>
	public enum RestrictionCondition
	{
		/// <summary>
		/// ALL: every restriction in a group must pass; ANY: one passing restriction is enough.
		/// </summary>
		ALL,
		ANY
	}
}
