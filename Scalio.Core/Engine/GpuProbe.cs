/*
 * Checks whether upscaling works on this machine by upscaling a tiny generated image with the real
 * engine. ProbeAsync first checks for the engine file and the model folder. It then writes an 8×8
 * white PNG into a fresh temp folder and runs the engine through IProcessRunner with the photo
 * model at 2× and tile 32. The result is Available only if a non-empty output file appears.
 * Otherwise an Unavailable result carries a message chosen from stderr keywords, and the temp
 * folder's deletion is attempted in every outcome.
 */
using ImageMagick;

namespace Scalio.Core.Engine;

public enum GpuAvailability
{
    Available,
    Unavailable,
}

public sealed class GpuProbeResult
{
    public required GpuAvailability Availability { get; init; }

    /// <summary>Plain-Turkish explanation, safe to show directly, on an unavailable result.</summary>
    public string? Message { get; init; }
}

/// <summary>Performs one small real run that verifies the bundled engine, its models, and the GPU/Vulkan path work together.</summary>
public sealed class GpuProbe
{
    private readonly IProcessRunner _runner;

    public GpuProbe() : this(new ProcessRunner()) { }

    public GpuProbe(IProcessRunner runner)
    {
        _runner = runner;
    }

    public async Task<GpuProbeResult> ProbeAsync(string enginePath, string modelsPath, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(enginePath))
            return Unavailable("Görsel büyütme motoru bulunamadı.");
        if (!Directory.Exists(modelsPath))
            return Unavailable("Motor model dosyaları bulunamadı.");

        // A GUID-named folder per probe keeps concurrent probes from sharing input or output
        // files.
        var probeDirectory = Path.Combine(Path.GetTempPath(), "Scalio", "gpuprobe-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(probeDirectory);
        var probeInput = Path.Combine(probeDirectory, "probe.png");
        var outputPath = Path.Combine(probeDirectory, "probe-out.png");

        try
        {
            using (var probe = new MagickImage(MagickColors.White, 8, 8))
                probe.Write(probeInput);

            var stderrLines = new List<string>();
            var request = new ProcessRunRequest
            {
                FileName = enginePath,
                Arguments = EsrganArguments.Build(probeInput, outputPath, EsrganModel.Photo.ToModelName(), modelsPath, scale: 2, tileSize: 32),
            };

            // The returned result is not inspected; as in EsrganRunner, the output file alone
            // decides success.
            await _runner.RunAsync(request, onStdOut: _ => { }, onStdErr: line => { stderrLines.Add(line); }, cancellationToken)
                .ConfigureAwait(false);

            if (File.Exists(outputPath) && new FileInfo(outputPath).Length > 0)
            {
                return new GpuProbeResult { Availability = GpuAvailability.Available };
            }

            return Unavailable(DescribeFailure(stderrLines));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or System.ComponentModel.Win32Exception)
        {
            // Win32Exception covers an executable that cannot be started at all; the user gets a
            // fixed message instead of the system text.
            return Unavailable("Görsel büyütme motoru başlatılamadı.");
        }
        finally
        {
            // Deletion errors are ignored so that cleanup cannot replace the probe's result.
            try { Directory.Delete(probeDirectory, recursive: true); }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { }
        }
    }

    private static GpuProbeResult Unavailable(string message) =>
        new() { Availability = GpuAvailability.Unavailable, Message = message };

    private static string DescribeFailure(List<string> stderrLines)
    {
        // Lowercasing makes the keyword match case-insensitive; for example, a stderr line "No
        // Vulkan device found" contains "vulkan" and selects the graphics-card message.
        var output = string.Join(' ', stderrLines).ToLowerInvariant();
        if (output.Contains("vulkan") || output.Contains("gpu") || output.Contains("device"))
            return "Bu bilgisayarda görsel büyütme çalışmıyor (uyumlu grafik kartı/Vulkan bulunamadı).";
        return "Bu bilgisayarda görsel büyütme çalışmıyor.";
    }
}
