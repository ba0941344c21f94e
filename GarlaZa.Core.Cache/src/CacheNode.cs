/*
 * Holds one cache path entry: its key parts, their joined string, the cached object, and the
 * joined strings of its children and dependents. CacheTree links nodes through AddChildNode,
 * records dependencies through AddDependent, and on removal walks the copies returned by
 * ChildNodes and Dependents. Each list is locked on itself, so threads that add, remove and read
 * the same list do not interleave. The cached object is read and written without a lock.
 */
using System;
using System.Collections.Generic;

namespace GarlaZa.Core.Cache
{
    /// <summary>
    /// A cache path entry; children and dependents are stored as joined key strings, not as node
    /// references.
    /// </summary>
    internal class CacheNode
    {
        /// <summary>
        /// Each list also serves as the lock object for access to itself.
        /// </summary>
        List<string> m_childNodes;
        List<string> m_dependingObjects;
        string[] m_cacheKey;
        string m_cacheString;
        /// <summary>
        /// Null for nodes created only as ancestors or for a dependency, so
        /// CacheHandler.GetCachedObject returns null for those paths.
        /// </summary>
        object m_cachedObject;

        /// <summary>
        /// The key string is built once here, so the key array should not be changed afterwards.
        /// </summary>
        internal CacheNode(object cachedObject, string[] cacheKey)
        {
            m_cachedObject = cachedObject;
            m_cacheKey = cacheKey;
            // A null key array or null key part makes GenerateCacheKey throw, so no node is
            // created.
            m_cacheString = CacheHandler.GenerateCacheKey(cacheKey);
            m_dependingObjects = new List<string>();
            m_childNodes = new List<string>();
        }

        internal void AddDependent(CacheNode dependent)
        {
            if (dependent == null)
            {
                throw new ArgumentNullException("dependent");
            }

            // A node that depended on itself would be removed again while it is being removed.
            if (dependent == this)
            {
                throw new ArgumentException("A node can not be added as dependent for itself", "dependent");
            }

            // Adding an existing dependent again does nothing.
            lock (m_dependingObjects)
            {
                // Entries are compared by joined key string, so two node instances with the same
                // path count as one dependent.
                if (!m_dependingObjects.Contains(dependent.CacheString))
                {
                    m_dependingObjects.Add(dependent.CacheString);
                }
            }
        }

        internal void RemoveDependent(CacheNode dependent)
        {
            if (dependent == null)
            {
                throw new ArgumentNullException("dependent");
            }

            // Removing a node from its own dependents is rejected in the same way as adding it.
            if (dependent == this)
            {
                throw new ArgumentException("A node can not be added as dependent for itself", "dependent");
            }

            lock (m_dependingObjects)
            {
                // Removing a dependent that is not listed does nothing.
                if (m_dependingObjects.Contains(dependent.CacheString))
                {
                    m_dependingObjects.Remove(dependent.CacheString);
                }
            }
        }

        internal void AddChildNode(CacheNode childNode)
        {
            if (childNode == null)
            {
                throw new ArgumentNullException("childNode");
            }

            if (childNode == this)
            {
                throw new ArgumentException("A node can not be added as a child node for itself", "childNode");
            }

            lock (m_childNodes)
            {
                // Duplicates are ignored, since CacheTree.AddNode can link the same child again
                // when a path is stored a second time.
                if (!m_childNodes.Contains(childNode.CacheString))
                {
                    m_childNodes.Add(childNode.CacheString);
                }
            }
        }

        internal void RemoveChildNode(CacheNode childNode)
        {
            if (childNode == null)
            {
                throw new ArgumentNullException("childNode");
            }

            if (childNode == this)
            {
                throw new ArgumentException("A node can not be added as child node for itself", "childNode");
            }

            lock (m_childNodes)
            {
                if (m_childNodes.Contains(childNode.CacheString))
                {
                    m_childNodes.Remove(childNode.CacheString);
                }
            }
        }

        /// <summary>
        /// A copy taken under the list's lock, so callers can iterate it while other threads add
        /// to the list.
        /// </summary>
        internal List<string> Dependents
        {
            get
            {
                lock (m_dependingObjects)
                {
                    return new List<string>(this.m_dependingObjects);
                }
            }
        }

        internal List<string> ChildNodes
        {
            get
            {
                lock (m_childNodes)
                {
                    return new List<string>(this.m_childNodes);
                }
            }
        }

        /// <summary>
        /// Matches only joined key strings as stored by AddChildNode, so a bare key part matches
        /// only when the key has a single part.
        /// </summary>
        internal bool HasChildNode(string nodeName)
        {
            bool hasChildNode;
            lock (m_childNodes)
            {
                hasChildNode = m_childNodes.Contains(nodeName);
            }

            return hasChildNode;
        }

        /// <summary>
        /// Returns the same array given to the constructor, so changing its elements would leave
        /// CacheString describing a different path.
        /// </summary>
        internal string[] CacheKey
        {
            get
            {
                return this.m_cacheKey;
            }
        }

        internal string CacheString
        {
            get
            {
                return this.m_cacheString;
            }
        }

        /// <summary>
        /// The last key part, or null for the root.
        /// </summary>
        internal string CacheName
        {
            get
            {
                if (this.m_cacheKey.Length > 0)
                {
                    // For a key of "a" then "b" this returns "b".
                    return this.m_cacheKey[this.m_cacheKey.Length - 1];
                }
                else
                {
                    return null;
                }
            }
        }

        internal object CachedObject
        {
            get
            {
                return this.m_cachedObject;
            }
            // CacheTree.AddNode uses this to swap the object into an existing node, and readers
            // see either the old or the new reference.
            set
            {
                this.m_cachedObject = value;
            }
        }
    }
}
