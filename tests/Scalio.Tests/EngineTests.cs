/*
 * Tests the ESRGAN engine layer: GpuProbe against the real engine binary, and EsrganRunner against
 * RecordingProcessRunner, a scripted IProcessRunner that records each argument line. The scripted
 * stderr drives how the runner classifies a run. Out-of-memory text triggers exactly one retry
 * with a smaller tile, and other failures become EngineFailedException with user paths masked.
 * Cancellation and bad paths stop the run either before or after the process.
 */
using Scalio.Core.Engine;
using Xunit;
using static Scalio.Tests.TestSupport;

namespace Scalio.Tests;

public class EngineTests
{
    [Fact]
    public async Task GpuProbeRunsTheEngineAndExplainsWhatIsMissing()
    {
        var probe = new GpuProbe();
        Assert.Equal(GpuAvailability.Available, (await probe.ProbeAsync(EngineExe, ModelsFolder)).Availability);

        var missingEngine = await probe.ProbeAsync(EngineExe + ".yok", ModelsFolder);
        Assert.Equal((GpuAvailability.Unavailable, "Görsel büyütme motoru bulunamadı."), (missingEngine.Availability, missingEngine.Message));
        Assert.Equal("Motor model dosyaları bulunamadı.", (await probe.ProbeAsync(EngineExe, ModelsFolder + "-yok")).Message);
        // A models folder that exists but holds no models still gets past the missing-models check
        // and ends with the generic not-working message.
        Assert.Equal("Bu bilgisayarda görsel büyütme çalışmıyor.", (await probe.ProbeAsync(EngineExe, NewFolder())).Message);
    }

    /// <summary>Stands in for the engine process: each call plays the next scripted stderr and may write the output.</summary>
    private sealed class RecordingProcessRunner(params (string StdErr, bool WritesOutput)[] script) : IProcessRunner
    {
        public List<string> Arguments { get; } = new();
        public bool Cancels { get; init; }

        public Task<ProcessRunResult> RunAsync(ProcessRunRequest request, Action<string> onStdOut, Action<string> onStdErr, CancellationToken cancellationToken)
        {
            // Indexes the script by the number of earlier calls, so the nth call plays the nth
            // entry; with an empty script, any call throws.
            var (stdErr, writesOutput) = script[Arguments.Count];
            Arguments.Add(request.Arguments);
            foreach (var line in stdErr.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                onStdErr(line);
            if (writesOutput)
                File.WriteAllText(Output, "png");
            // The exit code is 0 only when output was written and 3 otherwise, and Cancelled
            // mirrors Cancels.
            return Task.FromResult(new ProcessRunResult { ExitCode = writesOutput ? 0 : 3, Cancelled = Cancels });
        }
    }

    private static readonly string Folder = NewFolder();
    private static readonly string Engine = Path.Combine(Folder, "engine.exe");
    private static readonly string Input = Image(Folder, "input.png", 8, 8);
    private static readonly string Output = Path.Combine(Folder, "output.png");

    /// <summary>
    /// Static field initializers run before this body, so Folder exists when the empty engine file
    /// is created to pass the existence check.
    /// </summary>
    static EngineTests() => File.WriteAllText(Engine, "");

    /// <summary>
    /// Always uses the anime model at scale 4, optionally starting with a tile size.
    /// </summary>
    private static Task Run(RecordingProcessRunner runner, int? tile = null, CancellationToken cancellationToken = default) =>
        new EsrganRunner(runner).RunAsync(Engine, ModelsFolder, Input, Output, EsrganModel.Anime, 4, tile, cancellationToken);

    [Theory]
    [InlineData(null, 400)]
    [InlineData(300, 200)]
    [InlineData(150, 100)]
    [InlineData(64, 32)]
    [InlineData(32, 32)]
    public async Task OutOfMemoryIsRetriedOnceWithASmallerTile(int? tile, int retryTile)
    {
        // The first call fails with an out-of-memory line, and the second succeeds.
        var runner = new RecordingProcessRunner(("vkAllocateMemory failed", false), ("", true));
        await Run(runner, tile);
        Assert.Equal(2, runner.Arguments.Count);
        Assert.Contains("-n realesrgan-x4plus-anime", runner.Arguments[0]);
        // With no tile given, the first run passes no -t at all.
        Assert.Equal(tile is null, !runner.Arguments[0].Contains(" -t "));
        // The cases show the retry tile as the next step below the current one among 400, 200, 100
        // and 32. For example, 300 goes to 200, 150 to 100 and 64 to 32, while 32 stays 32 and no
        // tile starts at 400.
        Assert.EndsWith($"-s 4 -t {retryTile}", runner.Arguments[1]);
    }

    [Fact]
    public async Task FailuresBecomeEngineErrorsWithoutUserPaths()
    {
        // Both lines count as out of memory; once the single retry fails too, the run gives up
        // with EngineOutOfMemoryException.
        var outOfMemory = new RecordingProcessRunner(("Out Of Memory", false), ("failed to allocate 64 MB", false));
        await Assert.ThrowsAsync<EngineOutOfMemoryException>(() => Run(outOfMemory));
        Assert.Equal(2, outOfMemory.Arguments.Count);

        var failed = new RecordingProcessRunner(($"decode image {Input} failed\nmodel {ModelsFolder}/x.param", false));
        var error = await Assert.ThrowsAsync<EngineFailedException>(() => Run(failed));
        // The input path and models folder in stderr are replaced by <input> and <models> before
        // becoming the message, and a failure that is not out of memory is not retried.
        Assert.Equal("decode image <input> failed\nmodel <models>/x.param", error.Message);
        Assert.Single(failed.Arguments);

        // A file left at the output path by an earlier run is no success when this run fails.
        File.WriteAllText(Output, "eski");
        var silent = await Assert.ThrowsAsync<EngineFailedException>(() => Run(new RecordingProcessRunner(("", false))));
        // With no stderr, the message falls back to the exit code.
        Assert.Equal("Motor başarısız oldu (çıkış kodu 3).", silent.Message);
    }

    [Fact]
    public async Task CancellationAndBadPathsStopTheRun()
    {
        // A runner reporting Cancelled becomes OperationCanceledException even though output was
        // written.
        await Assert.ThrowsAsync<OperationCanceledException>(() => Run(new RecordingProcessRunner(("", true)) { Cancels = true }));

        var notStarted = new RecordingProcessRunner();
        // A token cancelled beforehand stops the run before any process starts; ThrowsAny also
        // accepts derived cancellation types.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Run(notStarted, cancellationToken: new CancellationToken(true)));
        // An output path equal to the input apart from letter case is refused before any process
        // runs.
        await Assert.ThrowsAsync<ArgumentException>(() => new EsrganRunner(notStarted).RunAsync(
            Engine, ModelsFolder, Input, Input.ToUpperInvariant(), EsrganModel.Photo, 4));
        var noEngine = await Assert.ThrowsAsync<EngineFailedException>(() => new EsrganRunner(notStarted).RunAsync(
            Engine + ".yok", ModelsFolder, Input, Output, EsrganModel.Photo, 4));
        Assert.Equal("Görsel büyütme motoru bulunamadı.", noEngine.Message);
        // The empty Arguments list shows that none of these failures ever reached the process
        // runner.
        Assert.Empty(notStarted.Arguments);
    }
}
