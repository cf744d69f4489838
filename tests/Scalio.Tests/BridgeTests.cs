/*
 * Drives the app's bridge end to end through requests, each test on a fresh UpscaleBridge because
 * xUnit builds a new class instance per test, so the queue holds only that test's jobs. Each
 * request goes in through Call, and its answer is read with Result or ErrorMessage. Job progress
 * arrives separately as pushed events collected by _pushed, so a test awaits a job's final event
 * instead of polling. Sources are real image files in a fresh folder, and the outputs are measured
 * after the engine has written them.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Scalio.App.Bridge;
using Scalio.Core;
using Scalio.Core.Diagnostics;
using Scalio.Core.Support;
using Xunit;
using static Scalio.Tests.TestSupport;

namespace Scalio.Tests;

public class BridgeTests
{
    private readonly UpscaleBridge _bridge = new();
    /// <summary>
    /// Collects the events the bridge pushes, keyed by job id: Statuses keeps each job's status
    /// sequence and WhenFinished waits for its final event.
    /// </summary>
    private readonly PushedEvents _pushed;

    /// <summary>
    /// Built in the constructor, so it is listening before the test's first request.
    /// </summary>
    public BridgeTests() => _pushed = new PushedEvents(_bridge);

    [Fact]
    public async Task EnqueuedImagesAreUpscaledNextToTheirSourceAndListed()
    {
        var folder = NewFolder();
        var png = Image(folder, "foto.png", 40, 30);
        var jpg = Image(folder, "kart.jpg", 90, 50);

        // Scale 2 on the 40×30 PNG gives 80×60. The second job asks for width 600 but also for the
        // card crop, and the measured 1200×800 result shows that the crop preset sets the final
        // size.
        var first = Result(await Call(_bridge, new BridgeRequest { Action = "enqueue_job", Paths = [png], Scale = 2, Format = "png" }));
        var second = Result(await Call(_bridge, new BridgeRequest { Action = "enqueue_job", Paths = [jpg], TargetWidth = 600, Format = "jpeg", CropPreset = "card", Quality = 80 }));
        var pngJob = first.GetProperty("jobs")[0];
        Assert.Equal("queued", pngJob.GetProperty("status").GetString());
        var pngId = pngJob.GetProperty("jobId").GetString()!;
        var jpgId = second.GetProperty("jobs")[0].GetProperty("jobId").GetString()!;

        // Awaiting both final events before checking files means the outputs are fully written;
        // queued shows up only in the enqueue answer, not among the pushed statuses.
        var pngDone = await _pushed.WhenFinished(pngId);
        var jpgDone = await _pushed.WhenFinished(jpgId);
        Assert.Equal(["processing", "completed"], _pushed.Statuses[pngId]);
        // Output goes next to the source with a numeric suffix, foto.png becoming foto-1.png, so
        // the source itself is not overwritten.
        Assert.Equal(Path.Combine(folder, "foto-1.png"), pngDone.GetProperty("resultPath").GetString());
        Assert.Equal((80u, 60u, ImageMagick.MagickFormat.Png), Measure(Path.Combine(folder, "foto-1.png")));
        Assert.Equal(Path.Combine(folder, "kart-1.jpg"), jpgDone.GetProperty("resultPath").GetString());
        Assert.Equal((1200u, 800u, ImageMagick.MagickFormat.Jpeg), Measure(Path.Combine(folder, "kart-1.jpg")));

        // The same source again finds foto-1.png taken and moves on to foto-2.png; with no format
        // given, the output still gets a .png name.
        var third = Result(await Call(_bridge, new BridgeRequest { Action = "enqueue_job", Paths = [png], Scale = 2 }));
        var thirdDone = await _pushed.WhenFinished(third.GetProperty("jobs")[0].GetProperty("jobId").GetString()!);
        Assert.Equal(Path.Combine(folder, "foto-2.png"), thirdDone.GetProperty("resultPath").GetString());

        // Finished jobs stay in the queue state in enqueue order, so index 1 is the JPEG job.
        var jobs = Result(await Call(_bridge, new BridgeRequest { Action = "get_queue_state" })).GetProperty("jobs");
        Assert.Equal(3, jobs.GetArrayLength());
        Assert.All(jobs.EnumerateArray(), job => Assert.Equal("completed", job.GetProperty("status").GetString()));
        Assert.Equal("kart.jpg", jobs[1].GetProperty("fileName").GetString());
        Assert.Equal(Path.Combine(folder, "kart-1.jpg"), jobs[1].GetProperty("resultPath").GetString());

        // Explorer starts on Windows; elsewhere the shell start hands it to xdg-open where that is on
        // PATH, and where it is not, the failure to start it is reported.
        var opened = await Call(_bridge, new BridgeRequest { Action = "open_in_folder", JobId = pngId });
        // Looks for xdg-open in every PATH directory to predict which of the two outcomes this
        // machine should give.
        var xdgOpen = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator).Any(dir => File.Exists(Path.Combine(dir, "xdg-open")));
        if (OperatingSystem.IsWindows() || xdgOpen) Assert.True(Result(opened).GetProperty("opened").GetBoolean());
        else Assert.Equal("Klasör açılamadı.", ErrorMessage(opened));
    }

    [Fact]
    public async Task CancellingAQueuedJobKeepsItFromRunning()
    {
        var folder = NewFolder();
        var running = Image(folder, "bir.png", 40, 30);
        var queued = Image(folder, "iki.png", 40, 30);
        // Both paths in one request give two jobs in the same order, and the second waits behind
        // the first, which leaves time to cancel it before it starts.
        var jobs = Result(await Call(_bridge, new BridgeRequest { Action = "enqueue_job", Paths = [running, queued], Scale = 2 })).GetProperty("jobs");
        var queuedId = jobs[1].GetProperty("jobId").GetString()!;

        var cancelled = Result(await Call(_bridge, new BridgeRequest { Action = "cancel_job", JobId = queuedId }));
        Assert.True(cancelled.GetProperty("cancelled").GetBoolean());
        // A cancelled job still ends with a pushed final event, and its only status is cancelled,
        // never processing.
        Assert.Equal("cancelled", (await _pushed.WhenFinished(queuedId)).GetProperty("status").GetString());
        // Waiting for the first job keeps the queue state read below from catching it mid-run.
        await _pushed.WhenFinished(jobs[0].GetProperty("jobId").GetString()!);

        var state = Result(await Call(_bridge, new BridgeRequest { Action = "get_queue_state" })).GetProperty("jobs");
        Assert.Equal("completed", state[0].GetProperty("status").GetString());
        Assert.Equal("cancelled", state[1].GetProperty("status").GetString());
        Assert.Equal(["cancelled"], _pushed.Statuses[queuedId]);
        // The absence of iki-1.png shows the cancelled job wrote nothing.
        Assert.False(File.Exists(Path.Combine(folder, "iki-1.png")));

        // An id that does not parse as a Guid is refused as invalid, while a well-formed but
        // unknown Guid is reported as not found.
        Assert.Equal("Geçersiz iş kimliği.", ErrorMessage(await Call(_bridge, new BridgeRequest { Action = "cancel_job", JobId = "iş-7" })));
        Assert.Equal("İş bulunamadı.", ErrorMessage(await Call(_bridge, new BridgeRequest { Action = "cancel_job", JobId = Guid.NewGuid().ToString() })));
    }

    [Fact]
    public async Task BadRequestsAndUnreadableSourcesEndInErrors()
    {
        var folder = NewFolder();
        var png = Image(folder, "foto.png", 40, 30);
        // An empty path list, scale and target width given together, and a scale outside the
        // allowed range each fail the whole request with its own message.
        Assert.Equal("Büyütülecek dosya verilmedi.", ErrorMessage(await Call(_bridge, new BridgeRequest { Action = "enqueue_job", Paths = [] })));
        Assert.Contains("aynı anda", ErrorMessage(await Call(_bridge, new BridgeRequest { Action = "enqueue_job", Paths = [png], Scale = 2, TargetWidth = 500 })));
        Assert.Contains("Ölçek", ErrorMessage(await Call(_bridge, new BridgeRequest { Action = "enqueue_job", Paths = [png], Scale = 8 })));
        // A blank path after a good one is refused, and the good one's job still runs.
        Assert.StartsWith("Kaynak yol boş olamaz.", ErrorMessage(await Call(_bridge, new BridgeRequest { Action = "enqueue_job", Paths = [png, " "], Scale = 2 })));
        // The fresh bridge holds only this test's jobs, so entry 0 is the job for the good path,
        // queued before the blank one was refused.
        var before = Result(await Call(_bridge, new BridgeRequest { Action = "get_queue_state" })).GetProperty("jobs")[0];
        Assert.Equal("completed", (await _pushed.WhenFinished(before.GetProperty("jobId").GetString()!)).GetProperty("status").GetString());
        // Unknown actions are answered with an English message that names the action.
        Assert.Equal("Unknown request: resize", ErrorMessage(await Call(_bridge, new BridgeRequest { Action = "resize" })));
        // For open_in_folder, an unknown job id is reported as a missing file rather than a
        // missing job.
        Assert.Equal("Dosya bulunamadı.", ErrorMessage(await Call(_bridge, new BridgeRequest { Action = "open_in_folder", JobId = Guid.NewGuid().ToString() })));

        var broken = Path.Combine(folder, "bozuk.png");
        // A text file with a .png name passes enqueueing and fails only when its job runs.
        File.WriteAllText(broken, "bu bir görsel değil");
        var job = Result(await Call(_bridge, new BridgeRequest { Action = "enqueue_job", Paths = [broken], Scale = 2 })).GetProperty("jobs")[0];
        var failed = await _pushed.WhenFinished(job.GetProperty("jobId").GetString()!);
        Assert.Equal("failed", failed.GetProperty("status").GetString());
        Assert.False(string.IsNullOrWhiteSpace(failed.GetProperty("error").GetString()));
        // Only the broken source matches bozuk*, so the failed job left no output behind.
        Assert.Single(Directory.GetFiles(folder, "bozuk*"));
    }

    [Fact]
    public async Task ThumbnailIsAJpegDataUrlThatFitsInsideTheBox()
    {
        var path = Image(NewFolder(), "genis.png", 1000, 600);
        var dataUrl = Result(await Call(_bridge, new BridgeRequest { Action = "get_thumbnail", Path = path })).GetProperty("dataUrl").GetString()!;
        Assert.StartsWith("data:image/jpeg;base64,", dataUrl);
        // Strips the data URL prefix and decodes the Base64 body so the JPEG header can be read.
        var thumbnail = new ImageMagick.MagickImageInfo(Convert.FromBase64String(dataUrl["data:image/jpeg;base64,".Length..]));
        // The 1000×600 source is fitted into a 480 box on its longest edge with the ratio kept:
        // 600 × 480 / 1000 = 288.
        Assert.Equal((480u, 288u, ImageMagick.MagickFormat.Jpeg), (thumbnail.Width, thumbnail.Height, thumbnail.Format));

        Assert.Equal("Dosya bulunamadı.", ErrorMessage(await Call(_bridge, new BridgeRequest { Action = "get_thumbnail", Path = path + ".yok" })));
    }

    [Fact]
    public async Task AppInfoAnswersTheBuildVersion()
    {
        var version = Result(await Call(_bridge, new BridgeRequest { Action = "app_info" })).GetProperty("version").GetString();
        // The answered version is the first three parts of the version of the assembly that holds
        // ScalioOptions.
        Assert.Equal(typeof(ScalioOptions).Assembly.GetName().Version!.ToString(3), version);
    }

    [Fact]
    public async Task SupportBundleAndLogFolderAreAnswered()
    {
        // Logs a marker first so the bundle can be shown to include current log lines.
        ScalioLog.Info("test", "destek-işareti");
        var path = Result(await Call(_bridge, new BridgeRequest { Action = "create_support_bundle" })).GetProperty("path").GetString()!;
        // The bundle file is written into the log directory.
        Assert.Equal(ScalioLog.Directory, Path.GetDirectoryName(path));
        var text = File.ReadAllText(path);
        Assert.Contains($"Sürüm      : {UpdateChecker.CurrentVersion}", text);
        // The bundle reports a portable install whose data root sits under the app's base
        // directory, and the log folder answered below is inside that root.
        Assert.Contains("Taşınabilir: evet", text);
        Assert.Contains($"Veri kökü  : {Path.Combine(AppContext.BaseDirectory, "data")}", text);
        Assert.Contains("destek-işareti", text);

        var directory = Result(await Call(_bridge, new BridgeRequest { Action = "open_log_folder" })).GetProperty("directory").GetString();
        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "data", "logs"), directory);
    }

    [Fact]
    public async Task OpenUrlAcceptsOnlyTheVendorsHosts()
    {
        Result(await Call(_bridge, new BridgeRequest { Action = "open_url", Url = "https://help.vendor-site.example/scalio" }));
        // An HTTPS address on a subdomain of the vendor's host is accepted. A host that only ends
        // with the same text without the dot, the file and javascript schemes, and a null URL all
        // get the same refusal.
        foreach (var url in new[] { "https://xvendor-site.example/", "file:///etc/passwd", "javascript:alert(1)", null })
        {
            Assert.Equal("Bu adres açılamıyor.", ErrorMessage(await Call(_bridge, new BridgeRequest { Action = "open_url", Url = url })));
        }
    }

    [Fact]
    public async Task CheckUpdateReadsTheFeedAndReportsAnUnreachableOne()
    {
        var port = FreePort();
        using var feed = new HttpListener();
        feed.Prefixes.Add($"http://127.0.0.1:{port}/");
        feed.Start();
        // A local HttpListener on a free port answers exactly one request with a feed whose
        // version is far above the current one.
        var served = Task.Run(async () =>
        {
            var context = await feed.GetContextAsync();
            var body = Encoding.UTF8.GetBytes("""{ "version": "99.2.0", "url": "https://vendor-site.example/indir" }""");
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });
        // UpdateUrl is static and shared by all tests, so it is changed only inside try and
        // restored in finally.
        var previous = ScalioOptions.UpdateUrl;
        try
        {
            ScalioOptions.UpdateUrl = $"http://127.0.0.1:{port}/latest.json";
            var update = Result(await Call(_bridge, new BridgeRequest { Action = "check_update" }));
            // Awaiting the server task confirms the request actually reached the local feed.
            await served;
            Assert.Equal(UpdateChecker.CurrentVersion, update.GetProperty("currentVersion").GetString());
            Assert.Equal("99.2.0", update.GetProperty("latestVersion").GetString());
            // 99.2.0 is higher than the current version, so an update is reported along with the
            // feed's URL.
            Assert.True(update.GetProperty("updateAvailable").GetBoolean());
            Assert.Equal("https://vendor-site.example/indir", update.GetProperty("url").GetString());

            // Nothing listens on a second free port, so the connection fails and the bridge
            // answers with an error message instead of throwing.
            ScalioOptions.UpdateUrl = $"http://127.0.0.1:{FreePort()}/latest.json";
            Assert.NotEmpty(ErrorMessage(await Call(_bridge, new BridgeRequest { Action = "check_update" })));
        }
        finally
        {
            ScalioOptions.UpdateUrl = previous;
        }
    }

    /// <summary>
    /// Binding to port 0 lets the OS pick an unused loopback port; the listener is disposed on
    /// return, which leaves the port free for the caller.
    /// </summary>
    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
