/*
 * Keeps objects by type and string id through weak references, so a cached object can still be
 * collected once nothing else holds it. Set stores or removes an entry, TryGet looks one up, and
 * Flush empties everything. Set, TryGet and Flush lock the shared dictionary.
 */
using System;
using System.Collections.Generic;

namespace MobileNfcReader.Gui.Models
{
    class Cache
    {
        private readonly Dictionary<Type, Dictionary<string, WeakReference<object>>> Data = new Dictionary<Type, Dictionary<string, WeakReference<object>>>();
        public void Set<T>(string id, T value) where T : class
        {
            Type t = typeof(T);
            Set(id, value, t);
        }
        public void Set(string id, object value, Type type)
        {
            lock (Data)
            {
                if (value == null)
                {
                    // Setting null removes the entry; nothing happens if that type has no entries.
                    if (!Data.ContainsKey(type)) return;
                    Data[type].Remove(id);
                }
                else
                {
                    if (!Data.ContainsKey(type))
                        Data[type] = new Dictionary<string, WeakReference<object>>();
                    Data[type][id] = new WeakReference<object>(value);
                }
            }
        }
        public bool TryGet<T>(string id, out T value) where T : class
        {
            lock (Data)
            {
                value = default(T);
                Type t = typeof(T);
                // Entries are keyed by the static type used, so a value Set as string under "a" is
                // not found by TryGet<object>("a").
                if (!Data.ContainsKey(t))
                    return false;
                else if (!Data[t].ContainsKey(id))
                    return false;
                else
                {
                    object o;
                    // A collected target counts as a miss, and its dead entry is dropped.
                    if (!Data[t][id].TryGetTarget(out o))
                    {
                        Data[t].Remove(id);
                        return false;
                    }
                    value = o as T;
                    return value != null;
                }
            }
        }
        public void Flush()
        {
            lock (Data)
            {
                Data.Clear();
            }
        }
    }
}
