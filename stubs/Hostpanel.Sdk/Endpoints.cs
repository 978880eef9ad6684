// Stand-in for the host panel's plugin SDK: the requests the host routes to a plugin, and its replies.
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;

namespace Hostpanel.Sdk.Plugins.Endpoints;

public interface IPluginEndpoints
{
    Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct);
}

/// <summary>One request the host routed to the plugin: its area, the raw request body and the host's capabilities.</summary>
public sealed record PluginCall(PluginArea Area, ReadOnlyMemory<byte> Body, IPluginHostApi Host);

/// <summary>What the host sends back for a call: the status, the body and its content type.</summary>
public sealed record PluginReply(int Status, byte[] Body, string ContentType)
{
    public static PluginReply Problem(int status, string code, string? detail)
        => new(status, JsonSerializer.SerializeToUtf8Bytes(new { status, code, detail }), "application/problem+json");

    public static PluginReply Raw(int status, byte[] body, string contentType) => new(status, body, contentType);
}
