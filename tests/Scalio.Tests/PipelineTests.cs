/*
 * Runs UpscalePipeline with the real ESRGAN engine on small generated images and measures the
 * files it writes. It checks size from scale or target width, exact crop preset sizes, encoding
 * and extension from the output format, and names that never collide. The last test drives
 * UpscaleQueue and shows which jobs a single RunAsync pass picks up.
 */
using ImageMagick;
using Scalio.Core.Engine;
using Scalio.Core.Pipeline;
using Xunit;
using static Scalio.Tests.TestSupport;

namespace Scalio.Tests;

public class PipelineTests
{
    private readonly UpscalePipeline _pipeline = new(new EsrganUpscaleEngine(EngineExe, ModelsFolder));
    /// <summary>
    /// xUnit makes a new instance per test, so each test writes into its own folder.
    /// </summary>
    private readonly string _folder = NewFolder();

    /// <summary>
    /// Builds each job with the photo model, quality 90 and an out subfolder, and returns only the
    /// output path.
    /// </summary>
    private async Task<string> Run(string source, OutputFormat format = OutputFormat.Png, int? scale = null, int? width = null, CropPreset? crop = null) =>
        (await _pipeline.RunAsync(UpscaleJob.Create(source, EsrganModel.Photo, format, Path.Combine(_folder, "out"), scale, width, 90, crop))).OutputPath;

    [Fact]
    public async Task ScaleAndTargetWidthAreAppliedToTheSource()
    {
        var source = Image(_folder, "kaynak.png", 40, 30);
        Assert.Equal((80u, 60u), Size(await Run(source, scale: 2)));
        Assert.Equal((120u, 90u), Size(await Run(source, scale: 3)));
        Assert.Equal((160u, 120u), Size(await Run(source, scale: 4)));
        // A target width keeps the aspect ratio: 30 × 100 / 40 = 75.
        Assert.Equal((100u, 75u), Size(await Run(source, width: 100)));
    }

    public static TheoryData<CropPreset> Presets =>
        new() { CropPresets.Hero, CropPresets.Card, CropPresets.InstagramPortrait, CropPresets.OpenGraph };

    [Theory]
    [MemberData(nameof(Presets))]
    public async Task EachCropGivesThePresetsExactSize(CropPreset preset)
    {
        var source = Image(_folder, "kaynak.png", 70, 50);
        // The 70×50 source is scaled to 140×100, yet the output is exactly the preset's size.
        Assert.Equal(((uint)preset.Width, (uint)preset.Height), Size(await Run(source, scale: 2, crop: preset)));
    }

    [Fact]
    public async Task FormatDecidesTheEncodingAndTheExtensionAndNamesNeverCollide()
    {
        var source = Image(_folder, "kaynak.bmp", 20, 10);
        var png = await Run(source, OutputFormat.Png, scale: 2);
        var jpeg = await Run(source, OutputFormat.Jpeg, scale: 2);
        var webp = await Run(source, OutputFormat.WebP, scale: 2);
        var again = await Run(source, OutputFormat.Png, scale: 2);

        // The extension follows the format, so only the second PNG collides and gets -1.
        Assert.Equal(["kaynak.png", "kaynak.jpg", "kaynak.webp", "kaynak-1.png"], new[] { png, jpeg, webp, again }.Select(Path.GetFileName));
        Assert.Equal([MagickFormat.Png, MagickFormat.Jpeg, MagickFormat.WebP], new[] { png, jpeg, webp }.Select(path => Measure(path).Format));
        await Assert.ThrowsAsync<FileNotFoundException>(() => Run(Path.Combine(_folder, "yok.png"), scale: 2));
    }

    [Fact]
    public async Task QueueRunsEachJobOnceAndKeepsJobsAddedDuringARunForTheNext()
    {
        var queue = new UpscaleQueue(_pipeline);
        var job = UpscaleJob.Create(Image(_folder, "sıra.png", 20, 10), EsrganModel.Photo, OutputFormat.Png, Path.Combine(_folder, "out"), 2);
        var statuses = new List<JobStatus>();
        queue.StatusChanged += (_, e) =>
        {
            statuses.Add(e.Status);
            // On the second event, Processing, the same job is enqueued again. Its Queued event
            // comes before the first Completed, and the first RunAsync does not run it; the second
            // RunAsync does.
            if (statuses.Count == 2) queue.Enqueue(job);
        };

        queue.Enqueue(job);
        await queue.RunAsync();
        await queue.RunAsync();

        Assert.Equal([JobStatus.Queued, JobStatus.Processing, JobStatus.Queued, JobStatus.Completed, JobStatus.Processing, JobStatus.Completed], statuses);
        // Two files show the job ran exactly twice.
        Assert.Equal(2, Directory.GetFiles(Path.Combine(_folder, "out")).Length);
    }

    private static (uint, uint) Size(string path)
    {
        var (width, height, _) = Measure(path);
        return (width, height);
    }
}
