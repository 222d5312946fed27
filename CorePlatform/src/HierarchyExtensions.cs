using System;
using System.Collections.Generic;
using System.Linq;

namespace Melbevia.Retail.IntegrationAgent.Platform
{
    /// <summary>
    /// A node of a flattened hierarchy: the item and its depth below the start node (0 = start node).
    /// </summary>
    public class HierarchyNode<T>
    {
        public T Item { get; set; }

        public int Level { get; set; }

        public HierarchyNode<T> Parent { get; set; }
    }

    public static class HierarchyExtensions
    {
        /// <summary>
        /// Walks a flat list as a tree, depth first: the items matching startWith are the roots (level 0),
        /// and each item c for which connectBy(parent, c) holds is a child of parent.
        /// </summary>
        public static IEnumerable<HierarchyNode<T>> ByHierarchy<T>(this IEnumerable<T> source, Func<T, bool> startWith, Func<T, T, bool> connectBy)
        {
            return ByHierarchy(source, startWith, connectBy, null);
        }

        private static IEnumerable<HierarchyNode<T>> ByHierarchy<T>(IEnumerable<T> source, Func<T, bool> startWith, Func<T, T, bool> connectBy, HierarchyNode<T> parent)
        {
            int level = (parent == null ? 0 : parent.Level + 1);

            foreach (T item in source.Where(startWith).ToList())
            {
                var node = new HierarchyNode<T> { Item = item, Level = level, Parent = parent };
                yield return node;

                foreach (var child in ByHierarchy(source, o => connectBy(item, o), connectBy, node))
                {
                    yield return child;
                }
            }
        }
    }
}
