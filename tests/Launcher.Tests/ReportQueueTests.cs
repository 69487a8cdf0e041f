/*
 * Tests ReportQueue and UpdateReports against the class's own TestServer and temp folder.
 * Summaries go into the queue through UpdateReports.Enqueue, and SendAsync posts them to the
 * server's report URL. The server's ReportStatus decides whether a batch is settled. The tests
 * cover resending, Enqueue not waiting on a send in flight, and the once-a-day rule for quiet
 * runs.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Launcher.Core;
using Xunit;

namespace Launcher.Tests;

public sealed class ReportQueueTests : IDisposable
{
    readonly TestServer portal = new();
    readonly string root = Directory.CreateTempSubdirectory("launcher-").FullName;

    public void Dispose()
    {
        portal.Dispose();
        Directory.Delete(root, true);
    }

    /// <summary>
    /// A fresh HttpClient per call, with 5 and UpdateReports.PerRequest passed through to
    /// SendAsync.
    /// </summary>
    Task SendAsync(ReportQueue queue) =>
        queue.SendAsync(new HttpClient(), portal.Url + "api/indirme", 5, UpdateReports.PerRequest, CancellationToken.None);

    /// <summary>
    /// 500 leaves the batch queued; 204 and 404 both settle it. So the second send posts it again
    /// and the third posts nothing, for two reports. Each body's first record carries the outcome
    /// and an installId that parses as a GUID.
    /// </summary>
    [Theory]
    [InlineData(204)]
    [InlineData(404)]
    public async Task AnUnsettledBatchStaysAndGoesAgain_ASettledOneIsNeverResent(int settles)
    {
        var queue = new ReportQueue(root, UpdateReports.QueueName, 20);
        Assert.True(UpdateReports.Enqueue(queue, new UpdateSummary { Outcome = "offline" }, DateTime.UtcNow));

        portal.ReportStatus = 500;
        await SendAsync(queue);
        portal.ReportStatus = settles;
        await SendAsync(queue);
        await SendAsync(queue);

        Assert.Equal(2, portal.Reports.Count);
        var bodies = portal.Reports.Select(r => JsonDocument.Parse(r.Body).RootElement[0]).ToList();
        Assert.All(bodies, b => Assert.Equal("offline", b.GetProperty("outcome").GetString()));
        Assert.True(Guid.TryParse(bodies[0].GetProperty("installId").GetString(), out _));
    }

    /// <summary>
    /// The raw TCP listener accepts but never answers, so the send waits on its one-minute limit.
    /// Enqueue on another thread must still finish within 5 s, and cancelling the token then ends
    /// the send with OperationCanceledException.
    /// </summary>
    [Fact]
    public async Task Enqueue_ReturnsWhileASendWaitsForAnAnswer()
    {
        var queue = new ReportQueue(root, UpdateReports.QueueName, 20);
        UpdateReports.Enqueue(queue, new UpdateSummary { Outcome = "offline" }, DateTime.UtcNow);
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        using var stop = new CancellationTokenSource();
        var send = queue.SendAsync(new HttpClient(), $"http://localhost:{((IPEndPoint)silent.LocalEndpoint).Port}/api/indirme",
            5, TimeSpan.FromMinutes(1), stop.Token);
        // Accepting the connection ensures the request is in flight before Enqueue is tried.
        using var connection = await silent.AcceptTcpClientAsync();

        var enqueue = Task.Run(() => UpdateReports.Enqueue(queue, new UpdateSummary { Outcome = "error" }, DateTime.UtcNow));
        Assert.Same(enqueue, await Task.WhenAny(enqueue, Task.Delay(TimeSpan.FromSeconds(5))));
        Assert.False(send.IsCompleted);
        stop.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => send);
        silent.Stop();
    }

    /// <summary>
    /// An "ok" run with nothing else set is queued, refused five hours later on the same day, and
    /// queued again the next day. A run with FilesDownloaded 2 is queued regardless.
    /// </summary>
    [Fact]
    public void AQuietRun_IsQueuedOnceADay_ANotableOneAlways()
    {
        var queue = new ReportQueue(root, UpdateReports.QueueName, 20);
        var day = new DateTime(2026, 12, 24, 10, 0, 0, DateTimeKind.Utc);
        UpdateSummary Quiet() => new() { Outcome = "ok" };

        Assert.True(UpdateReports.Enqueue(queue, Quiet(), day));
        Assert.False(UpdateReports.Enqueue(queue, Quiet(), day.AddHours(5)));
        Assert.True(UpdateReports.Enqueue(queue, new UpdateSummary { Outcome = "ok", FilesDownloaded = 2 }, day.AddHours(6)));
        Assert.True(UpdateReports.Enqueue(queue, Quiet(), day.AddDays(1)));
    }
}
