/*
 * Turns string-named requests from the web UI into native actions: file and folder pickers,
 * thumbnails, upscale job queueing and cancellation, opening folders, links and logs, support
 * bundles and update checks. Every handled request is answered with a result or error response
 * that carries the request's Id. Jobs are held as records in a list and in a pending queue, both
 * guarded by one lock. A single background loop, started on demand, runs the jobs one at a time,
 * each in its own fresh UpscaleQueue over the shared pipeline. Status changes are written back to
 * the records and pushed through the handler given to SetPushHandler.
 */
using System.IO;
using System.Linq;
using ImageMagick;
using Microsoft.Win32;
using Scalio.Core;
using Scalio.Core.Engine;
using Scalio.Core.Pipeline;
using Diagnostics = Scalio.Core.Diagnostics;
using Support = Scalio.Core.Support;

namespace Scalio.App.Bridge;

/// <summary>
/// WebView arayüzü ile yerel yetenekler arasındaki köprü.
/// Jenerik kuyruk, motor sürecini bilmez; bunu bilen tek sınıf burasıdır.
/// </summary>
public sealed class UpscaleBridge
{
    /// <summary>
    /// Built once in the constructor and shared by every per-job queue that the processing loop
    /// creates.
    /// </summary>
    private readonly UpscalePipeline _pipeline;
    /// <summary>
    /// Guards _jobs, _pending, _currentQueue, _currentInternalId and _isProcessing, and the status
    /// writes made on the cancel paths.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Holds every record in enqueue order and is only ever added to, so GetQueueState also returns
    /// finished and cancelled jobs.
    /// </summary>
    private readonly List<JobRecord> _jobs = new();
    /// <summary>
    /// Jobs waiting for the loop. Cancelled entries are not removed here; the loop skips them when
    /// it dequeues them.
    /// </summary>
    private readonly Queue<(JobRecord Record, UpscaleJob Job)> _pending = new();

    /// <summary>
    /// The queue running the current job, or null between jobs. CancelJob uses it to stop a job
    /// that is already processing.
    /// </summary>
    private UpscaleQueue? _currentQueue;
    /// <summary>
    /// The id the current queue gave its job. It is not reset when the queue is cleared, so
    /// CancelJob also checks _currentQueue for null.
    /// </summary>
    private Guid _currentInternalId;
    /// <summary>
    /// Set when StartProcessingIfIdle claims the loop and cleared by the loop when nothing is left
    /// to run. This keeps at most one loop alive.
    /// </summary>
    private bool _isProcessing;

    /// <summary>
    /// Arayüze yayın yapan işleyici. MainWindow bağlar; olmadan olaylar
    /// yalnızca istek-yanıt anketiyle arayüze ulaşır.
    /// </summary>
    private Action<object>? _pushEvent;

    public UpscaleBridge()
    {
        // The engine executable and its model folder both live under ScalioOptions.EnginePath.
        var engine = Path.Combine(ScalioOptions.EnginePath, "realesrgan-ncnn-vulkan.exe");
        var models = Path.Combine(ScalioOptions.EnginePath, "models");

        _pipeline = new UpscalePipeline(
            new EsrganUpscaleEngine(engine, models));
    }

    /// <summary>
    /// Replaces any earlier handler. Events raised before this call are dropped, because PushEvent
    /// does nothing while the handler is null.
    /// </summary>
    public void SetPushHandler(Action<object> push) => _pushEvent = push;

    /// <param name="request">Arayüzden alınan tek seferlik istek.</param>
    public async Task<BridgeResponse> HandleAsync(BridgeRequest request)
    {
        // Paired with the log line in finally, which records the elapsed milliseconds on every
        // outcome, including exceptions.
        Diagnostics.ScalioLog.Debug("bridge", "→ " + request.Action);
        var started = DateTime.Now;
        try
        {
            // Unknown action names return an error response instead of throwing. Any exception
            // from a handler, including the awaited update check, is caught below and sent back as
            // an error carrying the exception message.
            return request.Action switch
            {
                "app_info" => Ok(request, new { version = Support.UpdateChecker.CurrentVersion }),
                "open_url" => OpenExternalUrl(request),
                "pick_files" => PickFiles(request),
                "pick_folder" => PickFolder(request),
                "get_thumbnail" => GetThumbnail(request),
                "enqueue_job" => EnqueueJob(request),
                "cancel_job" => CancelJob(request),
                "get_queue_state" => GetQueueState(request),
                "open_in_folder" => OpenInFolder(request),
                "create_support_bundle" => CreateSupportBundle(request),
                "open_log_folder" => OpenLogFolder(request),
                "check_update" => Ok(request, await new Support.UpdateChecker().CheckAsync()),
                _ => Error(request, "Unknown request: " + request.Action)
            };
        }
        catch (Exception ex)
        {
            Diagnostics.ScalioLog.Error("bridge", "'" + request.Action + "' beklenmedik hatayla bitti", ex);
            return Error(request, ex.Message);
        }
        finally
        {
            Diagnostics.ScalioLog.Debug("bridge", $"← {request.Action} ({(DateTime.Now - started).TotalMilliseconds:F0} ms)");
        }
    }

    /// <summary>Microsoft.Win32 çağrıları SINGLE-THREADED APARTMENT gerektirir.</summary>
    private static BridgeResponse PickFiles(BridgeRequest request)
    {
        // Shown modally on the calling thread. If the user cancels, the result is an empty path
        // list, not an error.
        var dialog = new OpenFileDialog
        {
            Title = "Görsel seç",
            Multiselect = true,
            Filter = "Görseller|*.jpg;*.jpeg;*.png;*.webp;*.bmp;*.tif;*.tiff|Tüm dosyalar|*.*"
        };
        return Ok(request, new { paths = dialog.ShowDialog() == true ? dialog.FileNames : [] });
    }

    /// <summary>
    /// Kart önizlemesi için küçük miniatür. Orijinal yol WebView'a verilmez.
    /// </summary>
    private static BridgeResponse GetThumbnail(BridgeRequest request)
    {
        // A blank or missing path is answered with an error response before any image decoding
        // starts.
        if (string.IsNullOrWhiteSpace(request.Path) || !File.Exists(request.Path))
        {
            return Error(request, "Dosya bulunamadı.");
        }
        try
        {
            using var image = new MagickImage(request.Path);
            // Only images wider or taller than 480 are shrunk, and the aspect ratio is kept. For
            // example, 1920x1080 becomes 480x270, while a 300x200 image keeps its size.
            if (image.Width > 480 || image.Height > 480)
            {
                image.FilterType = FilterType.Lanczos;
                image.Resize(new MagickGeometry(480, 480) { IgnoreAspectRatio = false });
            }
            // Re-encoded as JPEG at quality 72 and returned inline as a base64 data URL.
            image.Format = MagickFormat.Jpeg;
            image.Quality = 72;
            var bytes = image.ToByteArray();
            return Ok(request, new { dataUrl = "data:image/jpeg;base64," + Convert.ToBase64String(bytes) });
        }
        catch (Exception ex) when (ex is MagickException or IOException)
        {
            // Only Magick and IO failures are mapped here. Any other exception reaches the catch
            // in HandleAsync.
            return Error(request, "Önizleme üretilemedi.");
        }
    }

    private static BridgeResponse PickFolder(BridgeRequest request)
    {
        var dialog = new OpenFolderDialog { Title = "Klasör seç" };
        if (dialog.ShowDialog() != true)
        {
            return Ok(request, new { paths = Array.Empty<string>() });
        }
        // Lists only the folder's top-level files whose lowercased extension is in
        // ImageExtensions, so ".JPG" matches too. If the user cancels, an empty list is returned.
        var paths = Directory.EnumerateFiles(dialog.FolderName)
            .Where(p => ImageExtensions.Contains(Path.GetExtension(p).ToLowerInvariant()))
            .ToArray();
        return Ok(request, new { paths });
    }

    /// <summary>
    /// The shape sent to the UI in both responses and jobUpdated events. The Id becomes a string
    /// that the UI passes back to cancel_job and open_in_folder.
    /// </summary>
    private static object Describe(JobRecord record) => new
    {
        jobId = record.Id.ToString(),
        fileName = record.FileName,
        sourcePath = record.SourcePath,
        status = record.Status,
        error = record.Error,
        resultPath = record.ResultPath
    };

    private BridgeResponse EnqueueJob(BridgeRequest request)
    {
        // A null or empty Paths array is rejected before any job is created.
        if (request.Paths is not { Length: > 0 })
        {
            return Error(request, "Büyütülecek dosya verilmedi.");
        }

        // Case-insensitive. "anime", "drawing" and "logo" share the Anime model; anything else,
        // including null, falls back to Photo.
        var model = request.Model?.ToLowerInvariant() switch
        {
            "anime" or "drawing" or "logo" => EsrganModel.Anime,
            _ => EsrganModel.Photo
        };
        // Any value other than jpeg, jpg or webp, including null, produces PNG.
        var format = request.Format?.ToLowerInvariant() switch
        {
            "jpeg" or "jpg" => OutputFormat.Jpeg,
            "webp" => OutputFormat.WebP,
            _ => OutputFormat.Png
        };
        // An unknown or missing preset means no crop is applied.
        var preset = request.CropPreset?.ToLowerInvariant() switch
        {
            "hero" => CropPresets.Hero,
            "card" => CropPresets.Card,
            "instagram" => CropPresets.InstagramPortrait,
            "opengraph" => CropPresets.OpenGraph,
            _ => null
        };

        var created = new List<object>();
        foreach (var path in request.Paths)
        {
            UpscaleJob job;
            try
            {
                // Output is written next to the source file, or to the temp directory if no
                // directory name can be derived. Quality defaults to 90. Scale and TargetWidth are
                // passed through unchecked; Create throws ArgumentException for input it rejects.
                job = UpscaleJob.Create(
                    path, model, format,
                    Path.GetDirectoryName(Path.GetFullPath(path)) ?? Path.GetTempPath(),
                    request.Scale,
                    request.TargetWidth,
                    request.Quality ?? 90,
                    preset);
            }
            catch (ArgumentException ex)
            {
                // Jobs already registered for the earlier paths still get processed.
                StartProcessingIfIdle();
                // Later paths in the same request are not attempted. Records already created are
                // not listed in this error response, but GetQueueState shows them.
                return Error(request, ex.Message);
            }

            // A new record starts in the "queued" status.
            var record = new JobRecord
            {
                Id = Guid.NewGuid(),
                FileName = Path.GetFileName(path),
                SourcePath = path
            };
            // The record goes into both collections under one lock, so the loop and CancelJob
            // never see it in one without the other.
            lock (_lock)
            {
                _jobs.Add(record);
                _pending.Enqueue((record, job));
            }
            created.Add(Describe(record));
        }

        // Called only after the whole batch is queued, so the loop starts with all of the batch's
        // paths already pending.
        StartProcessingIfIdle();
        return Ok(request, new { jobs = created });
    }

    private void StartProcessingIfIdle()
    {
        // Check-and-set under the lock means only the first caller starts the loop. Later callers
        // return, and the running loop picks up their jobs.
        lock (_lock)
        {
            if (_isProcessing)
            {
                return;
            }
            _isProcessing = true;
        }

        // Fire-and-forget on the thread pool. Failures from RunAsync are handled inside the loop
        // itself.
        _ = Task.Run(ProcessLoopAsync);
    }

    /// <summary>
    /// Repeatedly takes the next job that is not cancelled, runs it alone, and clears the current
    /// queue. It clears _isProcessing under the same lock that guards _pending. A concurrent
    /// StartProcessingIfIdle therefore either sees true, and this loop dequeues its job, or sees
    /// false and starts a new loop.
    /// </summary>
    private async Task ProcessLoopAsync()
    {
        while (true)
        {
            JobRecord? record = null;
            UpscaleJob? job = null;
            lock (_lock)
            {
                // İptal edilmiş işler atlanır.
                while (_pending.Count > 0)
                {
                    var next = _pending.Dequeue();
                    // Jobs cancelled while queued are dropped here with no event, because
                    // CancelJob already pushed one for them.
                    if (next.Record.Status != "cancelled")
                    {
                        record = next.Record;
                        job = next.Job;
                        break;
                    }
                }
                if (record is null)
                {
                    _isProcessing = false;
                    break;
                }
            }

            // One queue per job, so _currentInternalId always refers to the only job in
            // _currentQueue.
            var queue = new UpscaleQueue(_pipeline);
            var internalId = queue.Enqueue(job!);

            lock (_lock)
            {
                // Published before RunAsync, so CancelJob can reach the queue once the record
                // reads "processing".
                _currentQueue = queue;
                _currentInternalId = internalId;
            }

            var currentRecord = record;
            // Maps engine statuses onto the record's status strings and pushes each change.
            // Statuses not listed leave the record untouched and push nothing.
            queue.StatusChanged += (_, e) =>
            {
                switch (e.Status)
                {
                    case JobStatus.Processing:
                        lock (_lock)
                        {
                            // A cancel that came after the dequeue, while the record still read
                            // queued, stops the job here instead of letting it run.
                            if (currentRecord.Status == "cancelled")
                            {
                                queue.CancelJob(internalId);
                                // Returns without pushing, because CancelJob already pushed the
                                // record's cancelled state.
                                return;
                            }
                            // From this point CancelJob asks the queue to stop the job, instead of
                            // only marking the record.
                            currentRecord.Status = "processing";
                        }
                        break;
                    case JobStatus.Completed:
                        currentRecord.Status = "completed";
                        currentRecord.ResultPath = e.Result?.OutputPath;
                        break;
                    case JobStatus.Failed:
                        currentRecord.Status = "failed";
                        currentRecord.Error = e.Error;
                        break;
                    case JobStatus.Cancelled:
                        currentRecord.Status = "cancelled";
                        break;
                    default:
                        return;
                }
                PushEvent("jobUpdated", Describe(currentRecord));
            };

            try
            {
                // The loop never needs the UI thread, so it continues on pool threads.
                await queue.RunAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Diagnostics.ScalioLog.Error("UpscaleBridge", "iş kuyruğu beklenmedik hatayla bitti", ex);
                // A failure escaping RunAsync marks only this job as failed and pushes it. The
                // loop then moves on to the next pending job instead of ending.
                currentRecord.Status = "failed";
                currentRecord.Error = ex.Message;
                PushEvent("jobUpdated", Describe(currentRecord));
            }
            lock (_lock)
            {
                // Cleared between jobs, so CancelJob's null check skips the queue until the next
                // job is published.
                _currentQueue = null;
            }
        }
    }

    /// <summary>
    /// A queued job is marked cancelled and pushed at once; the loop then skips it or stops it when
    /// it reaches Processing. A processing job is handed to the current queue, and its record
    /// changes through the status events. Completed, failed or already cancelled jobs are left as
    /// they are, yet the response still reports cancelled = true.
    /// </summary>
    private BridgeResponse CancelJob(BridgeRequest request)
    {
        if (!Guid.TryParse(request.JobId, out var id))
        {
            return Error(request, "Geçersiz iş kimliği.");
        }
        lock (_lock)
        {
            var record = _jobs.FirstOrDefault(j => j.Id == id);
            if (record is null)
            {
                return Error(request, "İş bulunamadı.");
            }
            if (record.Status == "queued")
            {
                record.Status = "cancelled";
                PushEvent("jobUpdated", Describe(record));
            }
            else if (record.Status == "processing" && _currentQueue is not null && _currentInternalId != Guid.Empty)
            {
                _currentQueue.CancelJob(_currentInternalId);
            }
        }
        return Ok(request, new { cancelled = true });
    }

    private BridgeResponse GetQueueState(BridgeRequest request)
    {
        lock (_lock)
        {
            // The snapshot is taken under the lock, so it never shows a half-added job.
            return Ok(request, new { jobs = _jobs.Select(Describe).ToArray() });
        }
    }

    private BridgeResponse OpenInFolder(BridgeRequest request)
    {
        if (!Guid.TryParse(request.JobId, out var id))
        {
            return Error(request, "Geçersiz iş kimliği.");
        }
        JobRecord? record;
        lock (_lock)
        {
            record = _jobs.FirstOrDefault(j => j.Id == id);
        }
        // Prefers the result file over the source. An unknown id leaves the path null, which gives
        // the "not found" error.
        var path = record?.ResultPath ?? record?.SourcePath;
        if (path is null || !File.Exists(path))
        {
            return Error(request, "Dosya bulunamadı.");
        }
        try
        {
            // Explorer's /select argument opens the containing folder with the file highlighted.
            // The full path is quoted so that spaces survive.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = $"/select,\"{Path.GetFullPath(path)}\"",
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            Diagnostics.ScalioLog.Warn("bridge", "Klasör açılamadı: " + ex.Message);
            return Error(request, "Klasör açılamadı.");
        }
        return Ok(request, new { opened = true });
    }

    private BridgeResponse CreateSupportBundle(BridgeRequest request)
    {
        // Only the version entry is added to the bundle; the response returns the path the bundle
        // was written to.
        var path = Diagnostics.SupportBundle.Write(new Dictionary<string, string>
        {
            ["Sürüm"] = Support.UpdateChecker.CurrentVersion
        });
        Diagnostics.ScalioLog.Info("support", "Destek paketi üretildi: " + Path.GetFileName(path));
        return Ok(request, new { path });
    }

    private static BridgeResponse OpenLogFolder(BridgeRequest request)
    {
        try
        {
            // If opening the folder fails, the failure is only logged. The response is still a
            // result that carries the directory.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = Diagnostics.ScalioLog.Directory,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            Diagnostics.ScalioLog.Warn("support", "Günlük klasörü açılamadı: " + ex.Message);
        }
        return Ok(request, new { directory = Diagnostics.ScalioLog.Directory });
    }

    private static BridgeResponse OpenExternalUrl(BridgeRequest request) =>
        OpenExternal(request, request.Url);

    /// <summary>
    /// Yalnız üreticinin alan adlarına izin verilir: WebView'a doğrudan bu köprü açıldığı
    /// için, aksi hâlde rastgele URL açan sorunlu içerik tarayıcıyı istismar edebilirdi.
    /// </summary>
    private static BridgeResponse OpenExternal(BridgeRequest request, string? url)
    {
        // Accepts only absolute http or https URLs whose host is the permitted domain or one of
        // its subdomains. The leading dot in the EndsWith check stops a host that merely ends in
        // the same letters without a dot boundary from matching.
        if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            || !(uri.Host.Equals("vendor-site.example", StringComparison.OrdinalIgnoreCase)
                 || uri.Host.EndsWith(".vendor-site.example", StringComparison.OrdinalIgnoreCase)))
        {
            Diagnostics.ScalioLog.Warn("bridge", "openUrl reddedildi: alan adı dışı");
            return Error(request, "Bu adres açılamıyor.");
        }
        // The flag "opened" tells whether the shell launch succeeded. A failed launch still
        // returns a result, not an error.
        return Ok(request, new { opened = OpenInBrowser(uri.ToString()) });
    }

    private static bool OpenInBrowser(string url)
    {
        try
        {
            // UseShellExecute hands the URL to the default browser. Only Win32 and
            // invalid-operation failures turn into false; other exceptions propagate to
            // HandleAsync.
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
            return true;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            return false;
        }
    }

    /// <summary>
    /// Arayüze anlık durum basmak için tek çıkış: MainWindow dışarıdan bağlar.
    /// </summary>
    private void PushEvent(string name, object? data) =>
        _pushEvent?.Invoke(new BridgeEvent { Event = name, Data = data });

    /// <summary>
    /// Both Ok and Error echo the request Id so the UI can match each response to its request.
    /// </summary>
    private static BridgeResponse Ok(BridgeRequest request, object data) =>
        new() { Id = request.Id, Kind = "result", Data = data };

    private static BridgeResponse Error(BridgeRequest request, string message) =>
        new() { Id = request.Id, Kind = "error", Message = message };

    /// <summary>
    /// Lowercase with a leading dot, to match Path.GetExtension after ToLowerInvariant. The set is
    /// the same as the image filter in PickFiles.
    /// </summary>
    private static readonly string[] ImageExtensions =
        [".jpg", ".jpeg", ".png", ".webp", ".bmp", ".tif", ".tiff"];

    /// <summary>
    /// Per-job state shared by request handlers and the loop. Status moves from queued through
    /// processing to completed, failed or cancelled, and the code compares these exact lowercase
    /// strings.
    /// </summary>
    private sealed class JobRecord
    {
        public required Guid Id { get; init; }
        public required string FileName { get; init; }
        public required string SourcePath { get; init; }

        /// <summary>
        /// CancelJob and the loop both test against this default, "queued".
        /// </summary>
        public string Status { get; set; } = "queued";
        public string? Error { get; set; }
        public string? ResultPath { get; set; }
    }
}
