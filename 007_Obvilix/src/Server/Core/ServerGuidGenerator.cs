/*
 * Derives a server id from one network adapter's MAC address, found through WMI. GetMachineId runs
 * three steps in order: collect the MACs of IP-enabled adapters, look up those adapters' PnP
 * device ids to pick one MAC by bus prefix, then format it as a GUID string. A step that fails
 * logs through the shared static tracer and returns null, which ends the chain, so callers must
 * accept a null id.
 */
namespace Obvilix.Server.Core
{
    using Obvilix.Console.Common;
    using System;
    using System.Collections.Generic;
    using System.Management;

    internal class ServerGuidGenerator
    {
        /// <summary>
        /// Shared by every instance and created once by the static constructor before any member
        /// runs.
        /// </summary>
        private static Tracing Tracer
        {
            get;
            set;
        }

        static ServerGuidGenerator()
        {
            ServerGuidGenerator.Tracer = new Tracing("CoreServer", "GenServerId");
        }

        public string GetMachineId()
        {
            //Return NULL under the following conditions:
            //1. Unable to read MAC addresses from the machine
            //2. Cannot find the adapters associated with the above MAC addresses
            return GetHardwareMacAddressGuid();
        }

        private string GetHardwareMacAddressGuid()
        {
            List<string> macs = GetMacAddresses();
            if (macs == null)
            {
                return null;
            }

            string bestMac = PickBestMacAddress(macs);
            if (bestMac == null)
            {
                return null;
            }

            string guid = GetMacMachineIdGuid(bestMac);
            if (guid == null)
            {
                return null;
            }

            ServerGuidGenerator.Tracer.Trace("Generated server id: " + guid);
            return guid;
        }

        /// <summary>
        /// Returns the non-empty MACAddress values of adapters whose IPEnabled flag is true, in WMI
        /// order; a WMI error is logged and becomes null rather than an exception.
        /// </summary>
        private List<string> GetMacAddresses()
        {
            ServerGuidGenerator.Tracer.Trace("Getting all mac addresses");
            try
            {
                List<string> asStrCollection = new List<string>();
                using (ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher(new ObjectQuery("SELECT MACAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = True")))
                {
                    foreach (ManagementBaseObject baseObject in objectSearcher.Get())
                    {
                        // A missing property becomes an empty string, so adapters without a MAC
                        // are skipped instead of being added as null.
                        string str = (string)(baseObject["MACAddress"] ?? (object)string.Empty);
                        if (!string.IsNullOrEmpty(str))
                        {
                            asStrCollection.Add(str);
                            ServerGuidGenerator.Tracer.Trace("Adding mac address " + str);
                        }
                    }
                    return asStrCollection;
                }
            }
            catch (Exception ex)
            {
                ServerGuidGenerator.Tracer.Error("Error retrieving MAC addresses", ex);
                return null;
            }
        }

        private string PickBestMacAddress(List<string> macs)
        {
            ServerGuidGenerator.Tracer.Trace("Picking the best mac address");
            string queryString = "SELECT PNPDeviceID, MACAddress FROM Win32_NetworkAdapter WHERE";
            // Builds one OR clause per MAC, so two MACs give WHERE MACAddress = "a" OR MACAddress
            // = "b"; each value is escaped before it goes between the quotes.
            for (var i = 0; i < macs.Count; i++)
            {
                if (i > 0)
                {
                    queryString += " OR";
                }
                queryString += string.Format(" MACAddress = \"{0}\"", EscapeWqlString(macs[i]));
            }

            try
            {
                // Maps each PnP prefix to its MACs in the order WMI returned them; index 0 of a
                // list is the one chosen later.
                Dictionary<string, List<string>> dictionary = new Dictionary<string, List<string>>();
                using (ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher(new ObjectQuery(queryString)))
                {
                    foreach (ManagementBaseObject baseObject in objectSearcher.Get())
                    {
                        // Rows lacking either the PnP id or the MAC are skipped and never reach
                        // the dictionary.
                        string key = (string)(baseObject["PNPDeviceID"] ?? (object)string.Empty);
                        if (!string.IsNullOrEmpty(key))
                        {
                            key = GetPnpDevicePrefix(key);
                            ServerGuidGenerator.Tracer.Trace("Found PNPDeviceID address " + key);
                        }
                        else
                        {
                            ServerGuidGenerator.Tracer.Trace("PNP Device Prefix is empty string?!  Moving to next item");
                            continue;
                        }
                        string str = (string)(baseObject["MACAddress"] ?? (object)string.Empty);
                        if (!string.IsNullOrEmpty(str))
                        {
                            ServerGuidGenerator.Tracer.Trace("Found mac address " + str);
                        }
                        else
                        {
                            ServerGuidGenerator.Tracer.Trace("MAC address is empty string?!  Moving to next item");
                            continue;
                        }
                        ServerGuidGenerator.Tracer.Trace(string.Format("Mapping {0} -> {1}", key, str));
                        if (!dictionary.ContainsKey(key))
                        {
                            ServerGuidGenerator.Tracer.Trace("Adding new prefix type: " + key);
                            dictionary[key] = new List<string>();
                        }
                        dictionary[key].Add(str);
                    }
                }
                string selectedMac = null;
                // With a single prefix group, its first MAC wins whatever the prefix is, even one
                // absent from the ranked list below.
                if (dictionary.Count == 1) //handles the workstation case where you only have one adapter
                {
                    var enumerator = dictionary.GetEnumerator();
                    enumerator.MoveNext();
                    string pnpId = enumerator.Current.Key;
                    selectedMac = enumerator.Current.Value[0];
                    ServerGuidGenerator.Tracer.Trace(
                        string.Format("Using only mac address as server guid: {0} from pnp device: {1}", selectedMac, pnpId));
                }
                else
                {
                    //Return the highest priority adapter based on ranked pnp-prefixes
                    foreach (string prefix in new[] { "B06BDRV", "PCI", "ISAPNP", "EISA", "SERIAL", "PCMCIA", "SBP2", "1394", "USB", "NVNET", "XEN", "VMBUS" })
                    {
                        List<string> macList;
                        // The first ranked prefix that is present wins, taking that group's first
                        // MAC; groups whose prefix is not ranked, such as VMNET from a GUID-style
                        // id, are not picked when two or more groups exist.
                        if (dictionary.TryGetValue(prefix, out macList))
                        {
                            ServerGuidGenerator.Tracer.Trace(
                                string.Format("Selected mac address: {0} from pnp device: {1}", macList[0], prefix));
                            selectedMac = macList[0];
                            break;
                        }
                    }
                }

                // Null here means either that no rows matched or that several groups matched and
                // none of them had a ranked prefix.
                if (selectedMac == null)
                {
                    ServerGuidGenerator.Tracer.Error("Cannot find a best MAC address");
                }
                return selectedMac;
            }
            catch (Exception ex)
            {
                ServerGuidGenerator.Tracer.Error("Error picking best MAC address", ex);
                return null;
            }
        }

        /// <summary>
        /// Doubles backslashes before escaping quotes; the reverse order would double the
        /// backslashes just added in front of the quotes. Null passes through unchanged.
        /// </summary>
        private static string EscapeWqlString(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Returns the text before the first backslash, so "PCI\VEN_..." gives "PCI". When that
        /// text is a braced GUID, as in the example below, it returns the five characters after the
        /// backslash instead, giving "VMNET". It needs a backslash and, for GUID ids, at least five
        /// characters after it, or Substring throws and the caller's catch returns null.
        /// </summary>
        private string GetPnpDevicePrefix(string pnpDeviceId)
        {
            //ex. {4D36E972-E325-11CE-BFC1-08002BE10318}\VMNETX2
            //Strip off end of pnp device id
            
            Tracer.Trace("pnpDevice: " + pnpDeviceId);

            int index = pnpDeviceId.IndexOf("\\");
            var prefix = pnpDeviceId.Substring(0, index);
            //Select the next 5 chars after the guid if the prefix was a guid
            if (prefix.IndexOf("{") == 0 && prefix.IndexOf("}") > 0)
            {
                prefix = pnpDeviceId.Substring(index + 1, 5);
            }
            return prefix;
        }

        /// <summary>
        /// Strips the colons and upper-cases the MAC, so its twelve hex digits fill the last group
        /// of the GUID string.
        /// </summary>
        private string GetMacMachineIdGuid(string mac)
        {
            return "00000000-0000-0000-0000-" + mac.Replace(":", "").ToUpper();
        }
    }
}
