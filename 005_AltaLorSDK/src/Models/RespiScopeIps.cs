/*
 * Stores one RespiScope device's network setup. Name, SSID and IP are required strings, while
 * subnet, gateway and password are optional and the security mode is an int.
 */
using System;

namespace AltaLor.SDK.Models;

public class RespiScopeIps
{
    public Guid RespiScopeIpId { get; set; }

    public string Ssid { get; set; } = null!;

    public string Ip { get; set; } = null!;

    public string RespiScopeName { get; set; } = null!;

    public string? Subnet { get; set; }

    public string? Gateway { get; set; }

    public int SecurityMode { get; set; }

    public string? Password { get; set; }
}
