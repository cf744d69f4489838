using Scalio.Core.Diagnostics;

namespace Scalio.Core.Engine;

/// <summary>Orchestrates a single invocation of the upscaling engine. Stateless: any number of runs may be in flight, one per process.</summary>
public sealed class EsrganRunner
{
    private readonly IProcessRunner _runner;

    public EsrganRunner() : this(new ProcessRunner()) { }

    public EsrganRunner(IProcessRunner runner)
    {
        _runner = runner;
    }

    /// <summary>Engine stdout/stderr are streamed to <see cref="ScalioLog"/> as sanitized lines at <see cref="ScalioLog.Debug"/> level.</summary>
    public async Task RunAsync(string enginePath, string modelsPath, string inputPath, string outputPath, EsrganModel model, int scale, int? tileSize = null, CancellationToken cancellationToken = default)
    {
        // Paths are compared after full resolution and ignoring case, so "a.png" and ".\A.PNG"
        // count as the same file and are rejected before anything runs.
        if (string.Equals(Path.GetFullPath(inputPath), Path.GetFullPath(outputPath), StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("Çıktı, kaynak dosyanın üzerine yazamaz.", nameof(outputPath));
        if (!File.Exists(enginePath))
            throw new EngineFailedException("Görsel büyütme motoru bulunamadı.");
        if (!File.Exists(inputPath))
            throw new EngineFailedException("Kaynak görsel bulunamadı.");

        var modelName = model.ToModelName();

        // Engine, models, input and output paths are replaced with placeholders in every line of engine output.
        var sanitize = BuildSanitizer(enginePath, modelsPath, inputPath, outputPath);

        // An out-of-memory failure is retried once with a smaller tile.
        var attemptTile = tileSize;
        const int maxAttempts = 2;

        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            // Checked before each attempt so a cancellation between the first failure and the
            // retry starts no second process.
            cancellationToken.ThrowIfCancellationRequested();

            // Fresh per attempt: only the current attempt's stderr decides out-of-memory and forms
            // the error message.
            var stderrLines = new List<string>();
            var request = new ProcessRunRequest
            {
                FileName = enginePath,
                Arguments = EsrganArguments.Build(inputPath, outputPath, modelName, modelsPath, scale, attemptTile),
            };

            // A file left at the output path by an earlier run is removed first, so only this
            // attempt's output can pass the success check below.
            if (File.Exists(outputPath)) File.Delete(outputPath);

            ScalioLog.Info(nameof(EsrganRunner), $"deneme {attempt}/{maxAttempts} · model={modelName} · ölçek={scale} · tile={attemptTile?.ToString() ?? "auto"}");

            // Only stderr is collected for failure analysis; stdout is logged and then dropped.
            var result = await _runner.RunAsync(
                request,
                onStdOut: line => ScalioLog.Debug("EsrganRunner", sanitize(line)),
                onStdErr: line => { stderrLines.Add(line); ScalioLog.Debug("EsrganRunner", sanitize(line)); },
                cancellationToken)
                .ConfigureAwait(false);

            // A cancelled run is reported as cancellation even if a partial output file exists.
            if (result.Cancelled)
                throw new OperationCanceledException(cancellationToken);

            // The output file's existence and non-zero size are the success criteria, checked ahead of the exit code.
            if (File.Exists(outputPath) && new FileInfo(outputPath).Length > 0)
            {
                ScalioLog.Info(nameof(EsrganRunner), "tamamlandı");
                return;
            }

            var output = string.Join('\n', stderrLines);
            var outOfMemory = IsOutOfMemory(output);

            // With maxAttempts of 2 the ladder is used once, e.g. an auto tile becomes 400, or 300
            // becomes 200.
            if (outOfMemory && attempt < maxAttempts)
            {
                attemptTile = NextSmallerTile(attemptTile);
                ScalioLog.Warn(nameof(EsrganRunner), $"bellek yetersiz, tile={attemptTile} ile yeniden deneniyor");
                continue;
            }

            if (outOfMemory)
                throw new EngineOutOfMemoryException("Motor bellek yetersizliği nedeniyle başarısız oldu (daha küçük tile ile de denendi).");

            // The raw stderr is sanitized before it becomes an exception message, so user paths
            // never reach the caller.
            var message = sanitize(output);
            throw new EngineFailedException(message.Length > 0 ? message : $"Motor başarısız oldu (çıkış kodu {result.ExitCode}).");
        }

        // Reached only if the loop exits without returning or throwing, which the branches above
        // do not allow.
        throw new EngineFailedException("Motor başarısız oldu.");
    }

    /// <summary>Case-insensitive match against the known out-of-memory messages.</summary>
    private static bool IsOutOfMemory(string stderr)
    {
        // Lowercased once so every marker below is matched case-insensitively.
        var output = stderr.ToLowerInvariant();
        return output.Contains("out of memory") || output.Contains("outofmemory") || output.Contains("vkallocatememory") || output.Contains("cudamalloc") || output.Contains("failed to allocate");
    }

    /// <summary>Halving ladder: 400 when the engine chose its own tile, then 200, then 100, then halves down to a floor of 32.</summary>
    private static int NextSmallerTile(int? current)
    {
        if (current is null) return 400;
        // Example: 300 becomes 200, 150 becomes 100, 64 becomes 32, and 32 stays at 32.
        if (current > 200) return 200;
        if (current > 100) return 100;
        return Math.Max(32, current.Value / 2);
    }

    /// <summary>
    /// Input and output are replaced before the models and engine paths; if one path contains
    /// another, the order decides which placeholder wins.
    /// </summary>
    private static Func<string, string> BuildSanitizer(string enginePath, string modelsPath, string inputPath, string outputPath) => line =>
        line.Replace(inputPath, "<input>", StringComparison.OrdinalIgnoreCase)
            .Replace(outputPath, "<output>", StringComparison.OrdinalIgnoreCase)
            .Replace(modelsPath, "<models>", StringComparison.OrdinalIgnoreCase)
            .Replace(enginePath, "<engine>", StringComparison.OrdinalIgnoreCase);
}
