/*
 * Checks Ipv4BlockRanges.Build, which lists IPv4 ranges as comma-separated start-end pairs and
 * carves the given exception addresses out of them.
 */
using System.Net;
using TeldaRex.Core.Engine;

namespace TeldaRex.Tests;

public class Ipv4BlockRangesTests
{
    private const string Tail = "11.0.0.0-126.255.255.255,128.0.0.0-169.253.255.255,169.255.0.0-172.15.255.255,172.32.0.0-192.167.255.255,192.169.0.0-223.255.255.255";

    private static string Build(params string[] exceptions) => Ipv4BlockRanges.Build(exceptions.Select(IPAddress.Parse));

    [Fact]
    public void ExceptionSplitsItsRange()
    {
        Assert.Equal("1.0.0.0-8.8.8.7,8.8.8.9-9.255.255.255," + Tail, Build("8.8.8.8"));
    }

    [Fact]
    public void ExceptionsAtEdgesIPv6AndRepeats()
    {
        // An exception at a range edge shrinks that range, and IPv6 addresses and repeated
        // addresses are ignored.
        Assert.Equal("1.0.0.1-9.255.255.254," + Tail, Build("1.0.0.0", "9.255.255.255"));
        Assert.Equal(Build("8.8.8.8"), Build("8.8.8.8", "::1", "8.8.8.8"));
    }
}
