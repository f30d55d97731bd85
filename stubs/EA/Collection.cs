// Stands in for Enterprise Architect's automation interface (EA.Collection): a live view over
// the in-memory repository.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EA
{
    /// <summary>
    /// A live view: what is added through one collection is at once in every collection it belongs
    /// to. Enumerating takes a snapshot, so callers may add while they loop.
    /// </summary>
    public class Collection : IEnumerable
    {
        private readonly Func<IEnumerable<object>> _items;
        private readonly Func<string, string, object> _addNew;
        private readonly Action<object> _delete;

        internal Collection(Func<IEnumerable<object>> items, Func<string, string, object> addNew, Action<object> delete)
        {
            _items = items;
            _addNew = addNew;
            _delete = delete;
        }

        /// <summary>
        /// A view over a list that its owner keeps.
        /// </summary>
        internal static Collection Over<T>(List<T> list, Func<string, string, T> create) where T : class
        {
            return new Collection(() => list, (name, type) =>
            {
                T item = create(name, type);
                list.Add(item);
                return item;
            }, item => list.Remove((T)item));
        }

        public short Count
        {
            get { return (short)_items().Count(); }
        }

        public dynamic GetAt(short index)
        {
            return _items().ElementAt(index);
        }

        public dynamic AddNew(string name, string type)
        {
            return _addNew(name, type);
        }

        public void Delete(short index)
        {
            _delete(_items().ElementAt(index));
        }

        /// <summary>
        /// The view is always current, so there is nothing left to do.
        /// </summary>
        public void Refresh()
        {
        }

        public IEnumerator GetEnumerator()
        {
            return _items().ToList().GetEnumerator();
        }
    }
}
