// Stand-in for the device locator library (AltaLor.AslLocator): finds a device's IP address from
// its MAC address in this machine's neighbour (ARP) table, /proc/net/arp on Linux and the output
// of "arp -a" elsewhere. It sends nothing on the network, so only neighbours already known are found.
using System.Diagnostics;
using System.Net;

namespace AltaLor.AslLocator
{
    public interface IAslLocatorMain
    {
        Task<IPAddress?> FindIpAddressByMacAddress(string macAddress);
    }

    public class AslLocatorMain : IAslLocatorMain
    {
        private const string LinuxNeighbourTable = "/proc/net/arp";

        /// <summary>
        /// The address the table gives for the MAC (any of "AA-BB-..", "aa:bb:.." or "AABB.."), or null.
        /// </summary>
        public async Task<IPAddress?> FindIpAddressByMacAddress(string macAddress)
        {
            string mac = HexDigits(macAddress);
            if (mac.Length != 12)
                return null;

            foreach (string line in (await ReadNeighbourTable()).Split('\n'))
            {
                string[] fields = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Any(f => f.Length == 17 && HexDigits(f) == mac) && IPAddress.TryParse(fields[0], out IPAddress? ip))
                    return ip;
            }
            return null;
        }

        private static async Task<string> ReadNeighbourTable()
        {
            if (File.Exists(LinuxNeighbourTable))
                return await File.ReadAllTextAsync(LinuxNeighbourTable);

            using Process arp = Process.Start(new ProcessStartInfo("arp", "-a") { RedirectStandardOutput = true, UseShellExecute = false })!;
            string table = await arp.StandardOutput.ReadToEndAsync();
            await arp.WaitForExitAsync();
            return table;
        }

        private static string HexDigits(string text)
        {
            return new string(text.Where(Uri.IsHexDigit).Select(char.ToUpperInvariant).ToArray());
        }
    }
}
