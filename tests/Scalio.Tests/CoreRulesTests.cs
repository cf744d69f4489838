/*
 * Checks core rules that need no engine: the limits UpscaleJob.Create enforces, the tile size
 * chosen from image dimensions, and how localized strings fall back. Strings.Language is static,
 * so the test restores English in finally.
 */
using Scalio.Core.Engine;
using Scalio.Core.Localization;
using Scalio.Core.Pipeline;
using Xunit;

namespace Scalio.Tests;

public class CoreRulesTests
{
    [Fact]
    public void UpscaleJobCreateAcceptsExactlyOneSizeAndAValidQuality()
    {
        // Exactly one of scale and target width is allowed, and the crop and quality pass through
        // unchanged.
        var job = UpscaleJob.Create("a.png", EsrganModel.Anime, OutputFormat.WebP, "out", targetWidth: 800, quality: 75, crop: CropPresets.Hero);
        Assert.Equal((null, 800, 75, CropPresets.Hero), (job.Scale, job.TargetWidth, job.Quality, job.Crop));
        Assert.Equal(3, UpscaleJob.Create("a.png", EsrganModel.Photo, OutputFormat.Png, "out", scale: 3).Scale);

        // A blank source, an empty output folder, both sizes or neither size are argument errors.
        // A scale outside 2 to 4, a width of 0 and a quality outside 1 to 100 are out-of-range
        // errors.
        Assert.Throws<ArgumentException>(() => UpscaleJob.Create(" ", EsrganModel.Photo, OutputFormat.Png, "out", scale: 2));
        Assert.Throws<ArgumentException>(() => UpscaleJob.Create("a.png", EsrganModel.Photo, OutputFormat.Png, "", scale: 2));
        Assert.Throws<ArgumentException>(() => UpscaleJob.Create("a.png", EsrganModel.Photo, OutputFormat.Png, "out", scale: 2, targetWidth: 100));
        Assert.Throws<ArgumentException>(() => UpscaleJob.Create("a.png", EsrganModel.Photo, OutputFormat.Png, "out"));
        Assert.Throws<ArgumentOutOfRangeException>(() => UpscaleJob.Create("a.png", EsrganModel.Photo, OutputFormat.Png, "out", scale: 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => UpscaleJob.Create("a.png", EsrganModel.Photo, OutputFormat.Png, "out", scale: 5));
        Assert.Throws<ArgumentOutOfRangeException>(() => UpscaleJob.Create("a.png", EsrganModel.Photo, OutputFormat.Png, "out", targetWidth: 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => UpscaleJob.Create("a.png", EsrganModel.Photo, OutputFormat.Png, "out", scale: 2, quality: 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => UpscaleJob.Create("a.png", EsrganModel.Photo, OutputFormat.Png, "out", scale: 2, quality: 101));
    }

    [Theory]
    [InlineData(4000, 3000, null)]
    [InlineData(4001, 100, 400)]
    [InlineData(100, 8000, 400)]
    [InlineData(100, 8001, 200)]
    public void TileSizerSuggestsByTheLongestEdge(int width, int height, int? expected) =>
        Assert.Equal(expected, TileSizer.Suggest(width, height));

    [Fact]
    public void StringsFallBackToEnglishThenToTheKey()
    {
        try
        {
            Strings.Language = "tr";
            Assert.Equal("Bilinmeyen hata.", Strings.Get("elevation.unknown_error"));
            // Arguments are formatted into the text, here the exit code 5.
            Assert.Equal("Yardımcı süreç sonuç yazmadan kapandı (çıkış kodu 5). Antivirüs yazılımı onu durdurmuş olabilir.", Strings.Get("elevation.died", 5));

            // An unsupported language such as de is not kept: the setter falls back to en, and
            // null does the same.
            Strings.Language = "de";
            Assert.Equal("en", Strings.Language);
            Assert.Equal("Unknown error.", Strings.Get("elevation.unknown_error"));
            Strings.Language = null!;
            Assert.Equal("en", Strings.Language);

            // A key missing in every language comes back as the key itself.
            Assert.Equal("no.such.key", Strings.Get("no.such.key"));
            // The progress text cannot be formatted with the single argument given, so
            // FormatException escapes instead of a partial string coming back.
            Assert.Throws<FormatException>(() => Strings.Get("elevation.progress", 50));
        }
        finally
        {
            Strings.Language = "en";
        }
    }
}
