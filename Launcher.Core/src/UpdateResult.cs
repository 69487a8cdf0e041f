namespace Launcher.Core;

/// <summary>What <see cref="Updater.RunAsync"/> did, for the UI's done line.</summary>
/// <param name="Downloaded">Files that were (re)downloaded this run.</param>
/// <param name="Removed">Stale files that were deleted this run.</param>
public sealed record UpdateResult(Manifest Manifest, int Downloaded, int Removed,
    ManifestFile? LauncherUpdate);
