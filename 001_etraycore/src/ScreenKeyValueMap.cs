/*
 * Stores arbitrary key/value objects as screen state persistence in a private dictionary. Add
 * replaces an existing key instead of throwing, and Value returns null for a missing key instead
 * of throwing.
 */
using System;
using System.Collections.Generic;

namespace etray_core
{
    public class ScreenKeyValueMap : ScreenStatePersistenz
    {
        Dictionary<Object, Object> map = new Dictionary<Object, Object>();
        
        public ScreenKeyValueMap(){
        }

        public void Add(Object key, Object value)
        {
            if (map.ContainsKey(key))
                map.Remove(key);

            map.Add(key, value);
        }

        public bool ContainsKey(Object key)
        {
            return map.ContainsKey(key);
        }

        public Object Remove(Object key)
        {
            // Returns the boxed bool from Dictionary.Remove when the key exists, not the value
            // that was removed.
            if (map.ContainsKey(key))
                return map.Remove(key);

            return null;

        }

        public Object Value(Object key)
        {
            if (!map.ContainsKey(key))
                return null;

            return map[key];
        }

        public Dictionary<Object , Object>.KeyCollection Keys()
        {
            return map.Keys;
        }

    }
}
