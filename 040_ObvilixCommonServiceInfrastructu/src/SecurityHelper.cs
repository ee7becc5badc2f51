/*
 * Provides an extension method that joins a string array into one comma-separated string.
 */
namespace Obvilix.Common.ServiceInfrastructure
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Security.Permissions;

    /// <summary>
    /// SecurityHelper Class
    /// Provide methods for WCF Security and Authentication Utilties and Extensions
    /// </summary>
    public static class SecurityHelper
    {
        public static string ArrToCsl(this string[] strs)
        {
            string csl = string.Empty;
            foreach (string str in strs)
            {
                if (str != null)
                {
                    csl = csl + str + ",";
                }
            }

            // The trailing comma is cut only when something was appended. For example {"a", null,
            // "b"} yields "a,b", while an empty or all-null array yields an empty string.
            if (!csl.Equals(string.Empty))
            {
                csl = csl.Remove(csl.Length - 1, 1);
            }
            return csl;
        }
    }
}
