using System;
using System.Reflection;
using System.ComponentModel;

namespace Obvilix.Console.Common
{
	/// <summary>
	/// Delegate used for property changed event handlers
	/// </summary>
	public delegate void PropertyValueChangedHandler(object sender, PropertyChangedEventArgs args);
	/// <summary>
	/// Class used for passing around value changed events
	/// </summary>
	public class PropertyChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Describes one changed property, with old and new values as compared in
		/// EvaluatePropertyChanges.
		/// </summary>
		public PropertyInfo Property{get; private set;}
		public object OldValue{get; private set;}
		public object NewValue{get; private set;}
		public PropertyChangedEventArgs(PropertyInfo property, object oldValue, object newValue)
		{
			Property = property;
			OldValue = oldValue;
			NewValue = newValue;
		}
	}

	/// <summary>
	/// To be used with properties that are part of an observable class 
	/// but should not be evaluated when detecting vlue changes
	/// NOTE: for serialization, use XmlIgnoreAttribute
	/// </summary>
	public class NoEvaluateAttribute : Attribute
	{
	}

}
