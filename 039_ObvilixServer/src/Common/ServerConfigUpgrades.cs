/*
 * Lists versioned changes to a ServerConfig: each Upgrade pairs a version number with actions, and
 * Apply runs those actions against a config in list order.
 */
using System;
using System.Collections.Generic;
using Obvilix.Server.Common;
using System.Xml.Serialization;

namespace Obvilix.Server.Common
{
    class ServerConfigUpgrades
    {
        public ServerConfigUpgrades() 
        { 
            
        }

        /// <summary>
        /// The single entry, version 1, raises MaxThreadsPerTask to 200 and MaxItemsInObjectGraph
        /// to 655360, ten times 65536.
        /// </summary>
        public static Upgrade[] Upgrades = new Upgrade[]
        {
            new Upgrade(1,
                        new List<Action<ServerConfig>>
                        {
                            (c) => { c.TaskProcessor.MaxThreadsPerTask = 200; },
                            (c) => { c.ServiceConfig.MaxItemsInObjectGraph = 655360; },
                        }),


        };

        internal class Upgrade
        {
            private List<Action<ServerConfig>> Upgrades { get; set; }

            public int Version { get; private set; }

            public Upgrade(int version, List<Action<ServerConfig>> upgrades)
            {
                Version = version;
                Upgrades = upgrades;
            }

            /// <summary>
            /// Runs each action in the order listed; an action that throws stops the ones after it.
            /// </summary>
            public void Apply(ServerConfig config)
            {
                foreach (var upgrade in Upgrades)
                {
                    upgrade(config);
                }
            }
        }
    }
}
