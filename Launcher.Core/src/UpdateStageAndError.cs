/*
 * Defines the update's progress stages and the failure kinds that UpdateRecorder.OutcomeOf turns
 * into outcome strings.
 */
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text.Json;

namespace Launcher.Core;

public enum UpdateStage
{
    Connecting,   // resolving mirrors, fetching + verifying manifest
    Checking,     // hashing local files
    Downloading,  // pulling and installing the delta
    Finishing,    // committing manifest, pruning, flushing local files
    Done,
}

/// <summary>
/// Each value maps in OutcomeOf to its snake_case outcome text; success has no value here and is
/// reported as "ok".
/// </summary>
public enum UpdateError
{
    Offline,      // nobody reachable
    BadManifest,  // every mirror served something unusable
    Download,     // a file could not be fetched or verified
    FileInUse,    // files are locked by a running process
    AccessDenied, // the system refused to let us write there (antivirus, protected folder)
    LocalIo,      // the disk filled up or the device failed
}
