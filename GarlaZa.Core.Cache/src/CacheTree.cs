/*
 * Keeps a hierarchy of cache nodes with a flat dictionary, keyed by the joined key path, and a
 * root whose path is empty. Adding a node creates any missing ancestors and links each under its
 * parent. Removing a node detaches it from its parent and the dictionary, then sends its children
 * and dependents through CacheHandler.RemoveCachedObject, which calls back into RemoveNode. The
 * dictionary is locked around each read and write.
 */
using System;
using System.Collections.Generic;

namespace GarlaZa.Core.Cache
{
    internal class CacheTree
    {
        /// <summary>
        /// Keys are strings from CacheHandler.GenerateCacheKey, so the two GetNode overloads find
        /// the same node.
        /// </summary>
        Dictionary<string, CacheNode> m_nodes;
        CacheNode m_root;

        internal CacheTree()
        {
            m_nodes = new Dictionary<string, CacheNode>();
            m_root = new CacheNode(null, new string[] { });
            lock (m_nodes) 
            {
                m_nodes.Add(m_root.CacheString, m_root);
            }
        }

        internal CacheNode RootNode
        {
            get
            {
                return this.m_root;
            }
        }

        internal CacheNode GetNode(string[] cacheKey)
        {
            string cacheString = CacheHandler.GenerateCacheKey(cacheKey);
            return GetNode(cacheString);
        }

        internal CacheNode GetNode(string cacheString)
        {
            lock (m_nodes)
            {
                if (m_nodes.ContainsKey(cacheString))
                {
                    return m_nodes[cacheString];
                }
            }
            return null;
        }

        internal void AddNode(CacheNode node)
        {
            string[] key = RemoveLastElement(node.CacheKey);

            if (node.CacheKey.Length > 0 && GetNode(key) == null)
            {
                CacheNode lastAdd = node;

                bool hadParentNode = false;

                // Ensures adding all nodes up to the root.
                lock (m_nodes)
                {
                    // Looked up under the lock, since another thread may have added the parent
                    // after the check above.
                    CacheNode parentNode = GetNode(key);

                    // Walks upward one key part at a time, creating each missing ancestor and
                    // linking the previous node under it, and stops after linking into the first
                    // ancestor that already existed. For path a,b,c with only the root present:
                    // a,b is created with c under it, then a with a,b under it, then a is linked
                    // under the root.
                    do
                    {
                        if (parentNode == null)
                        {
                            parentNode = new CacheNode(null, key);
                            m_nodes.Add(parentNode.CacheString, parentNode);
                        }
                        else
                        {
                            hadParentNode = true;
                        }

                        parentNode.AddChildNode(lastAdd);
                        lastAdd = parentNode;
                        key = RemoveLastElement(key);
                        parentNode = GetNode(key);
                    } while (!hadParentNode);
                }
            }
            else
            {
                // Assume that the parent node exists, so just add node as child node.
                CacheNode parentNode = GetNode(key);
                if (!parentNode.HasChildNode(node.CacheName))
                {
                    parentNode.AddChildNode(node);
                }
            }

            lock (m_nodes)
            {
                // When the path already has a node, that node stays in the dictionary with its
                // links and only receives the new cached object.
                if (m_nodes.ContainsKey(node.CacheString))
                {
                    m_nodes[node.CacheString].CachedObject = node.CachedObject;
                }
                else
                {
                    m_nodes.Add(node.CacheString, node);
                }
            }
        }

        internal void RemoveNode(string cacheString)
        {
            CacheNode node = GetNode(cacheString);
            if (node != null)
            {
                RemoveNode(node);
            }
        }

        internal void RemoveNode(string[] cacheKey)
        {
            CacheNode node = GetNode(cacheKey);
            if (node != null)
            {
                RemoveNode(node);
            }
        }

        internal void RemoveNode(CacheNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (node.CacheKey.Length == 0) throw new ArgumentException("The root node can not be removed", "node");

            // Remove the node from its parent
            CacheNode parent = GetNode(RemoveLastElement(node.CacheKey));
            if (parent != null)
            {
                parent.RemoveChildNode(node);
            }

            // Remove the node
            lock (m_nodes) 
            {
                if (m_nodes.ContainsKey(node.CacheString))
                {
                    m_nodes.Remove(node.CacheString);
                }
            }

            // Remove child nodes
            foreach (string childNodeKey in node.ChildNodes)
            {
                // Each child goes through CacheHandler.RemoveCachedObject, which calls back into
                // RemoveNode, so a whole subtree is removed depth first and each entry also leaves
                // the ASP.NET cache.
                CacheHandler.RemoveCachedObject(childNodeKey);
            }

            // Remove dependant objects
            foreach (string dependant in node.Dependents)
            {
                // Also removes every path registered through AddDependency as depending on this
                // one.
                CacheHandler.RemoveCachedObject(dependant);
            }
        }

        /// <summary>
        /// Copies the array and removes the last element.
        /// This is a helper method and is not intended to be used outside this class.
        /// </summary>
        /// <returns></returns>
        private string[] RemoveLastElement(string[] original)
        {
            // An empty path returns the same array, so the root's parent lookup yields the root;
            // for a,b,c the copy is a,b.
            if (original.Length == 0)
            {
                return original;
            }

            string[] copy = new string[original.Length - 1];
            for (int i = 0; i < original.Length - 1; i++)
            {
                copy[i] = original[i];
            }

            return copy;
        }
    }
}
