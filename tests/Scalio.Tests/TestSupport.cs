using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.Json;
using ImageMagick;
using Scalio.App.Bridge;
using Scalio.Core;
using Xunit;

// The log folder, the options and the language are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Scalio.Tests;

internal static class TestSupport
{
    /// <summary>The page's JSON: web defaults, as MainWindow serializes.</summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>The engine stand-in and its models/ are copied beside the tests by the build.</summary>
    public static string EngineFolder => AppContext.BaseDirectory;

    public static string EngineExe => Path.Combine(EngineFolder, "realesrgan-ncnn-vulkan.exe");

    public static string ModelsFolder => Path.Combine(EngineFolder, "models");

    [ModuleInitializer]
    internal static void PointAtEngineStandIn() => ScalioOptions.EnginePath = EngineFolder;

    public static string NewFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "scalio-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>Writes a plain image whose format follows the extension.</summary>
    public static string Image(string folder, string name, uint width, uint height)
    {
        var path = Path.Combine(folder, name);
        using var image = new MagickImage(MagickColors.SteelBlue, width, height);
        image.Write(path);
        return path;
    }

    /// <summary>Sends one request and reads the response as the page does: camelCase JSON.</summary>
    public static async Task<JsonElement> Call(UpscaleBridge bridge, BridgeRequest request)
    {
        request.Id ??= Guid.NewGuid().ToString();
        var response = JsonSerializer.SerializeToElement(await bridge.HandleAsync(request), Json);
        Assert.Equal(request.Id, response.GetProperty("id").GetString());
        return response;
    }

    public static JsonElement Result(JsonElement response)
    {
        Assert.True(response.GetProperty("kind").GetString() == "result", response.ToString());
        return response.GetProperty("data");
    }

    public static string ErrorMessage(JsonElement response)
    {
        Assert.Equal("error", response.GetProperty("kind").GetString());
        return response.GetProperty("message").GetString()!;
    }

    public static (uint Width, uint Height, MagickFormat Format) Measure(string path)
    {
        var info = new MagickImageInfo(path);
        return (info.Width, info.Height, info.Format);
    }
}

/// <summary>Collects the bridge's pushed events, as MainWindow forwards them to the page.</summary>
internal sealed class PushedEvents
{
    private readonly ConcurrentDictionary<string, TaskCompletionSource<JsonElement>> _finished = new();

    public PushedEvents(UpscaleBridge bridge) => bridge.SetPushHandler(message =>
    {
        var pushed = JsonSerializer.SerializeToElement(message, TestSupport.Json);
        Assert.Equal("jobUpdated", pushed.GetProperty("event").GetString());
        var job = pushed.GetProperty("data");
        var id = job.GetProperty("jobId").GetString()!;
        Statuses.GetOrAdd(id, _ => new ConcurrentQueue<string>()).Enqueue(job.GetProperty("status").GetString()!);
        if (job.GetProperty("status").GetString() is "completed" or "failed" or "cancelled")
        {
            Finished(id).TrySetResult(job);
        }
    });

    public ConcurrentDictionary<string, ConcurrentQueue<string>> Statuses { get; } = new();

    public Task<JsonElement> WhenFinished(string jobId) => Finished(jobId).Task.WaitAsync(TimeSpan.FromSeconds(60));

    private TaskCompletionSource<JsonElement> Finished(string jobId) =>
        _finished.GetOrAdd(jobId, _ => new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously));
}
