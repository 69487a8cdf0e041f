/*
 * STAND-IN for the hosts the launcher talks to and that can't be had here: the release mirror,
 * and the portal's launcher feed and report endpoints. One HttpListener on this machine:
 *
 *   GET  /stable/manifest.signed       a manifest of every file in the release folder, built and
 *                                      signed with this stand-in's own Ed25519 key on each request
 *   GET  /stable/objects/xx/<sha256>   a file of the release folder (or the launcher) by its hash
 *   GET  /api/launcher.json            the feed file (news and channel status), served as it is
 *   POST /api/hata, /api/performans, /api/indirme
 *                                      each body is logged; the answer is --report-status
 *
 * Flags: --port 8470, --release stubs/release, --feed stubs/feed.json, --key stubs/stub.key,
 * --log stubs/portal.log, --serial 1, --version 1.0.<serial>, --game norvitecmt2.exe,
 * --once a,b (written only when missing), --remove a,b, --launcher <file> (the launcher entry),
 * --report-status 204. The key is made on first start; its public half is written beside it as
 * <key>.pub, in the Base64 form that M2_LAUNCHER_KEYS takes.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Launcher.Core;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;

var options = new Dictionary<string, string>();
for (int i = 0; i + 1 < args.Length; i += 2) options[args[i].TrimStart('-')] = args[i + 1];
string Opt(string name, string fallback) => options.TryGetValue(name, out var v) ? v : fallback;
string[] List(string name) => Opt(name, "").Split(',', StringSplitOptions.RemoveEmptyEntries);

int port = int.Parse(Opt("port", "8470"));
string release = Path.GetFullPath(Opt("release", "stubs/release"));
string feed = Opt("feed", "stubs/feed.json");
string log = Opt("log", "stubs/portal.log");
long serial = long.Parse(Opt("serial", "1"));
string version = Opt("version", "1.0." + serial);
int reportStatus = int.Parse(Opt("report-status", "204"));
string? launcher = options.TryGetValue("launcher", out var l) ? Path.GetFullPath(l) : null;
var key = LoadKey(Opt("key", "stubs/stub.key"));

var listener = new HttpListener();
listener.Prefixes.Add($"http://localhost:{port}/");
listener.Start();
Write($"listening on http://localhost:{port}/ serving {release} as serial {serial}");
while (true)
{
    var context = await listener.GetContextAsync();
    try { Handle(context); }
    catch (Exception e) { Write("error: " + e.Message); context.Response.StatusCode = 500; }
    context.Response.Close();
}

void Handle(HttpListenerContext context)
{
    var request = context.Request;
    var response = context.Response;
    string path = request.Url!.AbsolutePath;
    if (request.HttpMethod == "POST" && path.StartsWith("/api/"))
    {
        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        Write($"report {path} -> {reportStatus}: {reader.ReadToEnd()}");
        response.StatusCode = reportStatus;
        return;
    }
    Write($"{request.HttpMethod} {path}");
    var files = Release();
    byte[]? body = path switch
    {
        "/stable/" + UpdateClient.EnvelopeName => Envelope(files),
        "/api/launcher.json" => File.Exists(feed) ? File.ReadAllBytes(feed) : null,
        _ when path.StartsWith("/stable/objects/") => files.Values.Where(f =>
            "/stable/" + Manifest.ObjectKey(f.Entry.Sha256) == path).Select(f => File.ReadAllBytes(f.Full)).FirstOrDefault(),
        _ => null,
    };
    if (body is null) { response.StatusCode = 404; return; }
    response.ContentLength64 = body.Length;
    response.OutputStream.Write(body);
}

// Every file of the release folder by its path relative to it, and the launcher under its name.
Dictionary<string, (ManifestFile Entry, string Full)> Release()
{
    var once = List("once").ToHashSet();
    var all = Directory.EnumerateFiles(release, "*", SearchOption.AllDirectories)
        .Select(full => (Rel: Path.GetRelativePath(release, full).Replace('\\', '/'), Full: full))
        .ToDictionary(f => f.Rel, f => (Entry(f.Rel, f.Full, once.Contains(f.Rel)), f.Full));
    if (launcher is not null) all["\0launcher"] = (Entry(Path.GetFileName(launcher), launcher, false), launcher);
    return all;
}

ManifestFile Entry(string rel, string full, bool once)
{
    using var stream = File.OpenRead(full);
    return new ManifestFile
    {
        Path = rel, Size = stream.Length, Once = once,
        Sha256 = Convert.ToHexStringLower(SHA256.HashData(stream)),
    };
}

byte[] Envelope(Dictionary<string, (ManifestFile Entry, string Full)> files)
{
    var manifest = new Manifest
    {
        Format = Manifest.SupportedFormat, Product = "norvitecmt2", Serial = serial, Version = version,
        Created = DateTimeOffset.UtcNow, Protocol = 1, GameExe = Opt("game", "norvitecmt2.exe"),
        Files = files.Where(f => f.Key[0] != '\0').Select(f => f.Value.Entry).ToList(),
        Remove = List("remove").ToList(),
        Launcher = files.TryGetValue("\0launcher", out var own) ? own.Entry : null,
    };
    var json = JsonSerializer.SerializeToUtf8Bytes(manifest,
        new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
    var signer = new Ed25519Signer();
    signer.Init(true, key);
    signer.BlockUpdate(json, 0, json.Length);
    return [.. signer.GenerateSignature(), .. json];
}

Ed25519PrivateKeyParameters LoadKey(string file)
{
    if (!File.Exists(file))
        File.WriteAllText(file, Convert.ToBase64String(new Ed25519PrivateKeyParameters(new SecureRandom()).GetEncoded()));
    var privateKey = new Ed25519PrivateKeyParameters(Convert.FromBase64String(File.ReadAllText(file).Trim()));
    File.WriteAllText(file + ".pub", Convert.ToBase64String(privateKey.GeneratePublicKey().GetEncoded()));
    return privateKey;
}

void Write(string line)
{
    line = DateTime.UtcNow.ToString("HH:mm:ss ") + line;
    Console.WriteLine(line);
    File.AppendAllText(log, line + Environment.NewLine);
}
