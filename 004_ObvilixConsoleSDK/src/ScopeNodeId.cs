/*
 * Identifier type for scope nodes, adding nothing beyond UniqueId.
 */
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    public class ScopeNodeId : UniqueId
    {
        public ScopeNodeId()
            : base()
        {
        }
    }
}
