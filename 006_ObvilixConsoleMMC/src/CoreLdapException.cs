using System;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using System.ServiceModel;

namespace Obvilix.Console.MMC
{
    /// <summary>
	/// Exception class for use when transporting Obvilix.Common and Obvilix.Common.Services
	/// (what we usually call the "Core Layer") LDAP exceptions over a WCF service connection
	/// </summary>
	public class CoreLdapException : System.Exception
	{
        public LdapConnectionResult Details { get; private set; }

        public CoreLdapException(LdapConnectionResult details)
		{
			Details = details;
		}

        public string GetResultString()
        {
            string error = Details.Result.GetDescription();
            // Only GenericError descriptions get the numeric code formatted in, and only when the
            // code is not zero.
            if (Details.ErrorCode != 0 && Details.Result == ELdapFailureCode.GenericError)
            {
                error = string.Format(error, Details.ErrorCode);
            }

            return error;
        }
	}
}
