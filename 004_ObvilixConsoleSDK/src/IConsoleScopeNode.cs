using System;
using System.Collections.Generic;
using System.ComponentModel;

using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Represents a scope node in the console, contains information
    /// about the scope node and its children
    /// </summary>
    public interface IConsoleScopeNode
    {
        /// <summary>
        /// Name of the node
        /// </summary>
        String DisplayName { get; }

        /// <summary>
        /// Unique ID of the node
        /// </summary>
        ScopeNodeId ScopeNodeId { get; }

        /// <summary>
        /// List of children under this node
        /// </summary>
        List<IConsoleScopeNode> ScopeNodeChildren { get; }

        /// <summary>
        /// Ptr to the parent object. May be NULL if the parent
        /// has not been initialized or is not visible.
        /// </summary>
        IConsoleScopeNode ScopeNodeParent { get; }
        
        /// <summary>
        /// Some scope nodes are associated with group info
        /// </summary>
        Boolean HasGroupInfo { get; }
        /// <summary>
        /// Meaningful only when HasGroupInfo is true.
        /// </summary>
        GroupInfo GroupInfo { get; }

        /// <summary>
        /// Scope nodes can have an arbitrary object associated 
        /// with them as they are created and tracked by Products
        /// not Core. Core has no idea what this object is. 
        /// </summary>
        Object Tag { get; }
    }
}
