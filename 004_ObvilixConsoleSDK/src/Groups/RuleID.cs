/*
 * Rule identifier with only a parameterless constructor; all other behaviour comes from UniqueId.
 */
using System;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    [Serializable]
    public sealed class RuleId : UniqueId
    {
        #region Constructors

        public RuleId() : base()
        {
        }

        #endregion
    }
}
