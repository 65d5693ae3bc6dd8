using System;
using System.Collections.Generic;
using System.Linq;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Represents a weak-reference keyed dictionary of objects of same type.
    /// Keep in mind - that the order is not preserved when it is enumerated,
    /// the values are randomly placed in the Enumerator object.
    /// Uses internally The System.Collections.Generics.Dictionary<Key,WeakReference> to track the items.
    /// </summary>
    /// <typeparam name="TKey">The key type of the underlying inner dictionary.</typeparam>
    /// <typeparam name="TValue">The value type of the dictionary items.</typeparam>
    public class WeakReferenceDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Values are held through WeakReference and entries are never purged when a target is
        /// collected. Count, Keys and ContainsKey therefore include dead entries, while Values,
        /// enumeration, TryGetValue and CopyTo skip them. A boxed value type has no other reference
        /// and may be collected at any time.
        /// </summary>
        private readonly Dictionary<TKey, WeakReference> innerDictionary;

        /// <summary>
        /// Constructs the inner system dictionary instance.
        /// </summary>
        public WeakReferenceDictionary()
        {
            this.innerDictionary = new Dictionary<TKey, WeakReference>();
        }

        #region Properties

        /// <summary>
        /// Gets the number of objects currently in the dictionary.
        /// If some of the items became unavailable, the Count property can be yield incorrectly.
        /// </summary>
        public int Count
        {
            get
            {
                return this.innerDictionary.Count;
            }
        }


        /// <summary>
        /// Gets the collection of keys stored in the inner dictionary.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                // Returns the inner dictionary's live key collection, dead keys included.
                return this.innerDictionary.Keys;
            }
        }


        /// <summary>
        /// Gets a collection of values stored in the weak references dictionary
        /// that are alive.
        /// </summary>
        public ICollection<TValue> Values
        {
            get
            {
                // A snapshot list. OfType also drops null targets, so values stored as null never
                // appear.
                return this.innerDictionary.Values.Where(r => r.IsAlive).Select(r => r.Target).OfType<TValue>().ToList();
            }
        }


        /// <summary>
        /// Gets a value indicating whether the specific system collection
        /// is read-only
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // Always false for a Dictionary.
                return ((IDictionary<TKey, WeakReference>)this.innerDictionary).IsReadOnly;
            }
        }


        #endregion


        /// <summary>
        /// Gets or sets the object mapped to the value of the key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public TValue this[TKey key]
        {
            get
            {
                // A missing key throws KeyNotFoundException. A collected target returns
                // default(TValue) instead.
                var r = this.innerDictionary[key];

                if (!r.IsAlive)
                {
                    return default(TValue);
                }
                else
                {
                    return (TValue)r.Target;
                }
            }
            set
            {
                // Replaces any existing entry, dead or alive. A null value makes IsAlive false, so
                // it reads back as default.
                this.innerDictionary[key] = new WeakReference(value);
            }
        }

        /// <summary>
        /// Adds new object with given key to the dictionary.
        /// Throws if object with that key exists and is alive.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(TKey key, TValue value)
        {
            // Throws ArgumentException whenever the key is present, even if its target has been
            // collected. Use the indexer to overwrite.
            this.innerDictionary.Add(key, new WeakReference(value));
        }


        /// <summary>
        /// Checks if an entry with the specified key exists.
        /// Caution - returns true even if an entry with the specified key exists
        /// but the actual object is dead!
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsKey(TKey key)
        {
            return this.innerDictionary.ContainsKey(key);
        }


        /// <summary>
        /// Tries to remove an entry with the specified key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Remove(TKey key)
        {
            // Also removes entries whose targets are already dead.
            return this.innerDictionary.Remove(key);
        }


        /// <summary>
        /// Tries to fetch an object with specified key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            // Returns false for both a missing key and a collected target.
            if (this.innerDictionary.ContainsKey(key))
            {
                var r = this.innerDictionary[key];

                if (r.IsAlive)
                {
                    value = (TValue)r.Target;
                    return true;
                }
            }

            value = default(TValue);
            return false;
        }


        #region ICollection<KeyValuePair<TKey,TValue>> members

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            this.Add(item.Key, item.Value);
        }

        /// <summary>
        /// Removes all entries in the dictionary.
        /// </summary>
        public void Clear()
        {
            this.innerDictionary.Clear();
        }


        /// <summary>
        /// Checks if the dictionary contains an association <key,value >item</key,><value >
        /// where key is  the key of the item and
        /// value is the value of the item, and both key and value must be defined inside each other KeyValuePair</value>
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            // Compared with object.Equals, so a null item value never matches; a live target is
            // never null.
            if (this.innerDictionary.ContainsKey(item.Key) && this.innerDictionary[item.Key].IsAlive && object.Equals(this.innerDictionary[item.Key].Target, item.Value))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Copies all entries to a system array.
        /// All dead weak references will not be copied.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array", "Array should not be null");
            }

            if (arrayIndex < 0 || arrayIndex > array.Length)
            {
                throw new ArgumentOutOfRangeException("array");
            }

            // Checked against Count, which includes dead entries. The array must have room for
            // every entry, even though only live ones are written.
            if ((array.Length - arrayIndex) < this.Count)
            {
                throw new ArgumentException("The array is too small");
            }

            foreach (var pair in this.innerDictionary.Where(pair => pair.Value.IsAlive))
            {
                array[arrayIndex++] = new KeyValuePair<TKey, TValue>(pair.Key, (TValue)pair.Value.Target);
            }
        }


        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            if (this.innerDictionary.ContainsKey(item.Key) && this.innerDictionary[item.Key].IsAlive)
            {
                TValue val = (TValue)this.innerDictionary[item.Key].Target;

                if (val.Equals(item.Value))
                {
                    this.innerDictionary.Remove(item.Key);
                    return true;
                }
            }

            return false;
        }


        #endregion


        #region IEnumerable<KeyValuePair<TKey,TValue>> members


        /// <summary>
        /// Returns an enumerator for all alive objects in the dictionary.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Lazy over the inner dictionary, so changing the dictionary during enumeration throws
            // InvalidOperationException.
            return this.innerDictionary.Where(pair => pair.Value.IsAlive).Select(pair => new KeyValuePair<TKey, TValue>(pair.Key, (TValue)pair.Value.Target)).GetEnumerator();
        }


        System.Collections.IEnumerator
            System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
