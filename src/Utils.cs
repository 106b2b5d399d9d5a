using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace BeltaTia
{
    internal static class Utils
    {
        internal class IP4Addr
        {
            public string Address;
            public string MACAddress;
        }

        // Reads one value of an INI file as GetPrivateProfileString does: section and key
        // case-insensitive, default_value where the file, the section or the key is missing.
        public static T GetPrivateProfile<T>(string section, string key, T default_value, string ini_file_path)
        {
            if (!File.Exists(ini_file_path))
                return default_value;

            // Lines before the first header belong to no section and never match a non-null
            // section name.
            string current_section = null;
            foreach (string raw_line in File.ReadAllLines(ini_file_path))
            {
                string line = raw_line.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current_section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equal_index = line.IndexOf('=');
                // equal_index > 0 skips lines that have no '=' or an empty key, such as "=x".
                if (equal_index > 0
                    && string.Equals(current_section, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, equal_index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    // The first match wins. The value is trimmed, so "Port = 8080" gives 8080. A
                    // value that does not convert to T throws; it does not fall back to
                    // default_value.
                    return (T)Convert.ChangeType(line.Substring(equal_index + 1).Trim(), typeof(T));
                }
            }
            return default_value;
        }

        // name_prefix: the start of the card's name, case-insensitive ("eth" takes eth0 and Windows' "Ethernet").
        // One entry for each such card of that type that is up and holds an IPv4 address.
        public static List<IP4Addr> GetIPAddress(string name_prefix, NetworkInterfaceType type)
        {
            List<IP4Addr> addresses = new List<IP4Addr>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Cards that are down are skipped even if they still hold an address.
                if (nic.NetworkInterfaceType != type || nic.OperationalStatus != OperationalStatus.Up
                    || !nic.Name.StartsWith(name_prefix, StringComparison.OrdinalIgnoreCase))
                    continue;

                foreach (UnicastIPAddressInformation ip in nic.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        // The MAC is hex digits with no separators, such as 001122AABBCC, which is
                        // the form the tests read from eth0.
                        addresses.Add(new IP4Addr { Address = ip.Address.ToString(), MACAddress = nic.GetPhysicalAddress().ToString() });
                        // Only the first IPv4 address of each card is taken.
                        break;
                    }
                }
            }
            return addresses;
        }
    }
}
