using System;
using System.Runtime.Serialization;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// This class encapsulates a service event, which contains a type name (ex. 
    /// "Obvilix.ServerSDK.ProgressService") and Event naame (for simple progress 
    /// events, "Progress").
    /// </summary>
    [DataContract(Namespace = "http://www.obvilix.com")]
    public sealed class ServiceEvent
    {
        /// <summary>
        /// The Fully-Qualified Name of the type implementing the event.
        /// </summary>
        [DataMember]
        string TypeName { get; set; }

        /// <summary>
        /// The invariant name of the event (ex. for a 'MacroCompleted' event, Name would be "MacroCompleted").
        /// </summary>
        [DataMember]
        public string Name { get; private set; }

        public string Id
        {
            get { return TypeName + "/" + Name; }
        }


        ServiceEvent(string typeName, string eventName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentException("typeName cannot be null or empty");
            }
            if (string.IsNullOrEmpty(eventName))
            {
                throw new ArgumentException("eventName cannot be null or empty");
            }

            TypeName = typeName;
            Name = eventName;
        }
        /// <summary>
        /// Creates a new ServiceEvent of a particular type (T).  It searches the attributes on that type
        /// for a ObvilixEventAttribute with an Event Name of <paramref name="eventName"/>.  It uses
        /// the full type name (including namespace) of the type, as well as the eventName to create
        /// a new ServiceEvent.
        /// </summary>
        /// <typeparam name="T">The type to scan for matching ObvilixEventAttribute in</typeparam>
        /// <param name="eventName">
        /// The event name to search the type for.  If the type does not declare an event of that name
        /// an InvalidOperationException will be thrown.
        /// </param>
        /// <returns>A new ServiceEvent</returns>
        /// <exception cref="InvalidOperationException">The type T does not have a matching eventId <paramref name="eventName"/></exception>
        public static ServiceEvent Create<T>(string eventName)
        {
            Type type = typeof(T);
            object[] attributes = type.GetCustomAttributes(typeof(ObvilixEventAttribute), true);
            foreach (object attributeAsObject in attributes)
            {
                ObvilixEventAttribute event_attribute = (ObvilixEventAttribute)attributeAsObject;
                if (event_attribute.EventName == eventName)
                {
                    return new ServiceEvent(type.FullName, eventName);
                }
            }

            throw new InvalidOperationException(String.Format("Type {0} does not have a matching eventId {1}", type.Name, eventName));
        }

        #region Overrides and comparison members
        public override bool Equals(object obj)
        {
            ServiceEvent evt = obj as ServiceEvent;
            if (evt == null)
            {
                return false;
            }
            return Id.Equals(evt.Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return this.Id;
        }

        public static bool operator ==(ServiceEvent left, ServiceEvent right)
        {
            if (Object.ReferenceEquals(left, right))
            {
                return true;
            }

            if (((Object)left == null) || ((Object)right == null))
            {
                return false;
            }

            return (left.Equals(right));
        }

        public static bool operator !=(ServiceEvent left, ServiceEvent right)
        {
            if (Object.ReferenceEquals(left, right))
            {
                return false;
            }

            if (((Object)left == null) || ((Object)right == null))
            {
                return true;
            }

            return (!left.Equals(right));
        }
        #endregion Overrides and comparison members
    }
} // Obvilix.CoreWorkstation
