/*
 * Wakes one adapter by sending to its own IP address, with a single send to a loopback UDP port
 * the test is listening on. It checks that the packet has the magic-packet layout: six 0xFF bytes
 * followed by sixteen copies of the MAC address.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Obvilix.Console.Common;
using Obvilix.Core;
using Xunit;

namespace Obvilix.Tests.WakeOnLan
{
    public class WolHelperTests
    {
        [Fact]
        public void WakeupSendsTheMagicPacketToTheTargetAddress()
        {
            // Port 0 picks a free port; the adapter's IP is loopback, so the packet reaches this
            // listener.
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Five seconds, so Receive throws instead of waiting forever if no packet was
                // sent.
                listener.Client.ReceiveTimeout = 5000;
                int port = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
                var target = new IpAdapter { MACAddress = new MACAddress("00:11:22:AA:BB:CC"), IPAddress = IPAddress.Loopback, IPMask = IPAddress.Parse("255.0.0.0") };
                // Only the send-to-target-IP technique, one send, the listener's port and no extra
                // addresses, so exactly one packet is expected.
                var config = new SWolConfig { m_WolTechniquesToUse = EWolTechnique.SendToTargetIP, m_WolResends = 1, m_WolPorts = new[] { port }, m_WolIps = new int[0] };

                Assert.Equal(WolActionFailureCode.no_failure, WolHelper.WakeupWorkstation(new List<IpAdapter> { target }, config, null));

                IPEndPoint from = null;
                byte[] packet = listener.Receive(ref from);
                byte[] mac = { 0x00, 0x11, 0x22, 0xAA, 0xBB, 0xCC };
                // 102 = 6 header bytes + 16 × 6 MAC bytes.
                Assert.Equal(102, packet.Length);
                Assert.All(packet.Take(6), b => Assert.Equal(0xFF, b));
                // Copy i starts at byte i × 6; for example, copy 1 occupies bytes 6 to 11.
                for (int i = 1; i <= 16; ++i)
                    Assert.Equal(mac, packet.Skip(i * 6).Take(6).ToArray());
            }
        }
    }
}
