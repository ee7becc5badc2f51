/*
 * Wraps a string-keyed dictionary whose values are limited to primitives, string, decimal, Guid,
 * TimeSpan, DateTime or nested IActionDataMap instances. Every write, including typed Set<T>, goes
 * through the indexer's type check. Typed reads cast the stored object, and the copy constructor
 * builds a new dictionary from another map's pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections;

namespace Obvilix.Console.SDK
{
	[Serializable]
	[DataContract]
	class ActionDataMap : IActionDataMap, IEnumerable<KeyValuePair<string, object>>
	{
		[DataMember]
		private Dictionary<string, object> _Data;

		public object this[string key]
		{
			get
			{
				// A missing key throws KeyNotFoundException; use TryGetValue to avoid that.
				return _Data[key];
			}
			set
			{
				//Enforce that the value is simple
				EnforceTypeConstraint(value);
				_Data[key] = value;
			}
		}

		public ActionDataMap()
		{
			_Data = new Dictionary<string, object>();
		}

		//Copy Constructor - Makes a snapshot
		public ActionDataMap(IActionDataMap map)
		{
			// Takes a new dictionary of the pairs, but reference values such as nested maps are
			// shared with the source.
			_Data = ((IEnumerable<KeyValuePair<string, object>>)map).ToDictionary(i => i.Key, i => i.Value);
		}

		public T Get<T>(string key)
		{
			// A direct cast, so a boxed int read as long throws InvalidCastException.
			return (T)this[key];
		}

		public void Set<T>(string key, T value)
		{
			this[key] = value;
		}

		public bool TryGetValue<T>(string key, out T value)
		{
			object obj;
			// Returns false with default(T) both for a missing key and for a stored value of
			// another type.
			if(_Data.TryGetValue(key, out obj) && obj is T)
			{
				value = (T)obj;
				return true;
			}

			value = default(T);
			return false;
		}

		IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator()
		{
			foreach(var kvp in _Data)
			{
				yield return kvp;
			}
		}

		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			foreach(var kvp in _Data)
			{
				yield return kvp;
			}
		}

		private void EnforceTypeConstraint(object value)
		{
			if(value == null)
			{
				throw new ArgumentNullException("value");
			}

			// Decimal is not a CLR primitive, so it needs its own test; bool, char and the integer
			// and floating-point types pass IsPrimitive.
			if(!value.GetType().IsPrimitive &&
				!(value is string) &&
				!(value is decimal) &&
				!(value is IActionDataMap) &&
				!(value is Guid) &&
				!(value is TimeSpan) &&
				!(value is DateTime))
			{
				throw new ArgumentException(string.Format("Invalid data type: {0}", value.GetType()));
			}
		}
	}

}
