using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Underlying type is uint so values match the unsigned Win32 DWORD results of the WNet calls
    /// and can be cast directly; codes not listed here still arrive as undefined enum values.
    /// </summary>
    public enum WNetError : uint
    {
        NO_ERROR = 0,                        //No Error
        INVALID_HANDLE = 6,                  //Invalid handle
        INVALID_PARAMETER = 87,              //Invalid parameter
        /// <summary>
        /// MORE_DATA means the caller should call again to fetch the remaining entries.
        /// </summary>
        MORE_DATA = 234,                     //More data available.
        NO_MORE_ITEMS = 259,                 //There are no more shares to be returned
        INVALID_ADDRESS = 487,               //Attempt was made to reference an address that is incorrect.
        NOT_CONTAINER = 1207,                //Resource is not a container
        EXTENDED_ERROR = 1208,               //A more extended error is available
        NO_NETWORK = 1222,                   //No network
        ERROR_NO_SUCH_LOGON_SESSION = 1312,
		ERROR_LOGON_FAILURE = 1326,
        UNEXP_NET_ERR = 59,                  //An unexpected network error occurred

        // Other names callers give the codes above.
        NoError = NO_ERROR,
        MoreData = MORE_DATA,
        ExtendedError = EXTENDED_ERROR,
        Unexpected = UNEXP_NET_ERR
    }
}
