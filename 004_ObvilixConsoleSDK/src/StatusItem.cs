using System;
using System.Management;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// An agent-reported value tagged with its StatusItemType; the value may be null or DBNull.
    /// </summary>
    [Serializable]
    public class StatusItem
    {
        private StatusItemId m_statusItemId;
        private StatusItemType m_statusItemType;
        private object m_statusItemValue;

        /// <summary>
        /// this is the universal id of the status item
        /// </summary>
        public StatusItemId StatusItemId
        {
            get { return m_statusItemId; }
        }

        /// <summary>
        /// !!! Obsolete !!!
        /// this returns the type of item as an actual type like bool, int, string, etc.
        /// use the new 'ItemType' function instead
        /// </summary>
        [Obsolete("Please use ItemType instead")]
        public System.Type Type
        {
            get
            {
                // _Char has no case here and maps to null, unlike StatusItemInfo.Type.
                switch (m_statusItemType)
                {
                    case StatusItemType._Bool: return typeof(System.Boolean);
                    case StatusItemType._Int16: return typeof(System.Int16);
                    case StatusItemType._Int32: return typeof(System.Int32);
                    case StatusItemType._Int64: return typeof(System.Int64);
                    case StatusItemType._Float: return typeof(System.Single);
                    case StatusItemType._Double: return typeof(System.Double);
                    case StatusItemType._String:
                    case StatusItemType._LongString: return typeof(System.String);
                    case StatusItemType._DateTime: return typeof(System.DateTime);
                    case StatusItemType._Guid: return typeof(System.Guid);
                    default: return null;
                }
            }
        }

        /// <summary>
        /// this return the type of item as a custom enum is bool, int, string, etc.
        /// this is the new more descriptive/robust call that should be used over 'Type'
        /// </summary>
        public StatusItemType ItemType
        {
            get { return m_statusItemType; }
        }

        /// <summary>
        /// this is the status item value which could be short, int, long, string, etc.
        /// it could also be null, so check for null before using the raw value
        /// </summary>
        public object Value
        {
            get { return m_statusItemValue; }
        }

        /// <summary>
        /// this call will test if the value is null or DBNull
        /// </summary>
        public bool IsNull()
        {
            // DBNull is treated like null, so values that come from database-style sources count
            // as missing.
            if (Value == null || Value == System.DBNull.Value)
                return true;
            return false;
        }
        /// <summary>
        /// this constructor is obsolete as it requires a type passed in
        /// instead use the new constructor with the custom enum for ItemType passed in
        /// </summary>
        public StatusItem(StatusItemId statusItemId, System.Type ItemDotNetType, object statusItemValue)
        {
            m_statusItemId = statusItemId;
            // A .NET type with no matching StatusItemType gives StatusItemType.invalid and does
            // not throw.
            m_statusItemType = StatusItemInfo.GetStatusItemTypeFromDotNetType(ItemDotNetType);
            m_statusItemValue = statusItemValue;
        }

        /// <summary>
        /// if you need to create a status item
        /// please use this function
        /// </summary>
        public StatusItem(StatusItemId statusItemId, StatusItemType statusItemType, object statusItemValue)
        {
            m_statusItemId = statusItemId;
            m_statusItemType = statusItemType;
            m_statusItemValue = statusItemValue;
        }

        /// <summary>
        /// used internally by core when parsing a schema XML file
        /// no need for the SDK users to worry about it
        /// </summary>
        public StatusItem(ProductId productId, string statusItemIdString, StatusItemType statusItemType, string statusItemValueString)
        {
            m_statusItemId = new StatusItemId(productId, statusItemIdString);
            m_statusItemType = statusItemType;
            // A null value string gives a null Value instead of being parsed.
            if (statusItemValueString != null)
            {
                m_statusItemValue = parseValueStringGivenType(statusItemType, statusItemValueString);
            }
            else
            {
                m_statusItemValue = null;
            }
        }

        /// <summary>
        /// used internally for testing ONLY
        /// use for unit testing in the .ost projects only.
        /// </summary>
        /// <param name="newValue"></param>
        public void TestSetValue(object newValue)
        {
            m_statusItemValue = newValue;
        }

        public override bool Equals(Object obj)
        {
            // This == compares references, because StatusItem defines no operator.
            if (this == obj)
            {
                return true;
            }

            StatusItem item = obj as StatusItem;
            if (item == null)
            {
                return false;
            }

            // Items with different ids are never equal, even when their values match.
            if (!StatusItemId.Equals(item.StatusItemId))
            {
                return false;
            }

            // null and DBNull count as the same missing value, so two items that are both missing
            // are equal.
            if (IsNull() != item.IsNull())
            {
                return false;
            }

            if (IsNull())
            {
                return true;
            }
            // Values of different boxed types, such as Int16 and Int32, compare as unequal here
            // even when the numbers match.
            return Value.Equals(item.Value);
        }

        public override int GetHashCode()
        {
            // Missing values hash only by id, so null and DBNull items with the same id hash
            // alike, as Equals requires.
            if (IsNull())
            {
                return StatusItemId.GetHashCode();
            }
            else
            {
                return StatusItemId.GetHashCode() ^ Value.GetHashCode();
            }
        }

        public override string ToString()
        {
            string valueString = String.Empty;
            // A null or DBNull Value gives an empty string; an unknown type falls through to the
            // exception.
            if (IsNull())
            {
                return valueString;
            }
            switch (m_statusItemType)
            {
                case StatusItemType._Bool: valueString = ((System.Boolean)m_statusItemValue).ToString(); break;
                case StatusItemType._Int16: valueString = ((System.Int16)m_statusItemValue).ToString(); break;
                case StatusItemType._Int32: valueString = ((System.Int32)m_statusItemValue).ToString(); break;
                case StatusItemType._Int64: valueString = ((System.Int64)m_statusItemValue).ToString(); break;
                case StatusItemType._Float: valueString = ((System.Single)m_statusItemValue).ToString(); break;
                case StatusItemType._Double: valueString = ((System.Double)m_statusItemValue).ToString(); break;
                case StatusItemType._String:
                case StatusItemType._LongString: valueString = ((System.String)m_statusItemValue); break;
                case StatusItemType._DateTime: valueString = ((System.DateTime)m_statusItemValue).ToString(); break;
                case StatusItemType._Guid:
                    // The "D" format is 32 hex digits with hyphens and no braces.
                    valueString = ((System.Guid)m_statusItemValue).ToString("D");
                    break;
                case StatusItemType._Char: valueString = ((System.Char)m_statusItemValue).ToString(); break;
                default: throw new ConsoleException("bad status item type in ToString");
            }
            return valueString;
        }

        private object parseValueStringGivenType(StatusItemType statusItemType, string statusItemValueString)
        {
            object value = null;
            switch (statusItemType)
            {
                case StatusItemType._Bool:
                    {
                        // "0" and "1" are accepted as well as the "True"/"False" text that
                        // Boolean.Parse handles.
                        if (statusItemValueString.Equals(@"0") || statusItemValueString.Equals(@"1"))
                            value = (statusItemValueString.Equals(@"0") ? false : true);
                        else
                            value = Boolean.Parse(statusItemValueString);
                        break;
                    }
                // The Parse calls use the current culture and throw FormatException or
                // OverflowException on bad input; the exception reaches the constructor's caller.
                case StatusItemType._Int16: value = Int16.Parse(statusItemValueString); break;
                case StatusItemType._Int32: value = Int32.Parse(statusItemValueString); break;
                case StatusItemType._Int64: value = Int64.Parse(statusItemValueString); break;
                case StatusItemType._Float: value = Single.Parse(statusItemValueString); break;
                case StatusItemType._Double: value = Double.Parse(statusItemValueString); break;
                case StatusItemType._String:
                case StatusItemType._LongString:
                    {
                        value = statusItemValueString;
                        break;
                    }
                case StatusItemType._DateTime:
                    {
                        // The text is expected in the CIM/DMTF datetime format used by WMI.
                        value = ManagementDateTimeConverter.ToDateTime(statusItemValueString);
                        break;
                    }
                case StatusItemType._Guid:
                    {
                        value = new Guid(statusItemValueString);
                        break;
                    }
                case StatusItemType._Char:
                    {
                        // Char.Parse accepts exactly one character and throws for anything else.
                        value = Char.Parse(statusItemValueString);
                        break;
                    }
                default:
                    throw new ConsoleException("bad status item type in parseValueStringGivenType");
            }
            return value;
        }
    }
}
