/*
 * A task action result that is also a key/value map, with the failure message kept in the map
 * under MessageKey. Success depends only on the result code, and the map members forward to a
 * private ActionDataMap. The protected copy constructor, used by Clone, copies code, time and
 * entry type and builds a new map.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
	#region TaskActionLogEntry

	[Serializable]
	[DataContract]
	[KnownType(typeof(ActionDataMap))]
	public sealed class TaskActionLogEntry
		: TaskActionResult,
		IActionDataMap
	{
		#region Member Variables
		[DataMember]
		private Int32 _ResultCode;
		#endregion Member Variables

		#region Defaults
		/// <summary>
		/// Reserved map key: writing it through the indexer or Set changes what FailureMessage
		/// returns.
		/// </summary>
		public const String MessageKey = "_message";
		#endregion Defaults

		#region Properties

		[DataMember]
		private IActionDataMap Map { get; set; }

		[DataMember]
		public DateTime Time { get;  set; }

		public ActionLogEntryType EntryType { get; set; }

		#endregion Properties

		#region TaskActionResult

		public override Int32 ResultCode { get { return _ResultCode; } }

		/// <summary>
		/// Code 0 is success; any other value, negative included, is failure, and the inherited
		/// Failed returns true.
		/// </summary>
		public override Boolean Succeeded { get { return ( _ResultCode == 0 ); } }
		/// <summary>
		/// Read from the map each time, so it reflects whatever the key currently holds.
		/// </summary>
		public override String FailureMessage { get { return Map.Get<String>( MessageKey ); } }
		#endregion TaskActionResult

		#region Methods

		public TaskActionLogEntry( Int32 resultCode, String message ) : this( resultCode ) {
			Map[ MessageKey ] = message;
		}

		public TaskActionLogEntry( Int32 resultCode ) {
			_ResultCode = resultCode;
			// New entries default to Progressed and keep the default Time until a caller assigns
			// one.
			EntryType = ActionLogEntryType.Progressed;
			Map = new ActionDataMap();
		}

		protected TaskActionLogEntry( TaskActionLogEntry src )
			: base( src ) {
			EntryType = src.EntryType;
			this._ResultCode = src.ResultCode;
			this.Time = src.Time;
			Map = new ActionDataMap( src.Map );
		}

		public override TaskActionResult Clone() {
			return new TaskActionLogEntry( this );
		}
		#endregion Methods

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
	#endregion TaskActionLogEntry
}
