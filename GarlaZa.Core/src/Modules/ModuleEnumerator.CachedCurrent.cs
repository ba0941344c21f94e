/*
 * Walks a ModuleCollection by index, caching the element last fetched so that Current returns it
 * without reading the collection again. Current is null before the first MoveNext and after Reset.
 */
using System;
using System.Collections;

namespace GarlaZa.Core.Modules
{
	public class ModuleEnumerator : IEnumerator
	{
		ModuleCollection _collection;
		int index;
		object current;

		public ModuleEnumerator(ModuleCollection collection)
		{
			_collection = collection;
			index = -1;
			current = null;
		}

		#region IEnumerator Members

		public void Reset()
		{
			index = -1 ;
			current = null;
		}

		public object Current
		{
			get
			{
				return current;
			}
		}

		public bool MoveNext()
		{
			// Count is read on every call, so the walk follows the collection's current size.
			if(index + 1 < _collection.Count)
			{
				index ++ ;
				current = _collection[index] ;
				return true;
			}
			return false;
		}
		#endregion

		#region enumerator specific methods
		/// <summary>
		/// Before the first MoveNext the cached item is null, so this returns null.
		/// </summary>
		public Module GetCurrent()
		{
			//-- return the object pointed to by index...
			return (Module) this.Current ;
		}
		#endregion
	}
}
