/*
 * Describes one upscale job as an immutable object that can only be built through Create, because
 * the constructor is private. Create rejects blank source or output paths and requires exactly one
 * of scale and target width. It limits scale to 2–4, target width to positive values and quality
 * to 1–100, then copies the arguments into init-only properties.
 */
using System;
using Scalio.Core.Engine;

namespace Scalio.Core.Pipeline;

/// <summary>Bir iyileştirme işinin tam tanımı.</summary>
public sealed class UpscaleJob
{
    public required string SourcePath { get; init; }

    // ESRGAN 4x doğasında sabit; daha küçük bir ölçek gerekiyorsa çıktı sonradan
    // Lanczos ile yeniden küçültülüyor.
    public int? Scale { get; init; }
    public int? TargetWidth { get; init; }
    public required EsrganModel Model { get; init; }
    public required OutputFormat Format { get; init; }
    public int Quality { get; init; } = 90;
    public CropPreset? Crop { get; init; }
    public required string OutputFolder { get; init; }

    /// <summary>
    /// Private so that code outside the class cannot skip the checks in Create; the object
    /// initializer inside Create still sets the required properties.
    /// </summary>
    private UpscaleJob()
    {
    }

    /// <summary>
    /// İş oluşturmanın tek doğrulamalı yolu: ölçek <see cref="Scale"/>/<see cref="TargetWidth"/>'den
    /// tam olarak biriyle (ikisi birden değil) verilmeli; kalite 1-100 arasında olmalı.
    /// </summary>
    public static UpscaleJob Create(
        string sourcePath,
        EsrganModel model,
        OutputFormat format,
        string outputFolder,
        int? scale = null,
        int? targetWidth = null,
        int quality = 90,
        CropPreset? crop = null)
    {
        if (string.IsNullOrWhiteSpace(sourcePath))
        {
            throw new ArgumentException("Kaynak yol boş olamaz.", nameof(sourcePath));
        }

        if (string.IsNullOrWhiteSpace(outputFolder))
        {
            throw new ArgumentException("Çıktı klasörü boş olamaz.", nameof(outputFolder));
        }

        // Together with the next check, this makes scale and target width mutually exclusive:
        // setting both throws, and so does setting neither.
        if (scale is not null && targetWidth is not null)
        {
            throw new ArgumentException("`Scale` ve `TargetWidth` aynı anda verilemez.");
        }

        if (scale is null && targetWidth is null)
        {
            throw new ArgumentException("`Scale` ya da `TargetWidth` verilmelidir.");
        }

        // The pattern only matches a non-null value, so a null scale passes; scale 1 or 5 throws,
        // while 2, 3 and 4 pass.
        if (scale is < 2 or > 4)
        {
            throw new ArgumentOutOfRangeException(nameof(scale), scale, "Ölçek yalnızca 2, 3 ya da 4 olabilir.");
        }

        // A null width likewise passes, while 0 or -10 throws.
        if (targetWidth is <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(targetWidth), targetWidth, "Hedef genişlik pozitif olmalı.");
        }

        if (quality is < 1 or > 100)
        {
            throw new ArgumentOutOfRangeException(nameof(quality), quality, "Kalite 1-100 arasında olmalı.");
        }

        return new UpscaleJob
        {
            SourcePath = sourcePath,
            Scale = scale,
            TargetWidth = targetWidth,
            Model = model,
            Format = format,
            Quality = quality,
            Crop = crop,
            OutputFolder = outputFolder,
        };
    }
}
