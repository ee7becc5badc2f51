using System;
using System.ComponentModel;
using System.Reflection;

namespace Obvilix.Console.Common
{
    public static class EnumDescription
    {
        /// <summary>
        /// The text of the resource tag in the member's Description attribute; the member name
        /// for a member without one or a value that names no member.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            if (field == null)
            {
                return value.ToString();
            }
            DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? ConsoleResourceMgr.GetString(attributes[0].Description) : value.ToString();
        }

        /// <summary>
        /// The text of the resource tag in the member's Description attribute; defaultDescription
        /// for a member without one.
        /// </summary>
        public static string GetDescription(this Enum value, string defaultDescription)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            if (field == null || !field.IsDefined(typeof(DescriptionAttribute), false))
            {
                return defaultDescription;
            }
            return value.GetDescription();
        }
    }
}
