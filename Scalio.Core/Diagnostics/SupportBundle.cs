/*
 * Assembles a plain-text support report. It holds a header (version, OS, architecture, runtime,
 * language, portable mode, data root, verbose state), then caller-supplied rows, antivirus status
 * from Windows Security Center, and every log file via ScalioLog.ReadAll. Build returns the text,
 * and Write saves it into the log folder as a timestamped .txt file. The version and security
 * lookups fall back to placeholder text on failure, but errors from saving the file propagate out
 * of Write.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Scalio.Core.Diagnostics;

/// <summary>Produces a single file that a user can attach to a support reply.</summary>
public static class SupportBundle
{
    /// <returns>The written file's full path.</returns>
    public static string Write(IReadOnlyDictionary<string, string>? extra = null)
    {
        // The name has one-second resolution, so two bundles written in the same second share a
        // path and the later one replaces the earlier.
        var path = Path.Combine(ScalioLog.Directory, $"scalio-destek-{DateTime.Now:yyyyMMdd-HHmmss}.txt");
        File.WriteAllText(path, Build(extra), Encoding.UTF8);
        return path;
    }

    public static string Build(IReadOnlyDictionary<string, string>? extra = null)
    {
        var text = new StringBuilder();
        // Labels are padded to 11 characters so the values line up; extra rows use the same width
        // through {key,-11}, and a longer key pushes its colon to the right.
        text.AppendLine("Scalio destek paketi").AppendLine("════════════════════════════════════════════")
            .AppendLine($"Üretildi   : {DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss zzz}")
            .AppendLine($"Sürüm      : {Version()}")
            .AppendLine($"Windows    : {Environment.OSVersion.VersionString}")
            .AppendLine($"Mimari     : {RuntimeInformation.OSArchitecture}")
            .AppendLine($".NET       : {Environment.Version}")
            .AppendLine($"Dil        : {Localization.Strings.Language}")
            .AppendLine($"Taşınabilir: {(ScalioPaths.IsPortable ? "evet" : "hayır")}")
            .AppendLine($"Veri kökü  : {ScalioPaths.DataRoot}")
            .AppendLine($"Ayrıntı    : {(ScalioLog.VerboseEnabled ? "açık" : "kapalı")}");

        // Extra state supplied by the caller.
        if (extra is not null)
            foreach (var (key, value) in extra)
                text.AppendLine($"{key,-11}: {value}");

        text.AppendLine().AppendLine("Güvenlik yazılımı").AppendLine("────────────────────────")
            .AppendLine(SecurityProducts());
        text.AppendLine().AppendLine("Günlük").AppendLine("────────────────────────");
        // The log text is appended last and is not trimmed, so the bundle grows with the current
        // file and up to three archives.
        text.Append(ScalioLog.ReadAll());
        return text.ToString();
    }

    private static string Version()
    {
        // Derives the version the same way as ScalioLog.Start, with its own guard because nothing
        // around this call catches errors.
        try { return System.Diagnostics.FileVersionInfo.GetVersionInfo(Environment.ProcessPath ?? typeof(SupportBundle).Assembly.Location).ProductVersion?.Split('+')[0] ?? "?"; }
        catch { return "?"; }
    }

    /// <summary>Lists antivirus products registered with Windows Security Center and whether real-time protection is on.</summary>
    private static string SecurityProducts()
    {
        // Checked first, so the System.Management query below runs only on Windows.
        if (!OperatingSystem.IsWindows()) return "(yalnız Windows)";
        try
        {
            using var searcher = new System.Management.ManagementObjectSearcher(@"root\SecurityCenter2", "SELECT displayName, productState FROM AntiVirusProduct");
            var lines = new List<string>();
            foreach (System.Management.ManagementBaseObject product in searcher.Get())
            {
                var name = product["displayName"]?.ToString() ?? "?";
                var state = product["productState"];
                // Tests bit 0x10 of the value shifted right by 8. For productState 4096, 4096 >> 8
                // is 16 and 16 & 0x10 is 16, so protection shows as on. For 256 the result is 1 &
                // 0x10 = 0, so it shows as off. A missing value also counts as off.
                var realtime = state is not null && ((Convert.ToInt32(state) >> 8) & 0x10) != 0;
                lines.Add("  " + name + " · gerçek zamanlı koruma: " + (realtime ? "AÇIK" : "kapalı"));
            }
            // Products are joined one per line; an empty query result gets a placeholder line
            // instead of a blank section.
            return lines.Count > 0 ? string.Join('\n', lines) : "  (kayıtlı ürün yok)";
        }
        catch (Exception exception) { return "  (okunamadı: " + exception.Message + ")"; }
    }
}
