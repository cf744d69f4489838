/*
 * Adapts the upscale engine interface to an EsrganRunner: the engine and models paths are fixed at
 * construction, and each UpscaleAsync call forwards them, with its own arguments unchanged, to
 * RunAsync.
 */
using System.Threading;
using System.Threading.Tasks;
using Scalio.Core.Engine;

namespace Scalio.Core.Pipeline;

/// <summary>
/// <see cref="IUpscaleEngine"/>'i gerçek EsrganRunner'a bağlayan ince geçit.
/// </summary>
public sealed class EsrganUpscaleEngine : IUpscaleEngine
{
    private readonly string _enginePath;
    private readonly string _modelsPath;
    private readonly EsrganRunner _runner;

    public EsrganUpscaleEngine(string enginePath, string modelsPath, EsrganRunner? runner = null)
    {
        _enginePath = enginePath;
        _modelsPath = modelsPath;
        // Uses the given runner, or creates a default one.
        _runner = runner ?? new EsrganRunner();
    }

    public Task UpscaleAsync(
        string inputPath, string outputPath, EsrganModel model, int scale, int? tileSize, CancellationToken cancellationToken)
        => _runner.RunAsync(_enginePath, _modelsPath, inputPath, outputPath, model, scale, tileSize, cancellationToken);
}
