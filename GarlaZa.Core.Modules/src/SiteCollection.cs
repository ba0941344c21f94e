/*
 * Holds an ordered, serializable list of ISite items on CollectionBase, offering typed access,
 * in-place sorting and a SiteEnumerator shared by both enumeration paths.
 */
#region

using System;
using System.Collections;

#endregion

namespace GarlaZa.Core.Modules {
    [Serializable]
    public class SiteCollection : CollectionBase, IEnumerable {
        public SiteCollection() {}

        public void Add(ISite site) {
            List.Add(site); //NOSONAR
        }

        public void Remove(ISite site) {
            List.Remove(site); //NOSONAR
        }

        public ISite this[int index] {
            // The cast throws if a non-ISite value reached the list through the untyped IList
            // interface.
            get { return (ISite) List[index]; }
            set { List[index] = value; }
        }

        public new SiteEnumerator GetEnumerator() {
            return new SiteEnumerator(this);
        }

        public void Sort(IComparer comparer) {
            var list = ArrayList.Adapter(List);
            list.Sort(0, list.Count, comparer);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
