/*
 * Produces a comma-separated list of IPv4 addresses and ranges covering the public ranges minus
 * the given exceptions. Addresses are handled as big-endian uint values so that ordering and ±1
 * arithmetic work. Each public range is split around any exception inside it, and non-IPv4
 * exceptions are dropped.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace TeldaRex.Core.Engine;

/// <summary>
/// Диапазоны REMOTE ADDRESS для blockBehavior.blockIPs: публичные IPv4, кроме выбранных исключений.
/// </summary>
public static class Ipv4BlockRanges
{
    /// <summary>Публичные unicast-диапазоны IPv4 без частных сетей, loopback и link-local: 6 диапазонов.</summary>
    private static readonly (string Start, string End)[] PublicRanges =
    {
        ("1.0.0.0", "9.255.255.255"),
        ("11.0.0.0", "126.255.255.255"),
        ("128.0.0.0", "169.253.255.255"),
        ("169.255.0.0", "172.15.255.255"),
        ("172.32.0.0", "192.167.255.255"),
        ("192.169.0.0", "223.255.255.255"),
    };

    public static string Build(IEnumerable<IPAddress> exceptions)
    {
        // Ascending order matters because the cursor walk below only moves forward.
        var removed = exceptions
            .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
            .Select(Number).Distinct().Order().ToArray();
        var ranges = new List<string>();
        foreach (var (start, end) in PublicRanges.Select(r => (Number(IPAddress.Parse(r.Start)), Number(IPAddress.Parse(r.End)))))
        {
            uint cursor = start;
            foreach (var ip in removed.Where(ip => ip >= start && ip <= end))
            {
                if (ip > cursor) ranges.Add(Range(cursor, ip - 1));
                cursor = ip + 1;
            }
            if (cursor <= end) ranges.Add(Range(cursor, end));
        }
        return string.Join(',', ranges);
    }

    private static uint Number(IPAddress ip) => BinaryPrimitives.ReadUInt32BigEndian(ip.GetAddressBytes());
    private static string Address(uint value) =>
        $"{value >> 24}.{(value >> 16) & 255}.{(value >> 8) & 255}.{value & 255}";
    /// <summary>
    /// A one-address range is written without a dash.
    /// </summary>
    private static string Range(uint start, uint end) =>
        start == end ? Address(start) : $"{Address(start)}-{Address(end)}";
}
