using System;
using System.Collections.Generic;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The help contexts allows the Obvilix Console to display the appropriate
    /// help documentation for the selected node or menu command on a node.
    /// </summary>
    /// <remarks>
    /// The Loadin will fill out this map to let the system to properly display a help page
    /// based on what the user has selected in Obvilix Console.
    /// You must have entries in this map for the following nodes:
    ///
    ///     ConsoleNode.ConsoleRootScopeNode
    ///
    ///     ConsoleNode.DefaultNode
    ///
    /// The entry for ConsoleNode.DefaultNode is used for all nodes
    /// that have no entry of their own.
    /// </remarks>
    public class HelpContexts
    {
        /// <summary>
        /// Has no default entries. The loadin must add the default node and the root node, which
        /// Validate checks.
        /// </summary>
        private Dictionary<ConsoleNode, String> m_helpContexts;

        public Dictionary<ConsoleNode, String> ContextMap
        {
            // The live map, so callers fill it in directly.
            get { return m_helpContexts; }
        } 

        public HelpContexts()
        {
            m_helpContexts = new Dictionary<ConsoleNode, String>();
        }

       ///
        /// <summary>
        /// Get the help context for a node
        /// </summary>
        /// <param name="node">ConsoleNode that one wants the help context
        /// for</param>
        /// <returns>Help context for the specifed node.
        /// </returns>
		public string GetHelpContext(ConsoleNode node)
		{
			// Nodes without their own entry fall back to the default node's context.
			if (m_helpContexts.ContainsKey(node))
			{
				return m_helpContexts[node];
			} 
			// Throws KeyNotFoundException if no default entry is set. Call Validate first.
			return m_helpContexts[ConsoleNode.DefaultNode];
		}

        ///
        /// <summary>
        /// Validate that the main contexts exist as required
        /// </summary>
        public Boolean Validate()
        {
            // Both the default node and the root scope node are required.
            return m_helpContexts.ContainsKey(ConsoleNode.DefaultNode) &&
                m_helpContexts.ContainsKey(ConsoleNode.ConsoleRootScopeNode);
        }
    }
}
