/*
 * A bindable list of key/value entries in which a key may occur more than once, such as the
 * messages found for each field. Every entry raises the usual collection notifications, so a view
 * can list them; the indexer returns the first value added for a key.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MELDADEX.Framework.UI
{
    public class ObservableDictionaryList<TKey, TValue> : ObservableCollection<KeyValuePair<TKey, TValue>>
    {
        public TValue this[TKey key]
        {
            get
            {
                foreach (var entry in this)
                {
                    if (EqualityComparer<TKey>.Default.Equals(entry.Key, key))
                    {
                        return entry.Value;
                    }
                }

                throw new KeyNotFoundException($"The key '{key}' was not found.");
            }
        }

        public void Add(TKey key, TValue value)
        {
            Add(new KeyValuePair<TKey, TValue>(key, value));
        }

        public bool ContainsKey(TKey key)
        {
            return this.Any(entry => EqualityComparer<TKey>.Default.Equals(entry.Key, key));
        }
    }
}
