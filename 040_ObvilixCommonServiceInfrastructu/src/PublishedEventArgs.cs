/*
 * Carries published server events: PublishedEventArgs pairs an event name with a ServerEventInfo,
 * a data-contract bag of named values with an Id and creation time. Values are limited to
 * primitives, string, decimal, Guid, TimeSpan, DateTime and nested ServerEventInfo, checked on
 * every write through the indexer. The extension methods store a list by flattening it into a
 * count key plus one key per index, and read it back the same way.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace Obvilix.Common.ServiceInfrastructure {
   public class PublishedEventArgs : EventArgs {
      public string Name { get; private set; }
      public ServerEventInfo Details { get; private set; }
      public PublishedEventArgs(string name, ServerEventInfo details) {
         Name = name;
         Details = details;
      }
   }

   [DataContract]
   public class ServerEventInfo : IEnumerable<KeyValuePair<string, object>> {
      public const string EventName = "__name__";
      [DataMember]
      private Dictionary<string, object> _Data;
      [DataMember]
      public int Id { get; set; }
      [DataMember]
      public DateTime Time { get; private set; }
      public object this[string key] {
         get {
            // A missing key throws KeyNotFoundException; use Has or TryGetValue to probe first.
            return _Data[key];
         }
         set {
            EnforceTypeConstraint(value);
            _Data[key] = value;
         }
      }

      public ServerEventInfo() {
         Id = 0;
         Time = DateTime.Now;
         _Data = new Dictionary<string, object>();
      }

      /// <summary>
      /// Entries go into a new dictionary, so adding keys to the copy leaves the source alone, but
      /// a nested ServerEventInfo is shared by reference.
      /// </summary>
      public ServerEventInfo(ServerEventInfo source) {
         Id = source.Id;
         Time = source.Time;
         _Data = source.ToDictionary(i => i.Key, i => i.Value);
      }

      /// <summary>
      /// This is an unboxing cast, so the type must match exactly: a value stored as int can't be
      /// read as long and throws InvalidCastException.
      /// </summary>
      public T Get<T>(string key) {
         return (T)this[key];
      }
      public void Set<T>(string key, T value) {
         this[key] = value;
      }
      public bool Has(string key) {
         return _Data.ContainsKey(key);
      }
      /// <summary>
      /// Returns false with default(T) both for a missing key and for a value of another type.
      /// </summary>
      public bool TryGetValue<T>(string key, out T value) {
         object oval;
         if (_Data.TryGetValue(key, out oval) == true && oval is T) {
            value = (T)oval;
            return true;
         }
         value = default(T);
         return false;
      }

      #region IEnumerable<KeyValuePair<string,object>> Members
      IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator() {
         foreach (KeyValuePair<string, object> item in _Data) {
            yield return item;
         }
      }
      #endregion

      #region IEnumerable Members
      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
         foreach (KeyValuePair<string, object> item in _Data) {
            yield return item;
         }
      }
      #endregion

      private void EnforceTypeConstraint(object value) {
         if (value == null) {
            throw new ArgumentNullException("value");
         }
         Type type = value.GetType();
         // Enums fail this check, since Type.IsPrimitive is false for them, as do arrays.
         if (type.IsPrimitive || type == typeof(string)
            || type == typeof(decimal)
            || value is ServerEventInfo
            || type == typeof(Guid)
            || type == typeof(TimeSpan)
            || type == typeof(DateTime)
         ) {
            return;
         }
         throw new ArgumentException(string.Format("Invalid data type: {0}", type));
      }
   }

   public static class ServerEventInfoExtensions {
      private const string DefaultListName = ".";

      public static void Put<T>(this ServerEventInfo info, IEnumerable<T> items) {
         info.Put(items, DefaultListName);
      }

      public static void Put<T>(this ServerEventInfo info, IEnumerable<T> items, string name) {
         // Items are enumerated twice, once to count and once to store. The count key is written
         // first, so an item that fails the type check leaves a partial list behind. Example: name
         // "." with two items gives "__.count__" = 2, "__.0__" and "__.1__".
         int count = items.Count();
         info[MakeListCount(name)] = count;
         int i = 0;
         foreach (T item in items) {
            string key = MakeListIndex(name, i);
            info[key] = item;
            ++i;
         }
      }

      public static List<T> GetList<T>(this ServerEventInfo info) {
         return info.GetList<T>(DefaultListName);
      }

      public static List<T> GetList<T>(this ServerEventInfo info, string name) {
         List<T> list = new List<T>();
         // Throws KeyNotFoundException if no list of this name was stored, and expects the count
         // as an int, as Put writes it.
         int count = info.Get<int>(MakeListCount(name));
         for (int i = 0; i < count; i++) {
            string key = MakeListIndex(name, i);
            T item = info.Get<T>(key);
            list.Add(item);
         }
         return list;
      }

      private static string MakeListIndex(string name, int count) {
         return "__" + name + count.ToString() + "__";
      }
      private static string MakeListCount(string name) {
         return "__" + name + "count__";
      }
   }
}
