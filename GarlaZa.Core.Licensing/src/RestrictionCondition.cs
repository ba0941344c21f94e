namespace GarlaZa.Core.Licensing
{
	/// <summary>
	/// Used in license restriction groups
	/// </summary>
	public enum RestrictionCondition
	{
		/// <summary>
		/// ALL and ANY presumably say whether every restriction in a group must pass or just one.
		/// </summary>
		ALL,
		ANY
	}
}
