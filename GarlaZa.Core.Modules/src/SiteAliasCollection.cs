/*
 * Holds an ordered, serializable list of ISiteAlias items on CollectionBase, with typed add,
 * remove, indexing, in-place sorting and a typed enumerator that non-generic enumeration also
 * returns.
 */
#region

using System;
using System.Collections;

#endregion

namespace GarlaZa.Core.Modules {
    [Serializable]
    public class SiteAliasCollection : CollectionBase, IEnumerable {
        public SiteAliasCollection() {}

        public void Add(ISiteAlias alias) {
            List.Add(alias); //NOSONAR
        }

        public void Remove(ISiteAlias alias) {
            List.Remove(alias); //NOSONAR
        }

        public ISiteAlias this[int index] {
            get { return (ISiteAlias) List[index]; }
            set { List[index] = value; }
        }

        public new SiteAliasEnumerator GetEnumerator() {
            return new SiteAliasEnumerator(this);
        }

        public void Sort(IComparer comparer) {
            // ArrayList.Adapter wraps List instead of copying it, so this sort reorders the
            // collection itself.
            var list = ArrayList.Adapter(List);
            list.Sort(0, list.Count, comparer);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
