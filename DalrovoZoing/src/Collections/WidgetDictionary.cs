using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.UI;
using System.Collections;
using System.Collections.Generic;

namespace Dalrovo.Zoing.Collections
{
    /// <summary>
    /// Widgets keyed by their board cell. Enumeration yields the widgets, in whatever order the
    /// Dictionary gives.
    /// </summary>
    public class WidgetDictionary<T> : IEnumerable<T> where T : Widget
    {
        public WidgetDictionary()
        {
            _dictionary = new Dictionary<Point, T>();
        }

        /// <summary>
        /// Adding a key already present throws ArgumentException; the indexer replaces instead.
        /// </summary>
        public void Add(Point key, T widget)
        {
            _dictionary.Add(key, widget);
        }

        public T this[Point key]
        {
            get { return _dictionary[key]; }
            set { _dictionary[key] = value; }
        }

        public bool TryGetValue(Point key, out T widget)
        {
            return _dictionary.TryGetValue(key, out widget);
        }

        public bool ContainsKey(Point key)
        {
            return _dictionary.ContainsKey(key);
        }

        public bool Remove(Point key)
        {
            return _dictionary.Remove(key);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _dictionary.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private readonly Dictionary<Point, T> _dictionary;
    }
}
