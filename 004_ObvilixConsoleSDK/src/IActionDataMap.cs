/*
 * String-keyed map of action data with typed get, set and try-get, enumerable as key/value pairs.
 */
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    public interface IActionDataMap : IEnumerable<KeyValuePair<string, object>>
    {
        object this[string key] { get; set; }
        T Get<T>(string key);
        void Set<T>(string key, T value);
        bool TryGetValue<T>(string key, out T value);
    }

    
}
