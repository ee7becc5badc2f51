/*
 * Gives derived classes XML persistence of their public read/write properties through
 * IXmlSerializable, plus change notification keyed by property name. ReadXml and WriteXml wrap
 * LoadXml and SaveXml in overridable hooks. Those methods walk the properties by reflection and
 * pick a layout for each one by its type: a value attribute for scalars, item lists for
 * dictionaries and collections, and XmlSerializer for everything else. EvaluatePropertyChanges
 * compares two instances and sends each difference through PropertyDiffers to the handlers held in
 * PropertyChangeEvents. CopyFrom, DeepCopyObject and the DPAPI Encrypt/Decrypt pair are helpers
 * for derived classes.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Linq;
using System.Security;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;

namespace Obvilix.Console.Common
{
	/// <summary>
	/// [Serializable] lets BinaryFormatter, which DeepCopyObject uses, serialize instances, for
	/// example ones held inside a collection that is being copied. Fields marked NonSerialized are
	/// left out of such copies.
	/// </summary>
	[Serializable]
	public class XmlSerializerBase : IXmlSerializable
	{
		/// <summary>
		/// Maps a property name to a multicast handler that SubscribeToPropertyChangedEvent builds
		/// up. The constructor creates the dictionary.
		/// </summary>
		[NonSerialized]
		private Dictionary<string, PropertyValueChangedHandler> m_propertyChangeEvents;
		private Dictionary<string, PropertyValueChangedHandler> PropertyChangeEvents
		{
			get { return m_propertyChangeEvents; }
			set { m_propertyChangeEvents = value; }
		}

		[NonSerialized]
		private Tracing m_Tracer;
		protected Tracing Tracer
		{
			get
			{
				// The tracer is created lazily on first use, so one set through the setter or the
				// constructor is kept. A field that is null after binary deserialization is
				// recreated here.
				if( m_Tracer == null )
				{
					m_Tracer = new Tracing("CoreCommon", "XmlSerializer");
				}
				return m_Tracer;
			} set { m_Tracer = value;}
		}

		protected XmlSerializerBase()
		{
			PropertyChangeEvents = new Dictionary<string, PropertyValueChangedHandler>();
		}

		/// <summary>
		/// Chains to this() so the handler dictionary exists before the tracer is stored.
		/// </summary>
		protected XmlSerializerBase(Tracing tracer) : this()
		{
			Tracer = tracer;
		}

		/// <summary>
		/// IXmlSerializable requires this member; returning null means no schema is supplied.
		/// </summary>
		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// XmlSerializer calls this with the reader on this object's own element. FinishLoading
		/// runs only after LoadXml returns normally, so it sees every property already set.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			StartLoading();
			LoadXml(reader);
			FinishLoading();
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			StartSaving();
			SaveXml(writer);
			FinishSaving();
		}

		/// <summary>
		/// Matches each child element name to a public property and reads it. For example, with
		/// class Settings, the XML &lt;Settings&gt;&lt;Port value="80"/&gt;&lt;/Settings&gt; finds
		/// Port. That element has one attribute, so it is not treated as empty, and ReadProperty
		/// parses "80" as an int.
		/// </summary>
		protected virtual void LoadXml(XmlReader reader)
		{
			Type type = GetType();

			// A self-closing element with no attributes has nothing to load. Returning here keeps
			// the loop from reading on into the parent's content.
			if(reader.IsEmptyElement && reader.AttributeCount == 0 )
			{
				return;
			}

			while(reader.Read())
			{
				// The loop stops at the end element named after the runtime type, so the wrapping
				// element must carry the derived class's name.
				if( ( reader.NodeType == XmlNodeType.EndElement ) && ( reader.Name == type.Name ) )
				{
					break;	// End the current element
				}
				else if(reader.NodeType == XmlNodeType.Element)
				{
					PropertyInfo property	= type.GetProperty( reader.Name );
					// <Name/> counts as empty, but <Name value="x"/> does not, because the
					// attribute holds the value.
					bool isEmpty			= ( reader.IsEmptyElement && reader.AttributeCount == 0 );

					if( property != null && !isEmpty )
					{
						ReadProperty(reader, property);
					}
					// If it's an empty node, it could be serialized with attributes
					// OR it could be inherited from the parent
					else if( isEmpty )
					{
						// Allow client to handle or log empty xml nodes
						HandleEmptyNode(reader);
					}
					else if(reader.Name != type.Name)
					{
						// Reached for a non-empty element that has no matching property and is not
						// the type's own element. The default only logs it.
						HandleUnkownPropertyName(reader);
					}
				}
			}
		}

		/// <summary>
		/// XmlSerializer writes the start and end element for this object itself, so this method
		/// writes only the content, in the order GetProperties returns the properties.
		/// </summary>
		protected virtual void SaveXml(XmlWriter writer)
		{
			Type type = GetType();

			// The default FileDescription is null, so no comment is written. Otherwise the text is
			// padded with a space on each side.
			if(FileDescription != null)
				writer.WriteComment(" " + FileDescription + " ");

			foreach( PropertyInfo property in type.GetProperties() )
			{
				if( IsPropertySerializable(property) )
				{
					WriteProperty(writer, property);
				}
			}
		}

		/// <summary>
		/// The four hooks are empty here. WriteXml runs the saving pair directly around SaveXml,
		/// and ReadXml runs the loading pair around LoadXml.
		/// </summary>
		protected virtual void StartSaving()
		{
			// Can be overridden
		}

		protected virtual void FinishSaving()
		{
			// Can be overridden
		}

		protected virtual void StartLoading()
		{
			// Can be overridden
		}

		protected virtual void FinishLoading()
		{
			// Can be overridden
		}

		/// <summary>
		/// Names that do not resolve to a public instance property are logged and ignored. The lock
		/// keeps concurrent subscribe and unsubscribe calls from racing on the dictionary. Adding
		/// the same handler twice makes it run twice per change.
		/// </summary>
		protected void SubscribeToPropertyChangedEvent(string propertyName, PropertyValueChangedHandler handler)
		{
			if( !CanSubscribeToProperty(propertyName) )
			{
				return;
			}

			lock(PropertyChangeEvents)
			{
				if( ! PropertyChangeEvents.ContainsKey( propertyName ) )
				{
					PropertyChangeEvents.Add(propertyName, handler);
				}
				else
				{
					PropertyChangeEvents[propertyName] += handler;
				}
			}
		}

		/// <summary>
		/// Removing the last handler leaves null, so the key is dropped, and EvaluateProperty then
		/// stops selecting that property unless the property holds a nested XmlSerializerBase.
		/// Because -= produces a new delegate, the result must be stored back.
		/// </summary>
		protected void UnsubscribeFromPropertyChangedEvent(string propertyName, PropertyValueChangedHandler handler)
		{
			if( !CanSubscribeToProperty(propertyName) )
			{
				return;
			}

			lock(PropertyChangeEvents)
			{
				PropertyValueChangedHandler eventHandler;
				if( PropertyChangeEvents.TryGetValue(propertyName, out eventHandler) )
				{
					eventHandler -= handler;
					if( eventHandler == null )
					{
						// remove key
						PropertyChangeEvents.Remove(propertyName);
					}
					else
					{
						PropertyChangeEvents[propertyName] = eventHandler;
					}
				}
			}
		}

		/// <summary>
		/// Works only when both objects have exactly the same runtime type; otherwise it logs and
		/// changes nothing. Each public read/write property is assigned from copy.
		/// </summary>
		protected void CopyFrom(XmlSerializerBase copy)
		{
			if(GetType() != copy.GetType())
			{
				Tracer.Error(string.Format("Cannot copy type {0} from type {1}", copy.GetType().Name, GetType().Name));
				return;
			}

			BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
			PropertyInfo[] properties = GetType().GetProperties(flags);

			foreach(var property in properties)
			{
				if(CanReadAndWrite(property) == true)
				{
					bool deepCopy = false;
					// Dictionaries are tested first because Dictionary also implements
					// ICollection. They, arrays and other objects are shared by reference, while
					// other collections such as List<string> get a new instance.
					if(property.PropertyType.GetInterface(typeof(IDictionary).FullName) != null)
					{
						deepCopy = false;
					}
					else if(property.PropertyType.GetInterface(typeof(ICollection).FullName) != null &&
							!property.PropertyType.IsArray)
					{
						deepCopy = true;
					}
					if(deepCopy == true)
					{
						ICollection value = (ICollection)property.GetValue(copy, null);
						ICollection newValue = DeepCopyObject<ICollection>(value);
						property.SetValue(this, newValue, null);
					}
					else
					{
						property.SetValue(this, property.GetValue(copy, null), null);
					}
				}
			}
		}

		/// <summary>
		/// This function does a deep copy based on serialization and deserialization.
		/// </summary>
		/// <typeparam name="T">The type to be cloned</typeparam>
		/// <param name="obj">The object to clone</param>
		/// <returns>Cloned object</returns>
		public T DeepCopyObject<T>(T obj)
		{
			// The object graph must be serializable by BinaryFormatter. Position is reset because
			// Serialize leaves the stream at its end, and Deserialize would otherwise read
			// nothing.
			T objectToCopy = default(T);
			using (MemoryStream memStream = new System.IO.MemoryStream())
			{
				BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				binaryFormatter.Serialize(memStream, obj);
				memStream.Position = 0;
				objectToCopy = (T)binaryFormatter.Deserialize(memStream);
			}
			return objectToCopy;
		}

		/// <summary>
		/// Compares this instance with comparer property by property and does not stop at the first
		/// difference, so every differing property reaches PropertyDiffers. It returns true when
		/// nothing differs, and two null values count as equal. For example, with this.Port 8080,
		/// comparer.Port 80 and a subscriber on Port, the handler receives old 80 and new 8080, and
		/// the result is false.
		/// </summary>
		protected bool EvaluatePropertyChanges(XmlSerializerBase comparer)
		{
			const BindingFlags bindFlags = ( BindingFlags.Instance | BindingFlags.Public );

			bool result	= true;
			PropertyInfo[] properties = GetType().GetProperties(bindFlags);


			foreach( PropertyInfo property in properties )
			{
				// Skips read-only or write-only properties, those marked NoEvaluate, and those
				// EvaluateProperty rejects.
				if( !CanReadAndWrite(property) || HasNoEvaluate(property) || !EvaluateProperty(property) )
				{
					continue;
				}

				object compareTo	= property.GetValue(this, null);
				object comparedWith	= property.GetValue(comparer, null);

				if( ( compareTo != null ) || ( comparedWith != null ) )
				{
					if( ( ( compareTo == null ) && ( comparedWith != null ) ) || ( ( compareTo != null ) && ( comparedWith == null ) ) )
					{
						// if they're not both not null, it means one is null and the other isn't
						PropertyDiffers( property, comparer );
						result = false;
					}
					else if( property.PropertyType.IsArray )
					{
						// Arrays are compared by position, so [1,2] and [2,1] differ.
						Array arr1 = ( compareTo as Array );
						Array arr2 = ( comparedWith as Array );

						if( !IsEqual( arr1, arr2 ) )
						{
							PropertyDiffers( property, comparer );
							result = false;
						}
					}
					else if( ( compareTo is XmlSerializerBase ) && ( comparedWith is XmlSerializerBase ) )
					{
						XmlSerializerBase compare1	= ( compareTo as XmlSerializerBase );
						XmlSerializerBase compare2	= ( comparedWith as XmlSerializerBase );

						// A nested object runs its own comparison, which notifies its own
						// subscribers. This property is then reported as differing on this object
						// as well.
						if( !compare1.EvaluatePropertyChanges( compare2 ) )
						{
							PropertyDiffers( property, comparer );
							result = false;
						}
					}
					else if( ( compareTo is IDictionary ) && ( comparedWith is IDictionary ) )
					{
						IDictionary dic1 = ( compareTo as IDictionary );
						IDictionary dic2 = ( comparedWith as IDictionary );

						if( !IsEqual( dic1, dic2 ) )
						{
							PropertyDiffers( property, comparer );
							result = false;
						}
					}
					else if( ( compareTo is IList ) && ( comparedWith is IList ) )
					{
						IList list1 = ( compareTo as IList );
						IList list2 = ( comparedWith as IList );

						if( !IsEqual( list1, list2 ) )
						{
							PropertyDiffers( property, comparer );
							result = false;
						}
					}
					else
					{
						// Falls back to Equals, which for reference types without an override
						// compares identity.
						if( !compareTo.Equals( comparedWith ) )
						{
							PropertyDiffers( property, comparer );
							result = false;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// By default only properties that have subscribers, or that currently hold an
		/// XmlSerializerBase on this instance, take part in the comparison.
		/// </summary>
		protected virtual bool EvaluateProperty(PropertyInfo property)
		{
			if( PropertyChangeEvents.ContainsKey( property.Name ) )
			{
				return true;
			}
			else if( property.GetValue(this, null) is XmlSerializerBase )
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Treats other as the old state and this as the new state, then logs and notifies.
		/// </summary>
		protected virtual void PropertyDiffers(PropertyInfo property, object other)
		{
			object oldValue = property.GetValue(other, null);
			object newValue = property.GetValue(this, null);

			Tracer.Trace("Property " + property.Name + " differs: old:" + ( oldValue != null ? oldValue.ToString() : null ) + ", new:" + ( newValue != null ? newValue.ToString() : null ) );
			NotifyPropertyChange(property, oldValue, newValue);
		}

		protected virtual void NotifyPropertyChange(PropertyInfo property, object oldValue, object newValue)
		{
			PropertyValueChangedHandler eventHandler;

			if( PropertyChangeEvents.TryGetValue( property.Name, out eventHandler ) )
			{
				Tracer.Trace(string.Format("Notifying subscribers of {0}, old:{1}, new:{2}", property.Name, oldValue, newValue));
				// Handlers run synchronously on the calling thread, with this instance as the
				// sender.
				eventHandler(this, new PropertyChangedEventArgs(property, oldValue, newValue));
			}
		}

		protected virtual string FileDescription
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// The returned value becomes the property's value. Reflection turns null into the default
		/// for value types, so "300" read into a byte property becomes 0.
		/// </summary>
		protected virtual object HandleValueOverflowException(PropertyInfo property, object xmlValue)
		{
			return null;
		}

		protected virtual object HandleValueFormatException(PropertyInfo property, object xmlValue)
		{
			return null;
		}

		protected virtual void HandleUnkownPropertyName(XmlReader reader)
		{
			Tracer.Trace(string.Format("Unknown property: {0}", reader.Name));
		}

		protected virtual void HandleEmptyNode(XmlReader reader)
		{
			Tracer.Trace(string.Format("Empty element found: {0}", reader.Name));
		}

		/// <summary>
		/// The type checks here follow the same order as WriteProperty, so each property is read
		/// back by the branch that wrote it.
		/// </summary>
		protected virtual void ReadProperty(XmlReader reader, PropertyInfo property)
		{
			Type type = property.PropertyType;
			object value;
			if(type.IsPrimitive || type == typeof(string) || type.IsEnum)
			{
				value = ReadElementWithAttributeValue(reader);
				value = GetProperPropertyValue(property, value.ToString());
				property.SetValue(this, value, null);
			}
			else if(type.Equals(typeof(TimeSpan)) || type.IsSubclassOf(typeof(TimeSpan)))
			{
				value = ReadElementWithAttributeValue(reader);
				// The text is what TimeSpan.ToString wrote; for example "01:30:00" parses back to
				// 1.5 hours.
				value = TimeSpan.Parse(value.ToString());
				property.SetValue(this, value, null);
			}
			else if(type.GetInterface(typeof(IDictionary).FullName) != null)
			{
				// Dictionaries are checked before collections because they also implement
				// ICollection.
				value = ReadDictionary(reader, property, type);
				property.SetValue(this, value, null);
			}
			else if(type.GetInterface(typeof(ICollection).FullName) != null &&
					!type.IsArray)
			{
				value = ReadCollection(reader, property, type);
				property.SetValue(this, value, null);
			}
			else
			{
				// Moves from the <PropertyName> wrapper onto the element that XmlSerializer wrote
				// inside it, so that Deserialize starts on the right node.
				reader.Read();	// read ELEMENT AND NOT THE NULL END ELEMENT

				XmlSerializer serializer = new XmlSerializer(type);
				value = serializer.Deserialize(reader);
				property.SetValue(this, value, null);
			}
		}

		/// <summary>
		/// A null scalar or complex value writes no element, so on reload that property keeps
		/// whatever value the instance already had.
		/// </summary>
		protected virtual void WriteProperty(XmlWriter writer, PropertyInfo property)
		{
			Type type = property.PropertyType;
			if(type.IsPrimitive || type == typeof(string) || type.IsEnum)
			{
				WriteElementWithAttributeValue(writer, property.Name, property.GetValue(this, null));
			}
			else if(type.Equals(typeof(TimeSpan)) ||type.IsSubclassOf(typeof(TimeSpan)))
			{
				WriteElementWithAttributeValue(writer, property.Name, property.GetValue(this, null).ToString());
			}
			else if(type.GetInterface(typeof(IDictionary).FullName) != null)
			{
				WriteDictionary(writer, property.Name, (IDictionary)property.GetValue(this, null));
			}
			else if(type.GetInterface(typeof(ICollection).FullName) != null &&
					!type.IsArray)
			{
				WriteCollection(writer, property.Name, (ICollection)property.GetValue(this, null));
			}
			else
			{
				WriteElementNonPrimitive(writer, property.Name, property.PropertyType, property.GetValue(this, null));
			}
		}

		/// <summary>
		/// Number parsing uses the current culture, the same one ToString used when writing. For
		/// bool, only "true" in any case gives true, so "1" gives false. Enum.Parse accepts names
		/// or numbers. A type outside this list, such as DateTime, returns null.
		/// </summary>
		protected object GetProperValue(Type type, string value)
		{
			Object result = null;

			if(type == typeof(bool))
			{
				result = value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
			}
			else if(type == typeof(byte))
			{
				result = Byte.Parse(value);
			}
			else if(type == typeof(char))
			{
				result = Char.Parse(value);
			}
			else if(type == typeof(decimal))
			{
				result = Decimal.Parse(value);
			}
			else if(type == typeof(double))
			{
				result = Double.Parse(value);
			}
			else if(type == typeof(float))
			{
				result = Single.Parse(value);
			}
			else if(type == typeof(int))
			{
				result = Int32.Parse(value);
			}
			else if(type == typeof(long))
			{
				result = Int64.Parse(value);
			}
			else if(type == typeof(sbyte))
			{
				result = SByte.Parse(value);
			}
			else if(type == typeof(short))
			{
				result = Int16.Parse(value);
			}
			else if(type == typeof(string))
			{
				result = value;	// just returns the string
			}
			else if(type == typeof(uint))
			{
				result = UInt32.Parse(value);
			}
			else if(type == typeof(ulong))
			{
				result = UInt64.Parse(value);
			}
			else if(type == typeof(ushort))
			{
				result = UInt16.Parse(value);
			}
			else if(type.IsEnum)
			{
				result = Enum.Parse(type, value);
			}

			return result;
		}

		protected virtual bool IsEqual(Array oldArray, Array newArray)
		{
			if( oldArray.Length != newArray.Length )
			{
				return false;
			}

			for(int index = 0; index < oldArray.Length; index++)
			{
				object oldValue = oldArray.GetValue(index);
				object newValue = newArray.GetValue(index);
				if( !oldValue.Equals(newValue) )
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Key order is ignored. For example, {a:1} against {a:2} fails on the value of a, and a
		/// key missing from the new dictionary fails at once.
		/// </summary>
		protected virtual bool IsEqual(IDictionary oldDictionary, IDictionary newDictionary)
		{
			if( oldDictionary.Count != newDictionary.Count )
			{
				return false;
			}

			foreach( var key in oldDictionary.Keys )
			{
				if( !newDictionary.Contains( key ) )
				{
					return false;
				}

				object oldValue = oldDictionary[key];
				object newValue = newDictionary[key];

				if( ( oldValue == null ) && ( newValue == null ) )
				{
					continue;
				}

				// Entries where exactly one side is null are treated as different.
				if( ( oldValue == null ) || ( newValue == null ) )
				{
					return false;
				}

				if( oldValue.Equals( newValue ) )
				{
					continue;
				}
				else
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Needs equal counts and every old element found in the new list, so order is ignored:
		/// [1,2] matches [2,1].
		/// </summary>
		protected virtual bool IsEqual(IList oldList, IList newList)
		{
			if( oldList.Count != newList.Count )
			{
				return false;
			}

			foreach( var newValue in oldList )
			{
				if( newList.Contains( newValue ) )
				{
					continue;
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// EncryptionEntropy turns this text into bytes. Changing it in an override makes data
		/// protected with the earlier text impossible to unprotect.
		/// </summary>
		protected virtual string EncryptionKey
		{
			get
			{
				return "ENCRYPTION_ENTROPY_PLACEHOLDER";
			}
		}

		/// <summary>
		/// With LocalMachine scope, any account on the same machine can unprotect the data, and no
		/// other machine can.
		/// </summary>
		protected virtual DataProtectionScope ProtectionScope
		{
			get
			{
				return DataProtectionScope.LocalMachine;
			}
		}

		/// <summary>
		/// Unprotect needs the same entropy and scope that Encrypt used. On any failure, such as a
		/// different machine or altered bytes, it logs and returns string.Empty.
		/// </summary>
		protected virtual string Decrypt(byte[] value)
		{
			try
			{
				byte[] decryptedBytes = ProtectedData.Unprotect(value, EncryptionEntropy, ProtectionScope);
				// UTF-8 on both sides, so non-ASCII characters round-trip and ASCII-only data reads
				// the same as before.
				return Encoding.UTF8.GetString(decryptedBytes);
			}
			catch( Exception e )
			{
				Tracer.Error("Error Decrypting data", e);
				return string.Empty;
			}
		}

		/// <summary>
		/// On failure it logs and returns an empty array instead of throwing.
		/// </summary>
		protected byte[] Encrypt(string value)
		{
			try
			{
				return ProtectedData.Protect(Encoding.UTF8.GetBytes(value), EncryptionEntropy, ProtectionScope);
			}
			catch( Exception e )
			{
				Tracer.Error("Error Encrypting data", e);
				return new byte[]{};
			}
		}

		/// <summary>
		/// Used for dictionary keys and values and collection items that need their own element.
		/// Scalars and TimeSpan get a value attribute; other types are nested XmlSerializer output.
		/// </summary>
		private void WriteElement(XmlWriter writer, string name, Type type, object value)
		{
			if(type.IsPrimitive || type == typeof(string) || type.IsEnum)
			{
				WriteElementWithAttributeValue(writer, name, value);
			}
			else if(type.Equals(typeof(TimeSpan)) || type.IsSubclassOf(typeof(TimeSpan)))
			{
				WriteElementWithAttributeValue(writer, name, value);
			}
			else
			{
				WriteElementNonPrimitive(writer, name, type, value);
			}
		}

		/// <summary>
		/// The dictionary type needs a public parameterless constructor and two generic arguments.
		/// For example, &lt;Ports&gt;&lt;item key="http" value="80"/&gt;&lt;/Ports&gt; gives
		/// Add("http", 80). Any exception, such as Add rejecting a duplicate key, is logged, and
		/// whatever was built so far is returned.
		/// </summary>
		private object ReadDictionary(XmlReader reader, PropertyInfo property, Type dictionaryType)
		{
			IDictionary dictionary = null;

			try
			{
				dictionary = (IDictionary)dictionaryType.GetConstructor(Type.EmptyTypes).Invoke(null);
				Type[] arguments = dictionary.GetType().GetGenericArguments();
				Type keyType = arguments[0];
				Type valueType = arguments[1];

				object key = null;
				object value = null;

				while(reader.Read())
				{
					if( ( reader.NodeType == XmlNodeType.EndElement ) && ( reader.Name == property.Name ) )
					{
						break; // End the current element
					}
					if(reader.NodeType != XmlNodeType.EndElement)
					{
						if(keyType.IsPrimitive || keyType == typeof(string) || keyType.IsEnum)
						{
							key = GetProperValue(keyType, reader.GetAttribute("key"));
						}
						else
						{
							// Complex keys follow WriteDictionary's layout,
							// <item><key><Type>…</Type></key>, so two reads reach the serialized
							// element.
							reader.Read();	// read "key" ELEMENT AND NOT THE NULL END ELEMENT
							reader.Read();	// read the first element inside the "key" element

							XmlSerializer serializer = new XmlSerializer(keyType);
							key = serializer.Deserialize(reader);

							reader.ReadEndElement();	// read through end element "key"
							reader.ReadEndElement();	// read through end element of child element
						}

						if(valueType.IsPrimitive || valueType == typeof(string) || valueType.IsEnum)
						{
							value = GetProperValue(valueType, reader.GetAttribute("value"));
						}
						else
						{
							reader.Read();	// read "value" ELEMENT AND NOT THE NULL END ELEMENT
							reader.Read();	// read the first element inside the "value" element

							XmlSerializer serializer = new XmlSerializer(valueType);
							value = serializer.Deserialize(reader);

							reader.ReadEndElement();	// read through end element "value" 
							reader.ReadEndElement();	// read through end element of child element
						}

						dictionary.Add(key, value);
					}
				}
			}
			catch( Exception e )
			{
				Tracer.Error("Error reading dictionary for property: " + property.Name, e);
			}

			return dictionary;
		}

		/// <summary>
		/// Writes &lt;name&gt;&lt;item key=".." value=".."/&gt;…&lt;/name&gt;. For a non-generic
		/// dictionary both types stay null, so keys and values are written with ToString.
		/// </summary>
		private void WriteDictionary(XmlWriter writer, string name, IDictionary dictionary)
		{
			writer.WriteStartElement(name);
			Type dictionaryType = dictionary.GetType();
			Type keyType = null;
			Type valueType = null;

			if(dictionaryType.IsGenericType)
			{
				Type[] arguments	= dictionaryType.GetGenericArguments();
				keyType				= arguments[0];
				valueType			= arguments[1];
			}

			foreach(var key in dictionary.Keys)
			{
				writer.WriteStartElement("item");

				if( ( keyType == null ) || ( ( keyType.IsPrimitive || keyType == typeof(string) || keyType.IsEnum ) ) )
				{
					writer.WriteAttributeString("key", key.ToString());
				}
				else
				{
					WriteElement(writer, "key", keyType, key);
				}

				if( ( valueType == null ) || ( ( valueType.IsPrimitive || valueType == typeof(string) || valueType.IsEnum ) ) )
				{
					writer.WriteAttributeString("value", dictionary[key].ToString());
				}
				else
				{
					WriteElement(writer, "value", valueType, dictionary[key]);
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// The collection type needs a public parameterless constructor and must implement IList.
		/// Without a generic argument, items are kept as their attribute strings. Exceptions are
		/// logged, and the list built so far is returned.
		/// </summary>
		private object ReadCollection(XmlReader reader, PropertyInfo property, Type collectionType)
		{
			IList list = null;

			try
			{
				list = (IList)collectionType.GetConstructor(Type.EmptyTypes).Invoke(null);

				Type type = null;
				if(collectionType.IsGenericType)
				{
					type = list.GetType().GetGenericArguments()[0];
				}

				object value = null;
				while(reader.Read())
				{
					if( ( reader.NodeType == XmlNodeType.EndElement ) && ( reader.Name == property.Name ) )
					{
						break; // End the current element
					}

					if(reader.NodeType != XmlNodeType.EndElement)
					{
						// Scalar items are self-closing <item value=".."/>, so the reader stays on
						// them. Complex items are <item><Type>…</Type></item>; the read steps onto
						// <Type>, and the ReadEndElement below consumes </item>.
						if(!reader.IsEmptyElement)
						{
							reader.Read();
						}

						if( (type == null ) || ( type.IsPrimitive || type == typeof(string) || type.IsEnum ) )
						{
							// With a null element type, each item is read as its string value.
							value = ( type == null ) ? reader.GetAttribute("value") : GetProperValue(type, reader.GetAttribute("value"));
						}
						else
						{
							XmlSerializer serializer = new XmlSerializer(type);
							value = serializer.Deserialize(reader);
						}

						if(!reader.IsEmptyElement)
						{
							reader.ReadEndElement();	// read through end element "item" 
						}

						list.Add(value);
					}
				}
			}
			catch( Exception e )
			{
				Tracer.Error("Error reading collection for property: " + property.Name, e);
			}

			return list;
		}

		private void WriteCollection(XmlWriter writer, string name, ICollection collection)
		{
			writer.WriteStartElement(name);
			Type collectionType = collection.GetType();
			Type type = null;

			if(collectionType.IsGenericType)
			{
				type = collectionType.GetGenericArguments()[0];
			}

			foreach(var value in collection)
			{
				if(type == null || type.IsPrimitive || type == typeof(string) || type.IsEnum)
				{
					writer.WriteStartElement("item");
					writer.WriteAttributeString("value", value.ToString());
					writer.WriteEndElement();
				}
				else
				{
					WriteElement(writer, "item", type, value);
				}
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Encoding.ASCII replaces any non-ASCII character in the key with '?'.
		/// </summary>
		private byte[] EncryptionEntropy
		{
			get
			{
				return Encoding.ASCII.GetBytes(EncryptionKey);
			}
		}

		private bool CanSubscribeToProperty(string propertyName)
		{
			Type type = GetType();

			try
			{
				const BindingFlags bindFlags = ( BindingFlags.Instance | BindingFlags.Public );
				// GetProperty throws AmbiguousMatchException when more than one public instance
				// property has this name, which is why that case is caught separately.
				if( type.GetProperty(propertyName, bindFlags) == null )
				{
					Tracer.Error("Unable to subscribe to: " + type.Name + "." + propertyName + ", property may be static or does not exist");
					return false;
				}
			}
			catch( AmbiguousMatchException e )
			{
				Tracer.Error("Ambiguous property match (" + type.Name + "." + propertyName + ")for subscription, please rename the property", e);
				return false;
			}

			return true;
		}

		private bool CanReadAndWrite(PropertyInfo pi)
		{
			if( pi.CanWrite && pi.CanRead )
			{
				return true;
			}

			return false;
		}

		private bool HasNoEvaluate(PropertyInfo pi)
		{
			// Passing true for inherit lets an attribute on the base declaration count for an
			// overriding property as well.
			if( pi.GetCustomAttributes( typeof( NoEvaluateAttribute ), true ).Length > 0 )
				return true;
			return false;
		}

		private bool IsPropertySerializable(PropertyInfo pi)
		{
			// GetSetMethod() and GetGetMethod() return only public accessors, so a property
			// declared public int X { get; private set; } is not saved even though CanWrite is
			// true.
			if( ( pi.CanWrite ) &&
				( pi.GetSetMethod() != null ) &&
				( pi.CanRead ) &&
				( pi.GetGetMethod() != null ) &&
				( pi.GetCustomAttributes( typeof(XmlIgnoreAttribute), true ).Length == 0 ) )
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// FormatException and OverflowException go to the overridable hooks; any other exception
		/// propagates to the caller.
		/// </summary>
		private object GetProperPropertyValue(PropertyInfo property, string value)
		{
			try
			{
				return GetProperValue(property.PropertyType, value);
			}
			catch( FormatException )	// non castable
			{
				return HandleValueFormatException(property, value);
			}
			catch( OverflowException )
			{
				return HandleValueOverflowException(property, value);
			}
		}

		/// <summary>
		/// Returns null when the element has no attributes or no value attribute.
		/// </summary>
		private object ReadElementWithAttributeValue(XmlReader reader)
		{
			object value = null;

			if( reader.HasAttributes )
			{
				try
				{
					value = reader.GetAttribute( "value" );
				}
				catch( Exception e )
				{
					Tracer.Warning(string.Format("Error reading attribute for {0}: {1}", reader.Name, e.Message));
				}
			}

			return value;
		}

		private void WriteElementNonPrimitive(XmlWriter writer, string name, Type type, object value)
		{
			if( value != null )
			{
				writer.WriteStartElement(name);		// Write out Property E.g. <PropertyName>

				XmlSerializer serializer = new XmlSerializer(type);
				serializer.Serialize(writer, value);

				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Formats the value with ToString. A null value writes nothing at all.
		/// </summary>
		private void WriteElementWithAttributeValue(XmlWriter writer, string elementName, object attributeValue)
		{
			if( attributeValue == null )
			{
				return;
			}

			writer.WriteStartElement(elementName);		// Write out Property E.g. <PropertyName>
			writer.WriteAttributeString("value", attributeValue.ToString());
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Gives value equality based on the properties defined by XmlSerializerBase.
	/// </summary>
	[Serializable]
	public class XmlSerializerComparable : XmlSerializerBase
	{
		/// <summary>
		/// The hash depends only on the type's property names, so equal instances of the same type
		/// always share it.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = 0;
			foreach( var item in GetType().GetProperties() )
			{
				hashCode	^= item.Name.GetHashCode();
			}
			return hashCode;
		}

		public override bool Equals(object obj)
		{
			var t = obj as XmlSerializerComparable;

			if( t == null )
			{
				return false;
			}

			// Because it uses EvaluatePropertyChanges, Equals notifies subscribers of every
			// differing property as a side effect.
			return EvaluatePropertyChanges( t );
		}

		/// <summary>
		/// Includes every read/write property without NoEvaluate, whether or not it has
		/// subscribers.
		/// </summary>
		protected override bool EvaluateProperty(PropertyInfo property)
		{
			return true;
		}
	}
}
