/*
 * The tests' own mirror and portal on a free localhost port: a release held in memory, signed per
 * request with the server's Ed25519 key, its objects by hash, a feed, and report POSTs recorded
 * and answered with ReportStatus.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Launcher.App;
using Launcher.Core;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;

namespace Launcher.Tests;

/// <summary>
/// Close in Dispose makes GetContextAsync throw, which ends ServeAsync.
/// </summary>
public sealed class TestServer : IDisposable
{
    readonly HttpListener listener = new();

    public TestServer()
    {
        // Port 0 makes the OS pick a free port. The probe is then released so the HttpListener can
        // bind the same number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://localhost:{port}/";
        // The Key initializer has already run, so PublicKey is the first key's half; assigning Key
        // later signs with a key the launcher does not trust.
        PublicKey = Key.GeneratePublicKey().GetEncoded();
        listener.Prefixes.Add(Url);
        listener.Start();
        // The loop reads the properties on every request, so tests change them between runs
        // without restarting the server.
        _ = Task.Run(ServeAsync);
    }

    public string Url { get; }
    public Uri Mirror => new(Url + "stable/");
    public Ed25519PrivateKeyParameters Key { get; set; } = NewKey();
    /// <summary>The key the launcher trusts: the first signing key's public half.</summary>
    public byte[] PublicKey { get; }
    /// <summary>
    /// Release content by relative path; Once marks paths, Remove lists paths to delete, and
    /// Launcher is the launcher's own entry.
    /// </summary>
    public Dictionary<string, byte[]> Files { get; } = new();
    public HashSet<string> Once { get; } = new();
    public List<string> Remove { get; } = new();
    public byte[]? Launcher { get; set; }
    public long Serial { get; set; } = 1;
    public string GameExe { get; set; } = "norvitecmt2.exe";
    public bool Corrupt { get; set; }
    public string Feed { get; set; } = "{\"news\":[{\"title\":\"Winter event\",\"url\":\"https://game-portal.example/haberler/1\"}],\"status\":{\"online\":true}}";
    public int ReportStatus { get; set; } = 204;
    public ConcurrentQueue<(string Path, string Body)> Reports { get; } = new();
    /// <summary>
    /// Incremented with Interlocked because the serving loop runs on another thread; tests compare
    /// it before and after a run to prove no object was fetched.
    /// </summary>
    public int ObjectRequests;

    public static Ed25519PrivateKeyParameters NewKey() => new(new SecureRandom());

    async Task ServeAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            // After Close, GetContextAsync throws, and the loop returns.
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            var request = context.Request;
            var response = context.Response;
            string path = request.Url!.AbsolutePath;
            // Every POST is recorded and answered with ReportStatus, whatever its path.
            if (request.HttpMethod == "POST")
            {
                using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
                Reports.Enqueue((path, reader.ReadToEnd()));
                response.StatusCode = ReportStatus;
                response.Close();
                continue;
            }
            byte[]? body = null;
            if (path == "/stable/" + UpdateClient.EnvelopeName) body = Envelope();
            else if (path == "/api/launcher.json") body = Encoding.UTF8.GetBytes(Feed);
            else if (path.StartsWith("/stable/objects/"))
            {
                Interlocked.Increment(ref ObjectRequests);
                // Objects are found by hash across Files and Launcher. When Launcher is null, an
                // empty array is appended, which matches only the key of empty content.
                body = Files.Values.Append(Launcher ?? []).FirstOrDefault(b => "/stable/" + Manifest.ObjectKey(Sha(b)) == path);
                // Reversing the bytes keeps the length but breaks the hash for content that is not
                // a palindrome, for example "game" becomes "emag".
                if (body is not null && Corrupt) body = body.Reverse().ToArray();
            }
            if (body is null) response.StatusCode = 404;
            else response.OutputStream.Write(body);
            response.Close();
        }
    }

    static string Sha(byte[] bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes));

    static ManifestFile Entry(string path, byte[] bytes, bool once = false) =>
        new() { Path = path, Size = bytes.Length, Sha256 = Sha(bytes), Once = once };

    /// <summary>
    /// Rebuilt on every request from the current properties; Serial 7 gives version "1.0.7", and
    /// the launcher's entry has the path "Launcher".
    /// </summary>
    byte[] Envelope()
    {
        var manifest = new Manifest
        {
            Format = Manifest.SupportedFormat, Product = Branding.Product, Serial = Serial, Version = "1.0." + Serial,
            Created = DateTimeOffset.UtcNow, Protocol = 1, GameExe = GameExe,
            Files = Files.Select(f => Entry(f.Key, f.Value, Once.Contains(f.Key))).ToList(),
            Remove = Remove.ToList(),
            Launcher = Launcher is null ? null : Entry("Launcher", Launcher),
        };
        // The signature covers exactly these camelCase JSON bytes; the envelope is the 64-byte
        // Ed25519 signature followed by the JSON.
        var json = JsonSerializer.SerializeToUtf8Bytes(manifest,
            new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
        var signer = new Ed25519Signer();
        signer.Init(true, Key);
        signer.BlockUpdate(json, 0, json.Length);
        return [.. signer.GenerateSignature(), .. json];
    }

    public void Dispose() => listener.Close();
}
