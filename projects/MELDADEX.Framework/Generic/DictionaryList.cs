/*
 * Maps each key to a list of values and creates an empty list the first time a key is read.
 */
using System.Collections.Generic;

namespace MELDADEX.Framework.Generic
{
    public class DictionaryList<TKey, TValue> : Dictionary<TKey, List<TValue>>
    {
        /// <summary>
        /// This indexer hides the base one, so a read through this type adds an empty entry for a
        /// missing key instead of throwing. It has no setter.
        /// </summary>
        public List<TValue> this[TKey key]
        {
            get { return Get(key); }
        }

        public List<TValue> Get(TKey key)
        {
            if (!ContainsKey(key))
            {
                Add(key, new List<TValue>());
            }
            return base[key];
        }

        public void Add(TKey key, TValue value)
        {
            this[key].Add(value);
        }

        /// <summary>
        /// Even a miss adds an empty list for the key, and only the first equal value is removed.
        /// </summary>
        public bool Remove(TKey key, TValue value)
        {
            if (this[key].Contains(value))
            {
                this[key].Remove(value);
                return true;
            }

            return false;
        }
    }
}
