/*
 * Holds action behaviours and action info keyed by ActionId. They are built from the loadins'
 * defaults, overlaid with a saved behaviour file, and converted to and from the WCF data contract
 * by copying both dictionaries. FromFile first adds the defaults and then applies saved entries
 * only for actions that are already known, so saved behaviours of actions no loadin reports are
 * dropped. ToFile writes only the behaviour dictionary; ActionInfo is rebuilt from the loadins
 * each time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// The action behaviour of every loadin action: the loadin's default, replaced by what the
    /// administrator saved (ServerConstants.ConfigActionBehaviourFileName in the server's folder).
    /// </summary>
    public class ProductActionBehaviourCollection
    {
        private static Tracing Tracer = new Tracing("CoreServer", "ActionBehaviours");

        public Dictionary<ActionId, ActionBehaviour> ActionBehaviour { get; private set; }
        public Dictionary<ActionId, ActionInfo> ActionInfo { get; private set; }

        /// <summary>
        /// Throws KeyNotFoundException for an action that has no entry, for example a loadin action
        /// without a DefaultBehaviour.
        /// </summary>
        public ActionBehaviour this[ActionId action]
        {
            get { return ActionBehaviour[action]; }
        }

        private static string FilePath
        {
            get { return Path.Combine(ServerConstants.ServerConfigPath, ServerConstants.ConfigActionBehaviourFileName); }
        }

        public ProductActionBehaviourCollection()
        {
            ActionBehaviour = new Dictionary<ActionId, ActionBehaviour>();
            ActionInfo = new Dictionary<ActionId, ActionInfo>();
        }

        /// <summary>
        /// Copies the dictionaries, so adding or removing entries here does not change the WCF
        /// object. The ActionBehaviour values themselves are the same instances in both.
        /// </summary>
        public ProductActionBehaviourCollection(WcfActionBehaviourCollection collection)
        {
            ActionBehaviour = new Dictionary<ActionId, ActionBehaviour>(collection.ActionBehaviour);
            ActionInfo = new Dictionary<ActionId, ActionInfo>(collection.ActionInfo);
        }

        public WcfActionBehaviourCollection ToWcfCollection()
        {
            // The copy works the same way in this direction: new dictionaries holding the same
            // value instances.
            return new WcfActionBehaviourCollection { ActionBehaviour = new Dictionary<ActionId, ActionBehaviour>(ActionBehaviour), ActionInfo = new Dictionary<ActionId, ActionInfo>(ActionInfo) };
        }

        /// <summary>
        /// The defaults of the loadins' actions, with the saved behaviours of the actions that still exist.
        /// </summary>
        public void FromFile(IEnumerable<Loadin> loadins)
        {
            // The defaults must be in place first, because the saved entries below are applied
            // only to actions already present.
            SynchronizeActionsAddedDuringLoadinsInitialization(loadins);
            if (!File.Exists(FilePath))
            {
                // Without a saved file, only the loadins' defaults are used.
                return;
            }
            try
            {
                Dictionary<ActionId, ActionBehaviour> saved;
                using (FileStream stream = File.OpenRead(FilePath))
                {
                    saved = (Dictionary<ActionId, ActionBehaviour>)new BinaryFormatter().Deserialize(stream);
                }
                foreach (KeyValuePair<ActionId, ActionBehaviour> pair in saved)
                {
                    // Keeps the key set to the actions the loadins report now.
                    if (ActionBehaviour.ContainsKey(pair.Key))
                    {
                        // Replaces the whole behaviour instance; the entry in ActionInfo stays as
                        // the loadin reported it.
                        ActionBehaviour[pair.Key] = pair.Value;
                    }
                }
            }
            catch (Exception e)
            {
                // The defaults added above stay in effect, and the unreadable file is left as it
                // is.
                Tracer.Error(e, "Cannot read the saved action behaviours, the loadins' defaults are used");
            }
        }

        public void ToFile()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // File.Create truncates any existing file, so each save writes the complete
                // current behaviour dictionary.
                using (FileStream stream = File.Create(FilePath))
                {
                    new BinaryFormatter().Serialize(stream, ActionBehaviour);
                }
            }
            catch (Exception e)
            {
                Tracer.Error(e, "Cannot save the action behaviours");
            }
        }

        /// <summary>
        /// Adds the default behaviour of each loadin action that has one and is not known yet.
        /// </summary>
        public void SynchronizeActionsAddedDuringLoadinsInitialization(IEnumerable<Loadin> loadins)
        {
            foreach (Loadin loadin in loadins)
            {
                foreach (ActionInfo info in loadin.GetAllActionInfo())
                {
                    // Actions without a default get no entry here. Entries that are already
                    // present, whether saved or added earlier, are kept, so calling this again
                    // after more loadins initialize adds only the new actions.
                    if (info.DefaultBehaviour != null && !ActionBehaviour.ContainsKey(info.ActionId))
                    {
                        ActionBehaviour[info.ActionId] = new ActionBehaviour(info.DefaultBehaviour);
                        ActionInfo[info.ActionId] = info;
                    }
                }
            }
        }

        /// <summary>
        /// Wake-up runs on at most this many workstations at once.
        /// </summary>
        public void UpdateWolParallelWorkstations(int maxWorkstations)
        {
            ActionBehaviour behaviour;
            // If the wake-up action is not known, nothing changes. The change is made in place and
            // reaches disk only on the next ToFile call.
            if (ActionBehaviour.TryGetValue(CoreLoadinConstants.wakeupActionId, out behaviour))
            {
                behaviour.RecommendedParallelWorkstations = maxWorkstations;
            }
        }
    }

    /// <summary>
    /// The action behaviours as TaskProcessor.svc sends them.
    /// </summary>
    [DataContract]
    public class WcfActionBehaviourCollection
    {
        /// <summary>
        /// The DataMember names are part of the wire contract shared with the console.
        /// </summary>
        [DataMember]
        public Dictionary<ActionId, ActionBehaviour> ActionBehaviour { get; set; }

        [DataMember]
        public Dictionary<ActionId, ActionInfo> ActionInfo { get; set; }
    }
}
