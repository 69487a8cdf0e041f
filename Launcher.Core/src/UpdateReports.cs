/*
 * Decides whether a finished run's summary is queued and serializes it to UTF-8 JSON through
 * WireJson's type info. Enqueue gives the queue a callback that receives the install id and the
 * queue's marks. The callback applies the once-per-UTC-day rule to summaries that are not notable,
 * stamps the install id, and returns either the bytes or null.
 */
using System.Text.Json;

namespace Launcher.Core;

/// <summary>
/// Update-run summaries to the operator's collection endpoint (optional).
/// One summary per run — and the `Enqueue` size rule applies here: a pure
/// revalidation of an up-to-date folder is queued at most once a day.
/// </summary>
public static class UpdateReports
{
    /// <summary>On-disk queue directory name, next to launches/ and crashes/.</summary>
    public const string QueueName = "updates";

    /// <summary>Summaries per POST: the sender loop drains the queue by
    /// sending repeatedly, so small batches keep the queue draining fast
    /// instead of stacking several summaries into one upload.</summary>
    public const int MaxPerSend = 5;

    /// <summary>Per-POST timeout when the reports client sends — the
    /// sender loop runs in the background while the operator plays, so a
    /// reporting endpoint that accepts the connection and then stalls
    /// must not stall the sender, and with it every later report.</summary>
    public static readonly TimeSpan PerRequest = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Queue a finished run. Worth-keeping runs — the manifest changed
    /// the folder, or the run failed — always go in; a run that found
    /// nothing queues only when the UTC day changed, because "everything
    /// is up to date" does not need to repeat all day. Enqueueing — not
    /// the caller — stamps the day (`QueueMarks.Day`), and `utcNow`
    /// arrives as a parameter so the daily rule is testable.
    /// </summary>
    /// <returns>True when the summary was queued for sending.</returns>
    public static bool Enqueue(ReportQueue queue, UpdateSummary summary, DateTime utcNow)
    {
        // The invariant culture keeps the day key in a fixed yyyy-MM-dd form regardless of the
        // user's locale, so the same UTC day always yields the same string.
        var today = utcNow.ToString("yyyy-MM-dd",
            System.Globalization.CultureInfo.InvariantCulture);
        // The callback declines a summary by returning null instead of bytes.
        return queue.Enqueue((installId, marks) =>
        {
            if (!summary.Notable)
            {
                // A second quiet run on the same day returns before touching the marks. The first
                // quiet run stamps the day, so a quiet run on the next day queues again.
                if (marks.Day == today) return null;
                marks.Day = today;
            }
            // Notable summaries skip the day check and never stamp the day, so they don't suppress
            // the first quiet run of that day.
            summary.InstallId = installId;
            return ToJson(summary);
        });
    }

    /// <summary>A summary serialized for the queue: one small JSON object.</summary>
    public static byte[] ToJson(UpdateSummary s) =>
        JsonSerializer.SerializeToUtf8Bytes(s, WireJson.Default.UpdateSummary);
}
