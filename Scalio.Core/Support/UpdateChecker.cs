using System.Net.Http.Json;
using System.Reflection;

namespace Scalio.Core.Support;

/// <summary>Sürüm denetiminin sonucu; arayüze camelCase JSON olarak gider.</summary>
public sealed record UpdateCheckResult(string CurrentVersion, string LatestVersion, bool UpdateAvailable, string? Url);

/// <summary>Compares the running version with the vendor's update feed at <see cref="ScalioOptions.UpdateUrl"/>.</summary>
public sealed class UpdateChecker
{
    private static readonly HttpClient Http = new();

    /// <summary>The product version from the build; text after '+' is dropped, as in the log header.</summary>
    public static string CurrentVersion { get; } =
        typeof(UpdateChecker).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0] ?? "?";

    /// <summary>Fetches the feed; a network or format failure is left to the caller.</summary>
    public async Task<UpdateCheckResult> CheckAsync()
    {
        var feed = await Http.GetFromJsonAsync<Feed>(ScalioOptions.UpdateUrl).ConfigureAwait(false)
            ?? throw new InvalidDataException("Güncelleme bilgisi boş.");
        var latest = feed.Version ?? throw new InvalidDataException("Güncelleme bilgisinde sürüm yok.");
        return new UpdateCheckResult(CurrentVersion, latest, Version.Parse(latest) > Version.Parse(CurrentVersion), feed.Url);
    }

    private sealed record Feed(string? Version, string? Url);
}
