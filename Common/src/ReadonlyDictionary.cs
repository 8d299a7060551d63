/*
 * Exposes only the lookup members of a dictionary passed in. That dictionary is kept, not copied,
 * so later changes by its owner show through, including in the live Keys and Values collections.
 */
using System.Collections.Generic;

namespace Common
{
    public class ReadonlyDictionary<TKey, TValue>
    {
        private Dictionary<TKey, TValue> _dic = new Dictionary<TKey, TValue>();

        public ReadonlyDictionary(Dictionary<TKey, TValue> dic)
        {
            _dic = dic;
        }

        public bool ContainsKey(TKey key)
        {
            return _dic.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _dic.TryGetValue(key, out value);
        }

        public ICollection<TKey> Keys
        {
            get { return _dic.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return _dic.Values; }
        }

        /// <summary>
        /// A missing key throws KeyNotFoundException, as Dictionary does; TryGetValue avoids that.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                return _dic[key];
            }
        }

        public int Count
        {
            get { return _dic.Count; }
        }
    }
}
