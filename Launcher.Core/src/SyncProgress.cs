/*
 * Adapts a callback to IProgress<long>, invoked directly on the reporting thread.
 */
namespace Launcher.Core;

/// <summary>An inline <see cref="IProgress{T}"/> that calls back on the reporting thread.</summary>
public sealed class SyncProgress(Action<long> report) : IProgress<long>
{
    public void Report(long value) => report(value);
}
