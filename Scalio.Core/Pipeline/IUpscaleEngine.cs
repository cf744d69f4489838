using Scalio.Core.Engine;

namespace Scalio.Core.Pipeline;

/// <summary>The pipeline's single seam with the bundled upscaling engine, so pipeline logic can be tested without it.</summary>
public interface IUpscaleEngine
{
    /// <summary>
    /// tileSize null lets the engine choose its own tile.
    /// </summary>
    Task UpscaleAsync(string inputPath, string outputPath, EsrganModel model, int scale, int? tileSize, CancellationToken cancellationToken);
}
