namespace Scalio.Core;

/// <summary>Process-wide settings; a run or test may point them elsewhere before they are read.</summary>
public static class ScalioOptions
{
    /// <summary>The folder holding `realesrgan-ncnn-vulkan.exe` and `models/`; `engine` beside the program by default.</summary>
    public static string EnginePath { get; set; } = Path.Combine(AppContext.BaseDirectory, "engine");

    /// <summary>The update feed, a JSON document <c>{ "version": "…", "url": "…" }</c>.</summary>
    public static string UpdateUrl { get; set; } = "https://vendor-site.example/scalio/latest.json";
}
