/*
 * Task parameters that carry an open-ended key/value map next to the base action id, name and
 * details. Every IActionDataMap member forwards to a private ActionDataMap, and Clone goes through
 * the private copy constructor, which builds a new map from the source's entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
	#region TaskActionData
	[Serializable]
	[DataContract]
	[KnownType(typeof(ActionDataMap))]
	public sealed class TaskActionData
		: TaskActionParams,
		IActionDataMap
	{
		#region Member Variables

		/// <summary>
		/// Typed as the interface but created as ActionDataMap by both constructors; the KnownType
		/// attribute lets the data contract serializer resolve it.
		/// </summary>
		[DataMember]
		private IActionDataMap Map { get; set; }

		#endregion Member Variables

		#region Defaults

		#endregion Defaults

		#region Methods

		public TaskActionData(ActionId action) : base(action) {
			Map = new ActionDataMap();
		}

		private TaskActionData( TaskActionData src ) : base( src ) {
			Map = new ActionDataMap( src.Map );
		}
		#endregion Methods

		#region TaskActionParams

		/// <summary>
		/// Returns a TaskActionData so callers holding the base type still get the map copied; base
		/// fields come from the TaskActionParams copy constructor.
		/// </summary>
		public override TaskActionParams Clone() {
			return new TaskActionData( this );
		}
		#endregion TaskActionParams

		#region IActionDataMap

		public Object this[ String key ] {
			get {
				return Map[ key ];
			}
			set {
				Map[ key ] = value;
			}
		}

		public T Get<T>( String key ) {
			return Map.Get<T>( key );
		}

		public void Set<T>( String key, T value ) {
			Map.Set( key, value );
		}

		public Boolean TryGetValue<T>( String key, out T value ) {
			return Map.TryGetValue( key, out value );
		}

		IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator() {
			return Map.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return Map.GetEnumerator();
		}
		#endregion IActionDataMap
	}
	#endregion TaskActionData
}
