using System;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.DataStoreUpgrade;
using Obvilix.Console.Common.Upgrade;
using Obvilix.Console.SDK;
using Obvilix.Common.Datastore;
using Obvilix.Console.DataStore;


/* ClauseDefType_Enum and ClauseDefOperation_Enum
*  ( Copied from FilterManager Upgrade.cs )
*/

namespace Obvilix.Common.Groups.Upgrade
{
    /// <summary>
    /// Values are positional from zero, so CDT_Numeric is 0 and CDT_Product is 5. Reordering or
    /// inserting members shifts every later value.
    /// </summary>
    enum ClauseDefType_Enum
    {
        /*!
         * Elements should be in the same order as enum Clause::Type values
         */
        CDT_Numeric,
        CDT_Bool,
        CDT_String,
        CDT_Version,
        CDT_Date,
        CDT_Product
    };    

    /// <summary>
    /// By the same rule, CDO_Equals is 0 and CDO_MatchesRegularExpr is 6.
    /// </summary>
    enum ClauseDefOperation_Enum
    {
        /*!
         * Elements should be in the same order as enum Clause::OperationEnum values
         */
        CDO_Equals,
        CDO_NotEquals,
        CDO_Greater,
        CDO_GreaterOrEquals,
        CDO_Less,
        CDO_LessOrEquals,
        CDO_MatchesRegularExpr
    };  
}
