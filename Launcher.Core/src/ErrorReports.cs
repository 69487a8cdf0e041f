/*
 * Finds unsent error artifacts in a client directory and turns each one into a JSON report.
 * Collect reads syserr.txt through ReadHead and Decode, and summarizes recent dumps through
 * ReadMinidump and MinidumpInfo.ToString. It checks every fingerprint against the given
 * ErrorReportState and caps the result at MaxPerStart. ToJson then serializes one Report, bounding
 * each string with Cut. Collect only reads the state: a report keeps coming back until its Key is
 * passed to ErrorReportState.Remember.
 */
using System.Buffers.Binary;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;

namespace Launcher.Core;

/// <summary>Client error forensics. The game leaves a syserr.txt and crash dumps in its directory, and the launcher reports new ones to the server.
/// Two artifact streams, one report type: <c>syserr.txt</c> and <c>logs/*.dmp</c>. Both get fingerprinted (sha256 of the content for syserr.txt; name+size for the dumps) and deduplicated against <c>ErrorReportState.Sent</c>.</summary>
public static class ErrorReports
{
    /// <summary>Per-launch rate limit. A crash loop must not hammer our server; what is left over waits for a later launch.</summary>
    public const int MaxPerStart = 3;

    /// <summary>Cap for the text field; bounds read time, memory and bandwidth on this client.</summary>
    public const int MaxText = 16 * 1024;

    internal const int MaxRemembered = 64;
    private const long MaxDumpBytes = 512L * 1024 * 1024;

    /// <summary>syserr.txt content up to the cap; the head of the file is kept.</summary>
    static byte[] ReadHead(string path, int max)
    {
        // The share flags let the file open while the game still holds it for writing. The loop
        // below stops at end of file, so a file that shrank after open yields fewer bytes.
        using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
        var buf = new byte[(int)Math.Min(max, fs.Length)];
        var n = 0;
        while (n < buf.Length)
        {
            var r = fs.Read(buf, n, buf.Length - n);
            if (r == 0) break;
            n += r;
        }

        // A cap that cuts a UTF-8 sequence in half would make the text undecodable as UTF-8. Pull any trailing partial
        // codepoint back outside the window so the transmitted body is unambiguous UTF-8 and its hash stays stable.
        var i = n;
        // up counts trailing continuation bytes (10xxxxxx), at most three. Example: a buffer
        // ending in a three-byte lead (1110xxxx) plus one continuation gives up = 1 and need = 2,
        // so i drops by 2. A complete sequence has up == need and is kept. The trim also runs when
        // the whole file fit.
        var up = 0;
        while (up < 3 && i - up - 1 >= 0 && (buf[i - up - 1] & 0b1100_0000) == 0b1000_0000) up++;
        if (i - up - 1 >= 0 && buf[i - up - 1] >= 0b1100_0000)
        {
            var b = buf[i - up - 1];
            var need = b >= 0b1111_0000 ? 3 : b >= 0b1110_0000 ? 2 : 1;
            if (up < need) i -= up + 1;
        }

        return i == buf.Length ? buf : buf[..i];
    }

    /// <summary>Truncate to at most <paramref name="max"/> UTF-16 units without splitting a surrogate pair, so the JSON writer never sees a lone high surrogate at the cut.</summary>
    public static string Cut(string s, int max)
    {
        if (s.Length <= max) return s;
        // max must be at least 1 whenever s is longer, because s[max - 1] is read. Example: max =
        // 4 with "abc" plus a surrogate pair returns "abc".
        var end = char.IsHighSurrogate(s[max - 1]) ? max - 1 : max;
        return s[..end];
    }

    static string Decode(byte[] bytes)
    {
        // The second argument makes invalid bytes throw, so any bad sequence sends the whole
        // buffer to Latin-1. Latin-1 maps every byte to one char, so a string always comes back.
        try { return new System.Text.UTF8Encoding(false, true).GetString(bytes); }
        catch (System.Text.DecoderFallbackException) { return System.Text.Encoding.Latin1.GetString(bytes); }
    }

    public sealed record MinidumpInfo(
        /// <summary>Exception code: the crash family (0xC0000005 access violation, 0xC0000409 stack corruption, 0xE06D7363 uncaught C++ exception, ...).</summary>
        uint Code,
        /// <summary>Faulting address: where in memory it died.</summary>
        ulong Address,
        /// <summary><b>null</b> if the address is in no listed module.</summary>
        string? Module,
        ulong Offset)
    {
        /// <summary>
        /// Example: Module "game.exe" and Offset 0x1a2b give "code=0xC0000005 at game.exe+0x1a2b".
        /// Without a module, the raw address is printed and Offset is ignored.
        /// </summary>
        public override string ToString() =>
            Module == null
                ? $"code=0x{Code:X8} at 0x{Address:x}"
                : $"code=0x{Code:X8} at {Module}+0x{Offset:x}";
    }

    /// <summary>Walks the minidump directory for the exception stream (type 6) and, when present, the module list (4); every offset is bounds-checked against the stream because the file may be crafted, and crafted input must not make it throw.</summary>
    public static MinidumpInfo? ReadMinidump(Stream s)
    {
        // leaveOpen leaves disposal to the caller. The stream must be seekable, since Length and
        // Position are used.
        var r = new BinaryReader(s, System.Text.Encoding.Unicode, leaveOpen: true);
        long len = s.Length;
        if (len < 32) return null;
        s.Position = 0;
        if (r.ReadUInt32() != 0x504D444D) return null; // "MDMP" (0x504d444d read as a little-endian uint32, even on big-endian hosts)
        r.ReadUInt32(); // Version
        uint streams = r.ReadUInt32();
        uint dir = r.ReadUInt32();
        // Requires the whole directory, 12 bytes per entry, to lie inside the file. The ulong
        // arithmetic cannot overflow here.
        if (streams == 0 || streams > 64 || dir + (ulong)streams * 12 > (ulong)len) return null;
        long excRva = -1, modRva = -1;
        uint excSize = 0, modSize = 0;
        for (int i = 0; i < streams; i++)
        {
            s.Position = dir + i * 12L;
            uint type = r.ReadUInt32();
            uint size = r.ReadUInt32();
            uint rva = r.ReadUInt32();
            if ((ulong)rva + size > (ulong)len) continue; // skip out-of-range entries without an early return: a later, valid exception/module stream must still be found
            if (type == 6) { excRva = rva; excSize = size; }
            else if (type == 4) { modRva = rva; modSize = size; }
        }

        // MINIDUMP_EXCEPTION_STREAM: ThreadId, 4 bytes padding, MINIDUMP_EXCEPTION (code u32, flags u32, record u64, address u64, ...).
        if (excRva < 0 || excSize < 32) return null;
        // excSize >= 32 keeps the reads at offsets 8 to 31 inside the stream, and the directory
        // loop already placed the stream inside the file.
        s.Position = excRva + 8;
        uint code = r.ReadUInt32();
        r.ReadUInt32(); // flags
        r.ReadUInt64(); // exception record
        ulong address = r.ReadUInt64();

        // MINIDUMP_MODULE_LIST: count u32, entries of 108 bytes: 8 base, 4 size, 4 checksum, 4 timestamp, 4 name rva, then version and debug records.
        if (modRva >= 0 && modSize >= 4)
        {
            s.Position = modRva;
            uint cnt = r.ReadUInt32();
            // Checking cnt <= 1024 first keeps cnt * 108 from overflowing, and the size test keeps
            // every entry inside the stream. Example: cnt = 2 needs modSize >= 220.
            if (cnt <= 1024 && 4UL + cnt * 108 <= modSize)
                for (int i = 0; i < cnt; i++)
                {
                    s.Position = modRva + 4 + i * 108L;
                    ulong baseAddr = r.ReadUInt64();
                    uint size = r.ReadUInt32();
                    r.ReadUInt32(); r.ReadUInt32(); // checksum, timestamp
                    uint nameRva = r.ReadUInt32();
                    if (address < baseAddr || address >= baseAddr + size) continue;
                    string? name = null;
                    if (nameRva + 4UL <= (ulong)len)
                    {
                        s.Position = nameRva;
                        // The length prefix counts bytes of UTF-16 text. If the name fails a
                        // bounds check, the matching module is still returned, under the
                        // placeholder "module".
                        uint nlen = r.ReadUInt32();
                        if (nlen <= 1024 && nameRva + 4UL + nlen <= (ulong)len)
                            name = System.Text.Encoding.Unicode.GetString(r.ReadBytes((int)nlen));
                    }

                    // Backslashes become slashes so GetFileName strips directories on any host.
                    var module = name == null ? "module" : Path.GetFileName(name.Replace('\\', '/'));
                    return new MinidumpInfo(code, address, module, address - baseAddr);
                }
        }

        return new MinidumpInfo(code, address, null, 0);
    }

    public sealed record Report(string Kind, string Text, string? Dump, string Key);

    /// <summary>kind = <c>syserr</c> or <c>crash</c>; <c>dump</c> holds the minidump summary line.</summary>
    public static List<Report> Collect(string root, ErrorReportState sent)
    {
        var reports = new List<Report>();

        // syserr.txt: up to 16 KB from the head of the file, keyed by its sha256, so every changed version is reported once.
        var syserr = Path.Combine(root, "syserr.txt");
        try
        {
            var info = new FileInfo(syserr);
            if (info.Exists && info.Length > 0)
            {
                // ReadHead clamps again to the length seen at open, in case the file shrank since
                // FileInfo read it.
                var bytes = ReadHead(syserr, (int)Math.Min(info.Length, MaxText));
                // Only the head is hashed, so a file that just keeps growing past 16 KB keeps its
                // key and is not reported again.
                var key = "syserr:" + Convert.ToHexString(SHA256.HashData(bytes));
                if (!sent.Has(key)) reports.Add(new Report("syserr", Decode(bytes), null, key));
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }

        // logs/*.dmp: the 16 newest per run, not-yet-sent only. Key name+size.
        var logs = Path.Combine(root, "logs");
        if (Directory.Exists(logs))
        {
            List<FileInfo> dumps;
            // EnumerateFiles is lazy, so it is the ToList inside the try that lets enumeration
            // errors be caught. The 16-newest cut happens before the sent filter.
            try { dumps = new DirectoryInfo(logs).EnumerateFiles("*.dmp").OrderByDescending(f => f.LastWriteTimeUtc).Take(16).ToList(); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { dumps = []; }
            foreach (var f in dumps)
            {
                var key = $"dump:{f.Name}:{f.Length}";
                // Oversized dumps are never remembered, so they are skipped again on each launch.
                // With the key being name plus size, a dump rewritten under the same name and size
                // counts as sent.
                if (sent.Has(key) || f.Length > MaxDumpBytes) continue;
                string text;
                try
                {
                    // A dump that fails to open or read gives no report, so it is tried again on
                    // the next launch.
                    using var fs = f.OpenRead();
                    var info = ReadMinidump(fs);
                    text = info == null ? $"{f.Name} size={f.Length} (not a minidump)" : $"{f.Name} size={f.Length} {info}";
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException) { continue; }
                reports.Add(new Report("crash", "", text, key));
            }
        }

        // Order decides who gets the slots: syserr first, then dumps newest first. Example: a new
        // syserr.txt and five new dumps yield syserr plus the two newest dumps. The other three
        // wait for later launches.
        return reports.Take(MaxPerStart).ToList();
    }

    /// <summary>Maps the launched executable to the exeKind sent with each report; unknown names give "other".</summary>
    public static string ExeKind(string exe) => exe.Replace('\\', '/').ToLowerInvariant() switch
    {
        // "" is the launcher's default exe; "norvitecmt2.exe" and the plain release binaries count as the d3d9 build.
        "" or "norvitecmt2.exe" or "metin2release.exe" or "metin2release_d3d9.exe" => "d3d9",
        "metin2release_d3d8.exe" => "d3d8",
        "x64/metin2release_x64.exe" => "x64",
        "metin2release_bgfx.exe" => "bgfx",
        "x64/metin2release_x64_bgfx.exe" => "x64_bgfx",
        _ => "other",
    };

    public static byte[] ToJson(Report report, string installId, string exeKind, string? clientVersion, long launcherSerial, string os, bool wine)
    {
        using var mem = new MemoryStream();
        using var w = new Utf8JsonWriter(mem, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        w.WriteStartObject();
        w.WriteNumber("v", 1);
        w.WriteString("kind", report.Kind);
        w.WriteString("installId", installId);
        w.WriteString("exeKind", exeKind);
        w.WriteString("clientVersion", string.IsNullOrEmpty(clientVersion) ? "unknown" : clientVersion);
        // Example: -5 is sent as 0, and 2,000,000 as 1,000,000.
        w.WriteNumber("launcherSerial", Math.Clamp(launcherSerial, 0L, 1_000_000L));
        w.WriteString("os", Cut(os, 96));
        w.WriteBoolean("wine", wine);
        // For reports from Collect this never shortens anything: ReadHead returns at most MaxText
        // bytes, and decoding gives at most one char per byte.
        w.WriteString("text", Cut(report.Text, MaxText));
        if (report.Dump == null) w.WriteNull("dump");
        else w.WriteString("dump", Cut(report.Dump, 255));
        w.WriteEndObject();
        // Flush must come before ToArray, because disposal would flush only after the array was
        // taken.
        w.Flush();
        return mem.ToArray();
    }
}
