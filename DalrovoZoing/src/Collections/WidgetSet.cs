/*
 * Holds widgets as an unordered set with no duplicates, backed by a HashSet. It marks itself dirty
 * when built and after every Add, Remove or Clear.
 */
using Dalrovo.Zoing.UI;
using System.Collections;
using System.Collections.Generic;

namespace Dalrovo.Zoing.Collections
{
    public class WidgetSet<T> : IEnumerable<T> where T : Widget
    {
        public WidgetSet()
            : this(new T[0])
        {
        }

        public WidgetSet(IEnumerable<T> elements)
        {
            _set = new HashSet<T>(elements);
            _isDirty = true;
        }

        public void Add(T item)
        {
            // Adding a widget that is already present changes nothing but still sets the dirty
            // flag, and removing an absent widget behaves the same way.
            _set.Add(item);
            _isDirty = true;
        }

        public void Remove(T item)
        {
            _set.Remove(item);
            _isDirty = true;
        }

        public int Count { get { return _set.Count; } }

        public void Clear()
        {
            _set.Clear();
            _isDirty = true;
        }

        /// <summary>
        /// Order follows the HashSet, not the order in which widgets were added.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return _set.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return $"[WidgetSet: Count={Count}]";
        }

        private readonly HashSet<T> _set;
        private bool _isDirty;
    }
}
