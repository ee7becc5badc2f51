/*
 * Describes one status item from a product schema: its identifier, value type, options, localized
 * display strings, MMC column width and size limits for string and decimal values. Three
 * constructors fill these fields. Two take the type as a StatusItemType value, and one converts a
 * .NET Type through GetStatusItemTypeFromDotNetType, which StatusItem also calls.
 * GetStatusItemTypeFromString turns schema type names into the same enum using a static table
 * built on first use. After construction only DefaultMmcColumnWidth can change.
 */
using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// each product provides a schema that defines all the status items
    /// that the core service can gather from the agent
    /// plus it defines the name, description and type information of each
    /// 
    /// this class provides an interface into this schema
    /// </summary>
    public sealed class StatusItemInfo
    {
        private StatusItemId m_statusItemId;
        private StatusItemType m_statusItemType;
        private StatusItemOptions m_statusItemOptions;
        private string m_localizedDisplayName;
        private string m_localizedDescription;
        private string m_localizedNoValueDisplayString;
        /// <summary>
        /// Starts at -1 in every constructor and is the only field with a public setter.
        /// </summary>
        private int m_DefaultMmcColumnWidth;

        /// <summary>
        /// The first constructor sets this only for string and char types; the other constructors
        /// store whatever they are given.
        /// </summary>
        private int m_maxStringLength;

        /// <summary>
        /// Precision and scale stay zero when the first constructor is used, because it never
        /// assigns them.
        /// </summary>
        private byte m_decimalTypePrecision;
        private byte m_decimalTypeScale;
        /// <summary>
        /// Static table from schema type names to the enum, shared by all instances and filled
        /// lazily by GetStatusItemTypeFromString.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, StatusItemType> m_statusTypesDict;

        public StatusItemId StatusItemId
        {
            get { return m_statusItemId; }
        }

        /// <summary>
        /// Maps the enum back to a .NET type. Both string kinds give System.String, so _LongString
        /// can't be told apart in the result, and invalid or any unlisted value gives null.
        /// </summary>
        [Obsolete("Please use ItemType instead")]
        public System.Type Type
        {
            get
            {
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
                    case StatusItemType._Char: return typeof(System.Char);
                    default: return null;
                }
            }
        }

        public StatusItemType ItemType
        {
            get { return m_statusItemType; }
        }

        public StatusItemOptions Options
        {
            get { return m_statusItemOptions; }
        }

        public string DisplayName
        {
            get { return m_localizedDisplayName; }
        }

        public int DefaultMmcColumnWidth
        {
            get { return m_DefaultMmcColumnWidth; }
            set { m_DefaultMmcColumnWidth = value; }
        }

        public string Description
        {
            get { return m_localizedDescription; }
        }

        public string NoValueDisplayString
        {
            get { return m_localizedNoValueDisplayString; }
        }

        public int MaxStringLength
        {
            get { return m_maxStringLength; }
        }

        public byte DecimalTypePrecision
        {
            get { return m_decimalTypePrecision; }
        }

        public byte DecimalTypeScale
        {
            get { return m_decimalTypeScale; }
        }

        /// <summary>
        /// The single precision argument serves as the maximum string length for _String,
        /// _LongString and _Char; for every other type, including _Float and _Double, it is
        /// dropped.
        /// </summary>
        public StatusItemInfo(StatusItemId id,
        StatusItemOptions options,
        string localizedName,
        string localizedDesc,
        string localizedNoValueDisplay,
        StatusItemType type,
        int precision)
        {
            m_statusItemId = id;
            m_statusItemOptions = options;
            m_localizedDisplayName = localizedName;
            m_localizedDescription = localizedDesc;
            m_localizedNoValueDisplayString = localizedNoValueDisplay;
            m_statusItemType = type;
            // For example, type _String with precision 255 gives MaxStringLength 255, while _Int32
            // with 255 leaves it at 0.
            switch (type)
            {
                case StatusItemType._String:
                case StatusItemType._LongString:
                case StatusItemType._Char:
                    m_maxStringLength = precision;
                    break;
                case StatusItemType._Float:
                    break;
                case StatusItemType._Double:
                    break;
                default:
                    break;
            }

            m_DefaultMmcColumnWidth = -1;
        }

        /// <summary>
        /// Stores all limits as given, unchecked against the type, so a string length on a numeric
        /// item is kept as is.
        /// </summary>
        public StatusItemInfo(StatusItemId id,
        StatusItemType type,
        StatusItemOptions options,
        string localizedName,
        string localizedDesc,
        string localizeNoValueDisplay,
        int maxStringLen,
        byte decimalTypePrecision,
        byte decimalTypeScale)
        {
            m_statusItemId = id;
            m_statusItemType = type;
            m_statusItemOptions = options;
            m_localizedDisplayName = localizedName;
            m_localizedDescription = localizedDesc;
            m_localizedNoValueDisplayString = localizeNoValueDisplay;
            m_DefaultMmcColumnWidth = -1;

            m_maxStringLength = maxStringLen;
            m_decimalTypePrecision = decimalTypePrecision;
            m_decimalTypeScale = decimalTypeScale;
        }

        /// <summary>
        /// this is the new constructor which only takes a dot net type (anything that can cast into our StatusItemType if possible)
        /// using this will allow us to remove all uses of the old StatusItemType's.
        /// </summary>
        public StatusItemInfo(StatusItemId id,
        Type type,
        StatusItemOptions options,
        string localizedName,
        string localizedDesc,
        string localizeNoValueDisplay,
        int maxStringLen,
        byte decimalTypePrecision,
        byte decimalTypeScale)
        {
            m_statusItemId = id;
            // An unsupported .NET type is stored as StatusItemType.invalid rather than rejected,
            // so the object is still built.
            m_statusItemType = GetStatusItemTypeFromDotNetType(type);
            m_statusItemOptions = options;
            m_localizedDisplayName = localizedName;
            m_localizedDescription = localizedDesc;
            m_localizedNoValueDisplayString = localizeNoValueDisplay;
            m_DefaultMmcColumnWidth = -1;

            m_maxStringLength = maxStringLen;
            m_decimalTypePrecision = decimalTypePrecision;
            m_decimalTypeScale = decimalTypeScale;
        }

        /// <summary>
        /// Compares by exact Type identity, so nullable or derived types such as int? fall through
        /// to invalid. No .NET type yields _LongString; System.String always maps to _String.
        /// </summary>
        internal static StatusItemType GetStatusItemTypeFromDotNetType(Type t)
        {
            StatusItemType statusItemType;

            if (t == typeof(System.Boolean))
                statusItemType = StatusItemType._Bool;
            else if (t == typeof(System.Int16))
                statusItemType = StatusItemType._Int16;
            else if (t == typeof(System.Int32))
                statusItemType = StatusItemType._Int32;
            else if (t == typeof(System.Int64))
                statusItemType = StatusItemType._Int64;
            else if (t == typeof(System.Single))
                statusItemType = StatusItemType._Float;
            else if (t == typeof(System.Double))
                statusItemType = StatusItemType._Double;
            else if (t == typeof(System.String))
                statusItemType = StatusItemType._String;
            else if (t == typeof(System.DateTime))
                statusItemType = StatusItemType._DateTime;
            else if (t == typeof(System.Guid))
                statusItemType = StatusItemType._Guid;
            else if (t == typeof(System.Char))
                statusItemType = StatusItemType._Char;
            else
                statusItemType = StatusItemType.invalid;

            return statusItemType;
        }

        /// <summary>
        /// Looks the name up case-sensitively. Both short schema names like "int32" and full names
        /// like "System.Int32" give _Int32, but "Int32" is not a key and throws. Guid and char are
        /// reachable only by their full names, and no name maps to _LongString.
        /// </summary>
        public static StatusItemType GetStatusItemTypeFromString(string typeName)
        {
            StatusItemType itemType = StatusItemType.invalid;

            // The table is filled on the first call and reused by later calls.
            if (m_statusTypesDict == null)
            {
                m_statusTypesDict = new System.Collections.Generic.Dictionary<string, StatusItemType>();
                m_statusTypesDict["bool"] = StatusItemType._Bool;
                m_statusTypesDict["int16"] = StatusItemType._Int16;
                m_statusTypesDict["int32"] = StatusItemType._Int32;
                m_statusTypesDict["int64"] = StatusItemType._Int64;
                m_statusTypesDict["float"] = StatusItemType._Float;
                m_statusTypesDict["double"] = StatusItemType._Double;
                m_statusTypesDict["string"] = StatusItemType._String;
                m_statusTypesDict["datetime"] = StatusItemType._DateTime;
                m_statusTypesDict["System.Boolean"] = StatusItemType._Bool;
                m_statusTypesDict["System.Int16"] = StatusItemType._Int16;
                m_statusTypesDict["System.Int32"] = StatusItemType._Int32;
                m_statusTypesDict["System.Int64"] = StatusItemType._Int64;
                m_statusTypesDict["System.Single"] = StatusItemType._Float;
                m_statusTypesDict["System.Double"] = StatusItemType._Double;
                m_statusTypesDict["System.String"] = StatusItemType._String;
                m_statusTypesDict["System.DateTime"] = StatusItemType._DateTime;
                m_statusTypesDict["System.Guid"] = StatusItemType._Guid;
                m_statusTypesDict["System.Char"] = StatusItemType._Char;
                m_statusTypesDict["int"] = StatusItemType._Int32; // for backward compatibility
            }

            // Unknown names throw ConsoleException instead of returning invalid, so the initial
            // value of itemType is never returned. A null name makes ContainsKey throw
            // ArgumentNullException.
            if (m_statusTypesDict.ContainsKey(typeName))
            {
                itemType = m_statusTypesDict[typeName];
            }
            else
            {
                throw new ConsoleException("invalid status item type: " + typeName);
            }
            return itemType;
        }
    }
}
