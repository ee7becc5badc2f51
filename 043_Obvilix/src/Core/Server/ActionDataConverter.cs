/*
 * Builds task action parameters and task results from XML action data by filling a data map
 * through DataMapSerializer. If the map holds an entry under the old-data key, the whole object is
 * restored instead from that entry's base64 BinaryFormatter payload, whose types a nested binder
 * limits. If that restore throws, the map-built object is returned and the error is traced. Only
 * on the parameter path without old data are detail-prefixed entries parsed into Details.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using System.IO;

namespace Obvilix.Core.Server
{
    public class ActionDataConverter
    {
        /// <summary>
        /// Key whose presence makes both converters return the object restored from its value
        /// rather than the one built from the map.
        /// </summary>
        public const string OldActionDataName = "__old-data__";
        /// <summary>
        /// A key such as "__detail_size" becomes the Details entry "size".
        /// </summary>
        public const string DetailPrefix = "__detail_";

        private static readonly Tracing Tracer =
            new Tracing("CoreServer", "TaskProcessor");

        /// <summary>
        /// Tries the text as a Guid first; text that is not one, such as "sales", throws
        /// FormatException and becomes a name-based GroupId. A null string throws
        /// ArgumentNullException, which is not caught here.
        /// </summary>
        public GroupId GetGroup(string group)
        {
            try
            {
                return new GroupId(new Guid(group));
            }
            catch (FormatException)
            {
                return new GroupId(group, false);
            }
        }

        public TaskActionParams MakeActionParameters(string taskName, ActionId action, XElement actionDataXml)
        {
            var actionData = new TaskActionData(action);
            actionData.TaskName = taskName;
            ReadActionData(actionData, actionDataXml);

            string oldDataString;
            // Returning here skips the detail loop, so neither the restored object nor the
            // fallback gets Details filled from prefixed keys.
            if (actionData.TryGetValue(OldActionDataName, out oldDataString))
            {
                try
                {
                    return DecodeOldData<TaskActionParams>(oldDataString);
                }
                catch (Exception e)
                {
                    Tracer.Trace("Failed to restore task data for task, will use default value.  Was the loadin uninstalled?", e);
                    return actionData;
                }
            }

            // The entry value is cast to string, so a detail entry must hold text. For example
            // "__detail_size" = "disk.size;40" gives Details["size"] with DisplayNameId
            // "disk.size" and Value "40".
            foreach (var data in actionData)
            {
                if (data.Key.StartsWith(DetailPrefix))
                {
                    var key = data.Key.Substring(DetailPrefix.Length);
                    var detail = ParseDetail((string)data.Value);
                    actionData.Details[key] = detail;
                }
            }

            return actionData;
        }

        /// <summary>
        /// Only the first two ';' parts are used: "a;b;c" keeps "b" as Value, and "a" alone gives
        /// an empty Value.
        /// </summary>
        private DetailsInfo ParseDetail(string input)
        {
            var parts = input.Split(';');
            return new DetailsInfo
            {
                DisplayNameId = parts[0],
                Value = parts.Length > 1 ? parts[1] : string.Empty
            };
        }

        public TaskActionResult MakeActionResult(int resultCode, DateTime startTime, DateTime finishTime, XElement actionData)
        {
            var logEntry = new TaskActionLogEntry(resultCode);
            // A finish time of DateTime.MinValue is taken as unset, so the log entry falls back to
            // the start time.
            logEntry.Time = finishTime != DateTime.MinValue ? finishTime : startTime;
            ReadActionData(logEntry, actionData);

            string oldDataString;
            if (logEntry.TryGetValue(OldActionDataName, out oldDataString))
            {
                try
                {
                    return DecodeOldData<TaskActionResult>(oldDataString);
                }
                catch (Exception e)
                {
                    Tracer.Trace("Failed to restore task result data for task, will use default value. Was the loadin uninstalled?", e);
                    return logEntry;
                }
            }

            return logEntry;
        }

        private void ReadActionData(IActionDataMap map, XElement data)
        {
            using (var reader = data.CreateReader())
            {
                var deserializer = new DataMapSerializer(map);
                deserializer.Read(reader);
            }
        }

        private string EncodeOldData(object o)
        {
            string base64;
            using (var mem = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(mem, o);
                base64 = Convert.ToBase64String(mem.ToArray());
            }
            return base64;
        }

        /// <summary>
        /// Invalid base64 throws FormatException, and a payload of another type fails the cast with
        /// InvalidCastException; both are caught by the calling converters. The binder is set
        /// before Deserialize so every type named in the stream passes BindToType.
        /// </summary>
        private T DecodeOldData<T>(string base64)
        {
            using (var mem = new MemoryStream(Convert.FromBase64String(base64)))
            {
                var formatter = new BinaryFormatter();
                formatter.Binder = new OldDataBinder();
                return (T) formatter.Deserialize(mem);
            }
        }

        /// <summary>
        /// Restricts the old data to the product's own types and the framework types they hold:
        /// simple values, enums, arrays and the generic collections. Anything else throws.
        /// </summary>
        private sealed class OldDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false, a name that does not resolve yields null and ends in
                // the same SerializationException as a refused type.
                var type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Unexpected type in old task data: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// Arrays are judged by their element type, so int[][] comes down to int. Generic types
            /// count only when they come from the core library's System.Collections.Generic and
            /// every type argument passes, so Dictionary&lt;string, Guid&gt; is accepted but
            /// List&lt;Uri&gt; is refused.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType && type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic")
                {
                    return Array.TrueForAll(type.GetGenericArguments(), IsAllowed);
                }
                return type.FullName.StartsWith("Obvilix.") || type.IsPrimitive || type.IsEnum || type == typeof(object) ||
                    type == typeof(string) || type == typeof(decimal) || type == typeof(Guid) || type == typeof(DateTime) || type == typeof(TimeSpan);
            }
        }
    }
}
