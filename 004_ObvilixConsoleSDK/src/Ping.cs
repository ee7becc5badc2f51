/*
 * Pings hosts through WMI's Win32_PingStatus class instead of opening raw sockets. PingHost
 * queries one address and reports success or failure in a PingResp. GetOrderedAddressesByPinging
 * sends one combined query for many addresses and returns only the ones that answered, fastest
 * first. Serialize and checksum are standalone static helpers for building an ICMP echo packet by
 * hand. Neither WMI method is called by the packet helpers.
 */
namespace Obvilix.Console.SDK
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Management;
    using System.Collections.Generic;
    using System.Text;
    using Obvilix.Console.Common;

    /// <summary>
    /// A structure used to return the results of WMI Win32_PingStatus queries
    /// </summary>
    [Serializable]
    public struct PingResp
    {
        /// <summary>
        /// An enum used by PingResp.eError to indicate specifics about a ping failure
        /// </summary>
        public enum PingError
        {
            /// <summary>
            /// Zero is the default, so a freshly constructed PingResp reads as invalid until
            /// PingHost replaces it with success or failed.
            /// </summary>
            invalid = 0,
            failed,
            success,
            hostNotFound,
            errorCreatingPacket,
            socketSendError,
            hostNotResponding,
            timeout,
            failedForAll
        };

        /// <summary>
        /// Indicates whether the ping was a success or failure, and if failure why
        /// </summary>
        public PingError eError;
        
        /// <summary>
        /// The time it took for the ping response to arrive
        /// </summary>
        public uint delayMs;
        
        /// <summary>
        /// The ip address of the host pinged
        /// </summary>
        public IPAddress destIP;

        public override string ToString()
        {
            // Produces text such as "PingResult: success, time: 12"; delayMs stays 0 when the ping
            // failed.
            return "PingResult: " + eError.ToString() + ", time: " + delayMs.ToString();
        }
    }


    /// <summary>
    /// a little structure containing the data of a protocol packet
    /// </summary>
    public class IcmpPacket
    {
        public byte Type;
        public byte SubCode;
        public ushort CheckSum;
        public ushort Identifier;
        public ushort SequenceNumber;
        public byte[] Data;
    }

    public class Ping
    {
        private const int SOCKET_ERROR = -1;
        private const int ICMP_ECHO = 8;

        /// <summary>
        /// Sends a single ping to the specified address.
        /// Do not do more than 1 per second or you will appear to be spamming the network.
        /// </summary>
        /// <param name="host"></param>
        /// <returns>A PingResp struct indicating the time it took to ping the machine, or a failure code.</returns>
        public PingResp PingHost(string host)
        {
            PingResp ret;
            ret = new PingResp();

            ret.eError = PingResp.PingError.invalid;
            ret.delayMs = (uint)0;

            m_tracer.Trace("Entering PingHost");

            try
            {
                // The host is escaped before it is placed inside the single-quoted WQL literal, so
                // a quote in the name cannot end the literal early.
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher(new ObjectQuery(string.Format("SELECT * FROM Win32_PingStatus WHERE address = '{0}'", EscapeWqlString(host)))))
                {
                    mos.Options.Rewindable = false;
                    m_tracer.Trace("about to call: ManagementObjectCollection moc = mos.Get();");
                    ManagementObjectCollection moc = mos.Get();
                    m_tracer.Trace("about to call: moe = moc.GetEnumerator()");
                    ManagementObjectCollection.ManagementObjectEnumerator moe = moc.GetEnumerator();
                    m_tracer.Trace("about to call: moe.MoveNext()");
                    moe.MoveNext();

                    using (ManagementObject mbo = (ManagementObject)(moe.Current))
                    {
                        // A null StatusCode is treated as 1, so a missing value takes the failure
                        // branch rather than throwing on the unboxing cast.
                        uint pingStatusCode = (uint)(mbo["StatusCode"] ?? (uint)1);
                        m_tracer.Trace("pingStatusCode = " + pingStatusCode.ToString());
                        if (pingStatusCode == 0)
                        {
                            ret.eError = PingResp.PingError.success;
                            ret.delayMs = (uint)mbo["ResponseTime"];
                            IPAddress addr = null;
                            ret.destIP = addr;
                            // destIP is set to null first, so it stays null if ProtocolAddress is
                            // not a parsable address, while the ping is still reported as a
                            // success.
                            if (IPAddress.TryParse((string)mbo["ProtocolAddress"], out addr))
                                ret.destIP = addr;
                        }
                        else
                            ret.eError = PingResp.PingError.failed;
                    }
                }
            }
            catch (InvalidCastException ex)
            {
                // Bad casts of the returned WMI properties land here and are logged by message
                // only. Any other exception is caught below. Both cases report failed instead of
                // propagating.
                m_tracer.Trace("Got InvalidCastException in PingHost. Exception Message: " + ex.Message);
                ret.eError = PingResp.PingError.failed;
            }
            catch (Exception ex)
            {
                m_tracer.Trace("Got Exception in PingHost", ex);
                ret.eError = PingResp.PingError.failed;
            }

            return ret;
        }

        private static string EscapeWqlString(string value)
        {
            if (value == null)
                return null;
            // Backslashes are doubled before quotes are escaped; reversing the order would double
            // the backslash just added before each quote. Example: O'Neil\ becomes O\'Neil\\. A
            // null input returns null, which string.Format renders as an empty literal.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        #region GetOrderedAddressesByPinging
        private static int CompareAddressResponseTimePairs(
            KeyValuePair<string, uint> x,
            KeyValuePair<string, uint> y)
        {
            // Orders pairs by response time ascending, so the smallest ping time sorts first.
            return x.Value.CompareTo(y.Value);
        }

        public List<string> GetOrderedAddressesByPinging(List<string> addressList)
        {
            List<KeyValuePair<string, uint>> addressResponseTimes = new List<KeyValuePair<string, uint>>();

            // Use WMI (with appropriate filters) to ping all of the filtered addresses at the same time.
            // Parse the results and populate the 'addressResponseTimes' list with KeyValuePairs mapping
            // addresses to their response times (in ms).

            Tracing tracer = new Tracing("CoreConsole", "CoreLoadin");

            // An empty list skips the query entirely and falls through to return an empty result.
            if (addressList.Count > 0)
            {
                // Construct the WMI query string.
                StringBuilder wmiQuery = new StringBuilder("SELECT * FROM Win32_PingStatus WHERE ");
                bool firstWhere = true;
                foreach (string addr in addressList)
                {
                    if (firstWhere)
                    {
                        firstWhere = false;
                        // Every address becomes an equality test on the same WMI query, so one
                        // round trip pings the whole list at once.
                        wmiQuery.AppendFormat("address = '{0}'", EscapeWqlString(addr));
                    }
                    else
                    {
                        wmiQuery.AppendFormat("OR address = '{0}'", EscapeWqlString(addr));
                    }
                }

                // Do the query.
                tracer.Trace(string.Format("Trying to get best ping time between {0} machines ({1})",
                        addressList.Count,
                        wmiQuery.ToString()));

                try
                {
                    ObjectQuery objectQuery = new ObjectQuery(wmiQuery.ToString());
                    ManagementObjectCollection objectCollection = null;
                    using (ManagementObjectSearcher objectSearch = new ManagementObjectSearcher(objectQuery))
                    {
                        objectSearch.Options.Rewindable = false;
                        objectCollection = objectSearch.Get();
                    }

                    // Extract any responses we got after pinging.
                    if (objectCollection != null)
                    {
                        foreach (ManagementObject obj in objectCollection)
                        {
                            // Each result object is read in its own try, so a single object with a
                            // missing or mistyped property is skipped without losing the other
                            // responses.
                            try
                            {
                                uint returnValue = (uint)obj["StatusCode"];
                                // Only hosts with StatusCode 0 are kept. Unreachable hosts never
                                // appear in the returned list, so it can be shorter than the
                                // input.
                                if (returnValue == 0)
                                {
                                    string address = (string)obj["Address"];
                                    uint responseTime = (uint)obj["ResponseTime"];
                                    addressResponseTimes.Add(new KeyValuePair<string, uint>(address, responseTime));
                                    tracer.Trace(string.Format("Added ping response for address '{0}' = {1} ms",
                                        address,
                                        responseTime));
                                }
                            }
                            catch (Exception)
                            { }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure of the whole query is only traced, and the method still returns
                    // the, possibly empty, list collected so far.
                    tracer.Trace(string.Format("Error trying to GetOrderedAddressesByPinging: {0}",
                        ex.Message));
                }
            }
            else
            {
                tracer.Trace("Can't GetOrderedAddressesByPinging because I was passed 0 machines to choose from.");
            }

            // Sort the list by ping response time.
            Comparison<KeyValuePair<string, uint>> comparePingTimes =
                new Comparison<KeyValuePair<string, uint>>(CompareAddressResponseTimePairs);
            // List.Sort is not stable, so addresses with equal response times may come back in any
            // order relative to each other.
            addressResponseTimes.Sort(comparePingTimes);

            // Extract the results from the addressResponseTimes, and return them.
            List<string> addressesByBestPingTime = new List<string>(addressResponseTimes.Count);
            foreach (KeyValuePair<string, uint> responseTimePair in addressResponseTimes)
            {
                addressesByBestPingTime.Add(responseTimePair.Key);
            }
            return addressesByBestPingTime;
        }
        #endregion

        /// <summary>
        /// Writes the 8-byte header (type, code, checksum, identifier and sequence) followed by
        /// PingData bytes of packet.Data into Buffer. Returns the byte count, or -1 when it differs
        /// from PacketSize. Example: with 32 data bytes and PacketSize 40, it returns 40.
        /// BitConverter writes the 16-bit fields in the running machine's byte order.
        /// </summary>
        public static int Serialize(IcmpPacket packet, byte[] Buffer, int PacketSize, int PingData)
        {
            int cnt = 0;
            byte[] b_type = new byte[1] { packet.Type };
            byte[] b_code = new byte[1] { packet.SubCode };
            byte[] b_cksum = BitConverter.GetBytes(packet.CheckSum);
            byte[] b_id = BitConverter.GetBytes(packet.Identifier);
            byte[] b_seq = BitConverter.GetBytes(packet.SequenceNumber);

            Array.Copy(b_type, 0, Buffer, cnt, b_type.Length);
            cnt += b_type.Length;
            Array.Copy(b_code, 0, Buffer, cnt, b_code.Length);
            cnt += b_code.Length;
            Array.Copy(b_cksum, 0, Buffer, cnt, b_cksum.Length);
            cnt += b_cksum.Length;
            Array.Copy(b_id, 0, Buffer, cnt, b_id.Length);
            cnt += b_id.Length;
            Array.Copy(b_seq, 0, Buffer, cnt, b_seq.Length);
            cnt += b_seq.Length;
            // Buffer must hold at least 8 + PingData bytes and packet.Data at least PingData
            // bytes, otherwise Array.Copy throws.
            Array.Copy(packet.Data, 0, Buffer, cnt, PingData);
            cnt += PingData;

            if (cnt != PacketSize)
                return -1;

            return cnt;
        }

        /// <summary>
        /// Adds the first size 16-bit words, folds the carries back into the low 16 bits, and
        /// returns the one's complement.
        /// </summary>
        public static ushort checksum(ushort[] buffer, int size)
        {
            int cksum = 0;
            int j = 0;

            while (size > 0)
            {
                cksum += Convert.ToInt32(buffer[j]);
                j++;
                size--;
            }

            // Two folds absorb the carries. Example: a sum of 0x1FFFE gives 0x1 + 0xFFFE = 0xFFFF,
            // the second fold adds 0, and the complement returns 0x0000.
            cksum = (cksum >> 16) + (cksum & 0xffff);
            cksum += (cksum >> 16);
            return (ushort)(~cksum);
        }

        /// <summary>
        /// Each Ping instance owns its tracer, which PingHost uses. GetOrderedAddressesByPinging
        /// creates and uses its own local tracer instead.
        /// </summary>
        private Tracing m_tracer = new Tracing("CoreConsole", "Ping");
    }
}
