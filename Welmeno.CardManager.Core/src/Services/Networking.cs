/*
 * Tests whether two IPv4 addresses share a subnet given a prefix length, by turning the prefix
 * into a dotted mask and comparing the masked addresses.
 */
using System;
using System.Net;

namespace Welmeno.CardManager.Services
{
    internal static class Networking
    {
        private static Boolean InSameSubnet(String firstIP, String subNet, String secondIP)
        {
            var subNetParts = ConvertIPToUint(subNet);

            var ip1Parts = ConvertIPToUint(firstIP);
            var ip2Parts = ConvertIPToUint(secondIP);

            var subIP1 = ip1Parts & subNetParts;
            var subIP2 = ip2Parts & subNetParts;

            return subIP1 == subIP2;
        }

        private static UInt32 ConvertIPToUint(String ipAddress)
        {
            byte[] bytes = IPAddress.Parse(ipAddress).GetAddressBytes();
            // Packs the first octet into the lowest byte; the mask and both addresses use the same
            // conversion, so the AND comparison stays consistent.
            return ((UInt32)bytes[3] << 24) + ((UInt32)bytes[2] << 16) + ((UInt32)bytes[1] << 8) + bytes[0];
        }

        internal static Boolean InSameSubnet(String firstIP, Int32 subNet, String secondIP)
        {
            var ip = new IPAddress(Convert.ToUInt32(new string('1', subNet).PadRight(32, '0'), fromBase: 2));
            var array = ip.ToString().Split('.');

            Array.Reverse(array);

            var ipString = String.Join(".", array);

            return InSameSubnet(firstIP, ipString, secondIP);
        }
    }
}
