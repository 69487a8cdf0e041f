using System.Text.Json;
using System.Text.Json.Serialization;

namespace Launcher.Core;

// Source-generated JSON context.
[JsonSourceGenerationOptions(
    PropertyNamingPolicy      = JsonKnownNamingPolicy.CamelCase,
    WriteIndented             = true,
    DefaultIgnoreCondition    = JsonIgnoreCondition.WhenWritingNull,
    UnmappedMemberHandling    = JsonUnmappedMemberHandling.Skip)]
[JsonSerializable(typeof(Manifest))]
[JsonSerializable(typeof(LauncherState))]
[JsonSerializable(typeof(LocalIndex.Data))]
[JsonSerializable(typeof(LauncherFeed))]
[JsonSerializable(typeof(ErrorReportState))]
[JsonSerializable(typeof(PerfFile))]
[JsonSerializable(typeof(PerfReportState))]
[JsonSerializable(typeof(ReportQueueData))]
internal sealed partial class CoreJson : JsonSerializerContext;
