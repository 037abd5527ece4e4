/*
 * Ordered collection that also indexes each item by the key it reports through GetKey. The
 * overridden Collection hooks mirror every insert, replace, remove and clear into a private
 * dictionary, so lookups by position and by key stay in step.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MELDADEX.Framework.Generic
{
    public class KeyList<TKey, TValue> : Collection<TValue>
        where TValue : ISupportKeyList<TKey>
    {
        /// <summary>
        /// Holds one entry per key, so adding a second item with an existing key makes
        /// Dictionary.Add throw.
        /// </summary>
        private Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();

        public KeyList() : base()
        {
        }

        /// <summary>
        /// Collection wraps the given list instead of copying it, so later changes made directly to
        /// that list bypass the dictionary.
        /// </summary>
        public KeyList(IList<TValue> list)
            : base(list)
        {
            foreach (var item in list)
            {
                AddItemToDictionary(item);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown key.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                return dictionary[key];
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                return dictionary.Keys;
            }
        }

        public bool ContainsKey(TKey key)
        {
            return dictionary.ContainsKey(key);
        }

        /// <summary>
        /// An unknown key throws instead of returning false. A known key removes its item by
        /// equality through the base, which reaches RemoveItem and drops the dictionary entry.
        /// </summary>
        public bool Remove(TKey key)
        {
            var item = dictionary[key];
            return base.Remove(item);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            dictionary.Clear();
        }

        protected override void InsertItem(int index, TValue item)
        {
            base.InsertItem(index, item);
            AddItemToDictionary(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = base[index];
            base.RemoveItem(index);
            RemoveItemFromDictionary(item);
        }

        /// <summary>
        /// The old item's key is removed before the new one is added, so replacing an item with
        /// another that has the same key does not throw.
        /// </summary>
        protected override void SetItem(int index, TValue item)
        {
            var oldItem = base[index];
            RemoveItemFromDictionary(oldItem);
            base.SetItem(index, item);
            AddItemToDictionary(item);
        }

        protected virtual void AddItemToDictionary(TValue item)
        {
            var Key = item.GetKey();
            dictionary.Add(Key, item);
        }

        protected virtual void RemoveItemFromDictionary(TValue item)
        {
            var Key = item.GetKey();
            dictionary.Remove(Key);
        }
    }
}
