/*
 * Turns a field and direction pair into "field ASC" or "field DESC" text. Subclasses supply the
 * field name, and GetSortString joins several orders with commas.
 */
using System;
using System.Text;

namespace GarlaZa.Core.Modules.Sorting
{
	public abstract class SortOrderBase<TFieldEnum> where TFieldEnum : struct
	{
		private const string ASC_DIRECTION = "ASC";
		private const string DESC_DIRECTION = "DESC";

		#region Member-Variablen

		private TFieldEnum m_field;
		private SortingDirection m_direction;

		#endregion

		#region Eigenschaften

		public virtual TFieldEnum Field {
			get { return m_field; }
		}

		public virtual SortingDirection Direction {
			get { return m_direction; }
		}

		#endregion

		#region Abstrakte Methoden

		protected abstract string GetFieldName();

		#endregion

		#region Virtuelle Methoden

		protected virtual string GetDirectionString()
		{
			if (this.Direction == SortingDirection.Ascending) {
				return ASC_DIRECTION;
			} else if (this.Direction == SortingDirection.Descending) {
				return DESC_DIRECTION;
			} else {
				// Reached only for a SortingDirection value outside its two named members, such as
				// an int cast to the enum.
				throw new NotSupportedException("Invalid SortDirection specified.");
			}
		}

		#endregion

		#region Konstruktoren

		public SortOrderBase(TFieldEnum field, SortingDirection direction)
		{
			m_field = field;
			m_direction = direction;
		}

		/// <summary>
		/// Leaves direction at 0, which equals Ascending because ListSortDirection.Ascending is 0.
		/// </summary>
		protected SortOrderBase()
		{
		}

		#endregion

		public override string ToString()
		{
			return string.Format("{0} {1}", this.GetFieldName(), this.GetDirectionString());
		}

		public static string GetSortString(SortOrderBase<TFieldEnum>[] sortOrder)
		{
			if ((sortOrder == null) || (sortOrder.Length == 0)) {
				// Null or empty input returns null, not an empty string.
				return null;
			}
			StringBuilder ret = new StringBuilder();
			foreach (SortOrderBase<TFieldEnum> item in sortOrder) {
				// Every item except the last gets a comma, and every item gets a trailing space.
				// For example, [Name ASC, Id DESC] yields "Name ASC, Id DESC " with a space at the
				// end.
				ret.AppendFormat("{0}{1} ", item.ToString(), (item != sortOrder[sortOrder.Length - 1] ? "," : string.Empty));
			}
			return ret.ToString();
		}
	}
}
