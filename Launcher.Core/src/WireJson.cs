using System.Text.Json.Serialization;

namespace Launcher.Core;

// Source-generated JSON context for what is sent to the portal: compact, camelCase.
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(UpdateSummary))]
internal sealed partial class WireJson : JsonSerializerContext;
