/*
 * A small persisted queue of report bodies in .launcher/<name>/queue.json. Enqueue lets a
 * callback decide on a body with the queue's install id and marks; SendAsync posts the oldest
 * bodies in batches as one JSON array and drops them once the endpoint settles them.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;

namespace Launcher.Core;

/// <summary>Values a queue keeps for its callbacks between runs.</summary>
public sealed class QueueMarks
{
    /// <summary>The UTC day (yyyy-MM-dd) a once-a-day report was last queued.</summary>
    public string Day { get; set; } = "";
}

public sealed class ReportQueueData
{
    public string InstallId { get; set; } = "";
    public QueueMarks Marks { get; set; } = new();
    public List<byte[]> Items { get; set; } = [];
}

public sealed class ReportQueue(string root, string name, int cap)
{
    readonly SemaphoreSlim gate = new(1, 1);
    readonly SemaphoreSlim sending = new(1, 1);

    string PathIn => Path.Combine(root, ".launcher", name, "queue.json");

    ReportQueueData Load()
    {
        ReportQueueData? d = null;
        try { d = JsonSerializer.Deserialize(File.ReadAllBytes(PathIn), CoreJson.Default.ReportQueueData); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { }
        d ??= new();
        d.Marks ??= new();
        d.Items = d.Items?.Where(i => i is { Length: > 0 }).ToList() ?? [];
        if (!Guid.TryParse(d.InstallId, out _)) d.InstallId = Guid.NewGuid().ToString();
        return d;
    }

    void Save(ReportQueueData d)
        => AtomicFile.WriteAllBytes(PathIn, JsonSerializer.SerializeToUtf8Bytes(d, CoreJson.Default.ReportQueueData));

    /// <summary>Queues what <paramref name="make"/> returns; null queues nothing. Past the cap the
    /// oldest bodies are dropped.</summary>
    public bool Enqueue(Func<string, QueueMarks, byte[]?> make)
    {
        gate.Wait();
        try
        {
            var d = Load();
            var body = make(d.InstallId, d.Marks);
            if (body is null) return false;
            d.Items.Add(body);
            if (d.Items.Count > cap) d.Items.RemoveRange(0, d.Items.Count - cap);
            Save(d);
            return true;
        }
        finally { gate.Release(); }
    }

    /// <summary>Posts up to <paramref name="batch"/> bodies at a time until the queue is empty. A
    /// 2xx, or a 4xx other than 429, settles a batch; any other answer leaves it queued and stops.</summary>
    public async Task SendAsync(HttpClient http, string url, int batch, TimeSpan perRequest, CancellationToken ct)
    {
        // One sender at a time; gate is held only while the file is read or written, so Enqueue
        // never waits for a request.
        await sending.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            while (true)
            {
                List<byte[]> items;
                gate.Wait();
                try { items = Load().Items.Take(batch).ToList(); }
                finally { gate.Release(); }
                if (items.Count == 0) return;
                using var body = new MemoryStream();
                body.WriteByte((byte)'[');
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0) body.WriteByte((byte)',');
                    body.Write(items[i]);
                }
                body.WriteByte((byte)']');
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                cts.CancelAfter(perRequest);
                using var content = new ByteArrayContent(body.ToArray());
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                using var response = await http.PostAsync(url, content, cts.Token).ConfigureAwait(false);
                int status = (int)response.StatusCode;
                bool settled = status >= 400 ? status < 500 && status != 429 : status >= 200 && status < 300;
                if (!settled) return;
                gate.Wait();
                try
                {
                    // Enqueue may have added or, past the cap, dropped bodies meanwhile.
                    var d = Load();
                    foreach (var item in items)
                    {
                        int at = d.Items.FindIndex(x => x.AsSpan().SequenceEqual(item));
                        if (at >= 0) d.Items.RemoveAt(at);
                    }
                    Save(d);
                }
                finally { gate.Release(); }
            }
        }
        finally { sending.Release(); }
    }
}
