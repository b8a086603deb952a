// Stand-in for MindFusion (item collections), written for this project. A diagram's own
// collections route Add and Remove through the diagram; free collections (clones, a node's links,
// a group's attached nodes) are plain lists.
using System;
using System.Collections;
using System.Collections.Generic;

namespace MindFusion.Diagramming
{
    public class CollectionBase<T> : IEnumerable<T> where T : DiagramItem
    {
        internal readonly List<T> List = new List<T>();
        internal Action<T> OnAdd, OnRemove;

        public int Count => List.Count;
        public T this[int index] => List[index];

        public void Add(T item)
        {
            if (item == null || List.Contains(item)) return;
            if (OnAdd != null) OnAdd(item); else List.Add(item);
        }

        public void Remove(T item)
        {
            if (item == null || !List.Contains(item)) return;
            if (OnRemove != null) OnRemove(item); else List.Remove(item);
        }

        public IEnumerator<T> GetEnumerator() => List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => List.GetEnumerator();
    }

    public class DiagramItemCollection : CollectionBase<DiagramItem>
    {
        public DiagramItemCollection Clone() { var c = new DiagramItemCollection(); c.List.AddRange(List); return c; }
    }

    public class DiagramNodeCollection : CollectionBase<DiagramNode>
    {
        public DiagramNodeCollection Clone() { var c = new DiagramNodeCollection(); c.List.AddRange(List); return c; }
    }

    public class DiagramLinkCollection : CollectionBase<DiagramLink>
    {
        public DiagramLinkCollection Clone() { var c = new DiagramLinkCollection(); c.List.AddRange(List); return c; }
    }
}
