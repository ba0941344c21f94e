/*
 * Uses ListSortDirection's values, so the two enums convert by a cast with no remapping.
 */
namespace GarlaZa.Core.Modules.Sorting
{
	public enum SortingDirection
	{
		Ascending = System.ComponentModel.ListSortDirection.Ascending,
		Descending = System.ComponentModel.ListSortDirection.Descending
	}
}
