using System;

namespace GarlaZa.Core
{
	/// <summary>
	/// Use this class to sort generic objects with a specified sort order.
	/// For this comparer work all sort objects must be supplied.
	/// </summary>
	[Serializable()]
	public class ObjectComparer : System.Collections.IComparer
	{
		/// <summary>
		/// Property names or dotted paths such as "Site.Name", compared in order as tie breakers.
		/// </summary>
		protected string[] Fields;
		/// <summary>
		/// Same length as Fields; the params constructor fills it with false, giving all ascending.
		/// </summary>
		protected bool[] Descending;

		/// <summary>
		/// Constructor for the ObjectComparer
		/// </summary>
		public ObjectComparer(params string[] fields) : this(fields, new bool[fields.Length])
		{
		}

		/// <summary>
		/// Constructor for the ObjectComparer
		/// </summary>
		public ObjectComparer(string[] fields, bool[] descending)
		{
			Fields = fields;
			Descending = descending;
		}

		/// <summary>
		/// Recursive method to obtain a property value, also works with paths.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="propertyPath"></param>
		/// <returns></returns>
		private object GetPropertyValue(object o, string propertyPath)
		{
			Type t = o.GetType();
			// A dotted path walks one property per segment; a null part ends the walk and yields
			// null.
			if (propertyPath.IndexOf(".") > -1)
			{
				string[] paths = propertyPath.Split('.');
				object value = o;
				foreach (string propertyName in paths)
				{
					System.Reflection.PropertyInfo myPropertyInfo = t.GetProperty(propertyName);
					if (myPropertyInfo == null)
					{
						// A missing property throws here; it is not treated as a null value.
						throw new ArgumentNullException("pi", "The property " + propertyName + " does not exist in the object of type " + t + ".");
					}
					value = myPropertyInfo.GetValue(value, null);
					if (value == null)
					{
						return null;
					}
					t = value.GetType();
				}
				return value;
			}
			else
			{
				System.Reflection.PropertyInfo myPropertyInfo = t.GetProperty(propertyPath);
				if (myPropertyInfo == null)
				{
					throw new ArgumentNullException("pi", "The property " + propertyPath + " does not exist in the object of type " + t + ".");
				}
				return myPropertyInfo.GetValue(o, null);
			}
		}

		/// <summary>
		/// Implementation of the <see cref="System.Collections.IComparer.Compare"/> method.
		/// </summary>
		/// <param name="x">The first object to compare.</param>
		/// <param name="y">The second object to compare.</param>
		/// <returns>A negative value if x comes before y, a positive value if x comes after y, and 0 when they are to be considered equal for the sort.</returns>
		public int Compare(object x, object y)
		{
			if (x == null)
			{
				throw new ArgumentNullException("x", "Object to compare cannot be null");
			}
			if (y == null)
			{
				throw new ArgumentNullException("y", "Object to compare cannot be null");
			}
			for (int i = 0; i < Fields.Length; i++)
			{
				// The value of x must implement IComparable or this cast throws.
				IComparable valueX = (IComparable)GetPropertyValue(x, Fields[i]);
				object valueY = GetPropertyValue(y, Fields[i]);

				int r = 0;
				if (valueX != null)
				{
					r = valueX.CompareTo(valueY);
				}
				else
				{
					// Both null is equal on this field, so the later fields decide.
					if (valueX == null && valueY == null)
					{
						continue;
					}
					else if (valueX == null)
					{
						// A null x sorts first when ascending and last when descending.
						if (Descending[i])
						{
							return 1;
						}
						return -1;
					}
				}
				if (r != 0)
				{
					// Descending is done by negating the result; for example r = 3 gives -3.
					if (Descending[i])
					{
						return -r;
					}
					return r;
				}
			}
			return 0;
		}
	}
}
