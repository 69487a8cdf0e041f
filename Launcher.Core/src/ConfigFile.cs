/*
 * Keeps a config file as raw lines, so only the lines Set replaces or inserts differ on save. Get
 * and Set find a key by the first word of a line and take its value from the second word.
 */
using System.Text;

namespace Launcher.Core;

/// <summary>informal property format, one Key+tabs+Value per line: keys case-insensitive on read, first match wins, duplicates and foreign lines pass through untouched.</summary>
public sealed class ConfigFile
{
    readonly List<string> lines;
    readonly Encoding encoding;

    ConfigFile(List<string> lines, Encoding? encoding = null)
        => (this.lines, this.encoding) = (lines, encoding ?? Encoding.Latin1);

    /// <summary>
    /// Latin-1 maps each byte to one char, so bytes the file holds come back unchanged on Save; a
    /// file that starts with a byte order mark is read and saved in that mark's encoding, mark
    /// included. As in Parse, a final line terminator leaves an empty last line. A missing file
    /// starts empty.
    /// </summary>
    public static ConfigFile Load(string path)
    {
        if (!File.Exists(path)) return new([]);
        using var reader = new StreamReader(path, Encoding.Latin1);
        return new(reader.ReadToEnd().Split(["\r\n", "\r", "\n"], StringSplitOptions.None).ToList(), reader.CurrentEncoding);
    }

    public static ConfigFile Parse(string text)
        => new(text.Replace("\r\n", "\n").Split('\n').ToList());

    public string? Get(string key)
    {
        foreach (var line in lines)
        {
            var (k, v) = Split(line);
            // Example: the line "Width 800 extra" gives Get("WIDTH") the value "800".
            if (k != null && string.Equals(k, key, StringComparison.OrdinalIgnoreCase)) return v;
        }

        return null;
    }

    public void Set(string key, string value)
    {
        // Single-word values make the written line read back identically through Split.
        if (key.Any(char.IsWhiteSpace) || value.Any(char.IsWhiteSpace) || value.Length == 0)
            throw new ArgumentException("config keys and values are single words");

        for (var i = 0; i < lines.Count; i++)
        {
            var (k, _) = Split(lines[i]);
            if (k != null && string.Equals(k, key, StringComparison.OrdinalIgnoreCase))
            {
                // The whole first matching line is replaced, including any third word, and the key
                // takes the caller's casing.
                lines[i] = key + "\t\t\t\t" + value;
                return;
            }
        }

        // Example: for lines ["A\t1", "", ""] the new key goes in at index 1, before the trailing
        // blank lines.
        var at = lines.Count;
        while (at > 0 && lines[at - 1].Trim().Length == 0) at--;
        lines.Insert(at, key + "\t\t\t\t" + value);
    }

    /// <summary>Lines are joined with CRLF and end with a single trailing newline.</summary>
    public override string ToString()
        => string.Join("\r\n", lines[..^(lines.Count > 0 && lines[^1].Length == 0 ? 1 : 0)]) + "\r\n";

    /// <summary>temp + atomic replace, never in place.</summary>
    public void Save(string path)
        => AtomicFile.WriteAllBytes(path, [.. encoding.GetPreamble(), .. encoding.GetBytes(ToString())]);

    static (string? Key, string? Value) Split(string line)
    {
        // A null separator splits on whitespace, including a leftover '\r'. The count of 3 leaves
        // the rest of the line out of the value.
        var parts = line.Split(null as char[], 3, StringSplitOptions.RemoveEmptyEntries);
        return parts.Length < 2 ? (null, null) : (parts[0], parts[1]);
    }
}
