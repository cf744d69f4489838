/*
 * Turns one UpscaleJob into one written image file. RunAsync checks that the source exists, reads
 * its size to pick a tile size and runs the engine at a fixed 4x into a per-job temp folder. In
 * order, it then rescales to the requested scale or width, optionally center-crops and resizes to
 * a preset, sets format and quality, and writes under a name that does not overwrite an existing
 * file. Deleting the temp folder is attempted in a finally block, whatever the outcome.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ImageMagick;
using Scalio.Core.Engine;

namespace Scalio.Core.Pipeline;

/// <summary>
/// iyileştir → yeniden boyutla → kırp → kaydet zincirini uçtan uca koşturan orkestratör.
/// </summary>
public sealed class UpscalePipeline
{
    private readonly IUpscaleEngine _engine;

    public UpscalePipeline(IUpscaleEngine engine)
    {
        _engine = engine;
    }

    public async Task<UpscaleResult> RunAsync(UpscaleJob job, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(job.SourcePath))
        {
            throw new FileNotFoundException("Kaynak görsel bulunamadı.", job.SourcePath);
        }

        Directory.CreateDirectory(job.OutputFolder);

        // The source width and height read here drive both tile sizing and the later Scale resize.
        var sourceInfo = new MagickImageInfo(job.SourcePath);
        var tileSize = TileSizer.Suggest((int)sourceInfo.Width, (int)sourceInfo.Height);

        // A new GUID folder per run keeps repeated jobs from sharing the engine's intermediate
        // file.
        var tempDirectory = Path.Combine(Path.GetTempPath(), "Scalio", "jobs", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(tempDirectory);
        var engineOutput = Path.Combine(tempDirectory, "engine-output.png");

        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The engine is always asked for 4x; other scales are produced afterwards by
            // resampling.
            await _engine.UpscaleAsync(
                job.SourcePath, engineOutput, job.Model, scale: 4, tileSize, cancellationToken)
                .ConfigureAwait(false);

            using var image = new MagickImage(engineOutput);

            if (job.Scale is { } targetScale && targetScale != 4)
            {
                image.FilterType = FilterType.Lanczos;
                // Scale is applied to the source size and not to the engine output: a 1000x600
                // source at scale 2 turns the 4000x2400 engine output into exactly 2000x1200.
                image.Resize(new MagickGeometry((uint)(sourceInfo.Width * targetScale), (uint)(sourceInfo.Height * targetScale))
                {
                    IgnoreAspectRatio = true,
                });
            }

            if (job.TargetWidth is { } targetWidth)
            {
                // Height keeps the current aspect ratio and is at least 1: 4000x2400 with target
                // width 1000 gives round(2400 * 0.25) = 600.
                var targetHeight = (uint)Math.Max(1, Math.Round(image.Height * ((double)targetWidth / image.Width)));
                image.FilterType = FilterType.Lanczos;
                image.Resize(new MagickGeometry((uint)targetWidth, targetHeight)
                {
                    IgnoreAspectRatio = false,
                });
            }

            if (job.Crop is { } crop)
            {
                CropCenterToAspect(image, crop);
            }

            ApplyFormat(image, job.Format, job.Quality);

            var extension = ExtensionFor(job.Format);
            var baseName = Path.GetFileNameWithoutExtension(job.SourcePath);
            var outputPath = ResolveNonCollidingPath(job.OutputFolder, baseName, extension);

            image.Write(outputPath);

            Diagnostics.ScalioLog.Info("UpscalePipeline", "iş tamamlandı");
            return new UpscaleResult(outputPath);
        }
        finally
        {
            try
            {
                Directory.Delete(tempDirectory, recursive: true);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    /// <summary>
    /// Görseli preset'in en-boy oranına göre ortadan kırpar, sonra preset'in tam piksel boyutuna
    /// Lanczos ile yeniden boyutlandırır.
    /// </summary>
    private static void CropCenterToAspect(MagickImage image, CropPreset preset)
    {
        uint cropWidth;
        uint cropHeight;

        // For a 2000x1000 image and ratio 1.0, 2.0 > 1.0, so the height stays 1000, the width
        // becomes 1000 and offsetX is 500.
        if ((double)image.Width / image.Height > preset.AspectRatio)
        {
            // Kaynak göreceli olarak daha geniş: yükseklik tam sığar, genişlik fazla kalır.
            cropHeight = image.Height;
            cropWidth = (uint)Math.Round(image.Height * preset.AspectRatio);
        }
        else
        {
            // Taller or equal ratio: the full width is kept and the height is trimmed.
            cropWidth = image.Width;
            cropHeight = (uint)Math.Round(image.Width / preset.AspectRatio);
        }

        var offsetX = (int)((image.Width - cropWidth) / 2);
        var offsetY = (int)((image.Height - cropHeight) / 2);

        image.Crop(new MagickGeometry(offsetX, offsetY, cropWidth, cropHeight));
        // Clears the page offset left by the crop so that it is not carried into the resize and
        // the written file.
        image.ResetPage();

        image.FilterType = FilterType.Lanczos;
        // The final size is the preset's exact pixel size, whatever the earlier scale or width.
        image.Resize(new MagickGeometry((uint)preset.Width, (uint)preset.Height) { IgnoreAspectRatio = true });
    }

    private static void ApplyFormat(MagickImage image, OutputFormat format, int quality)
    {
        switch (format)
        {
            case OutputFormat.Png:
                image.Format = MagickFormat.Png;
                break;
            case OutputFormat.Jpeg:
                image.Format = MagickFormat.Jpeg;
                // Quality is applied only for JPEG and WebP.
                image.Quality = (uint)quality;
                break;
            case OutputFormat.WebP:
                image.Format = MagickFormat.WebP;
                image.Quality = (uint)quality;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(format), format, null);
        }
    }

    private static string ExtensionFor(OutputFormat format) => format switch
    {
        OutputFormat.Png => ".png",
        OutputFormat.Jpeg => ".jpg",
        OutputFormat.WebP => ".webp",
        _ => throw new ArgumentOutOfRangeException(nameof(format), format, null),
    };

    /// <summary>
    /// Tries baseName plus extension first, then baseName-1, baseName-2 and so on; with photo.png
    /// and photo-1.png present, it returns photo-2.png.
    /// </summary>
    internal static string ResolveNonCollidingPath(string folder, string baseName, string extension)
    {
        var path = Path.Combine(folder, baseName + extension);
        if (!File.Exists(path))
        {
            return path;
        }

        var counter = 1;
        while (true)
        {
            path = Path.Combine(folder, $"{baseName}-{counter}{extension}");
            if (!File.Exists(path))
            {
                return path;
            }

            counter++;
        }
    }
}
