/*
 * Writes timestamped, level-tagged lines to scalio.log in a logs folder under the data root, and
 * reads all log files back as one text. Info, Warn, Error and Debug all funnel into Write, which
 * opens the file for each line under a shared lock. Roll and Clear take the same lock, so no
 * append lands while files are being moved or deleted. Start sets the verbose flag that gates
 * Debug, rolls an oversized file into numbered archives and writes a session header. Until Start
 * runs, Debug lines are dropped.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace Scalio.Core.Diagnostics;

public enum LogLevel
{
    Debug,
    Info,
    Warn,
    Error,
}

/// <summary>Scalio's own file diagnostics, with size-based rolling into a fixed number of archives.</summary>
public static class ScalioLog
{
    /// <summary>2 MB per file before it is rolled into an archive.</summary>
    public const long MaxBytes = 2 * 1024 * 1024;

    /// <summary>
    /// The archives are scalio.1.log (newest) through scalio.3.log (oldest), and each roll discards
    /// the oldest.
    /// </summary>
    private const int KeptArchives = 3;

    /// <summary>Serializes appends, rolls and clears within this process.</summary>
    private static readonly object Gate = new();

    /// <summary>
    /// Filled on the first access to Directory, which also creates the folder; later accesses reuse
    /// the cached path.
    /// </summary>
    private static string? _cachedDirectory;

    public static string Directory => _cachedDirectory ??= EnsureDirectory();

    public static string CurrentFile => Path.Combine(Directory, "scalio.log");

    /// <summary>Set once by <see cref="Start"/> from the presence of `scalio.debug`.</summary>
    public static bool VerboseEnabled { get; private set; }

    /// <summary>Opens a session: notes `scalio.debug`, rolls an oversized log, and writes a header with version and OS. Never throws.</summary>
    public static void Start(string role)
    {
        try
        {
            // Checked only here, so creating or removing scalio.debug takes effect at the next
            // Start.
            VerboseEnabled = File.Exists(Path.Combine(Directory, "scalio.debug"));
            // Rolling before the header means that after a roll, the new session's header is the
            // first line of the fresh file. Size is checked only at Start, so one session can grow
            // the file past MaxBytes.
            Roll();
            // Splitting on '+' drops build metadata from the product version, so 1.2.0+abc becomes
            // 1.2.0; a missing version gives '?'.
            var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Environment.ProcessPath ?? typeof(ScalioLog).Assembly.Location).ProductVersion?.Split('+')[0] ?? "?";
            Write(LogLevel.Info, role, "─────────────────────────────────────────────");
            Write(LogLevel.Info, role, $"Scalio {version} · {Environment.OSVersion.VersionString} · {RuntimeInformation.ProcessArchitecture} · pid {Environment.ProcessId}");
        }
        catch { }
    }

    /// <summary>
    /// The flag is checked on each call, so nothing is formatted or written while verbose mode is
    /// off.
    /// </summary>
    public static void Debug(string source, string message) { if (VerboseEnabled) Write(LogLevel.Debug, source, message); }
    public static void Info(string source, string message) => Write(LogLevel.Info, source, message);
    public static void Warn(string source, string message) => Write(LogLevel.Warn, source, message);

    /// <summary>Appends the exception type, message, Win32 code when present, and stack trace.</summary>
    public static void Error(string source, string message, Exception? exception = null)
    {
        if (exception is null)
        {
            Write(LogLevel.Error, source, message);
            return;
        }
        var detail = new StringBuilder(message).Append(" · ").Append(exception.GetType().Name).Append(": ").Append(exception.Message);
        if (exception is System.ComponentModel.Win32Exception win32)
            detail.Append(" (Win32 ").Append(win32.NativeErrorCode).Append(')');
        // An exception that was created but never thrown has no stack trace, and then only the
        // one-line summary is written.
        if (!string.IsNullOrEmpty(exception.StackTrace))
            detail.Append('\n').Append(exception.StackTrace);
        Write(LogLevel.Error, source, detail.ToString());
    }

    /// <summary>Archives oldest-first, then the current file.</summary>
    public static string ReadAll()
    {
        try
        {
            var text = new StringBuilder();
            // Counts down from 3 so the oldest archive comes first and the text reads in order,
            // ending with the current file.
            for (var index = KeptArchives; index >= 1; index--)
            {
                var archive = Path.Combine(Directory, $"scalio.{index}.log");
                if (File.Exists(archive)) text.Append(ReadShared(archive));
            }
            text.Append(ReadShared(CurrentFile));
            return text.ToString();
        }
        catch (Exception exception)
        {
            // A read error becomes the returned text instead of an exception, so a support bundle
            // can still be built.
            return "(günlük okunamadı: " + exception.Message + ")";
        }
    }

    public static void Clear()
    {
        lock (Gate)
        {
            try
            {
                // The pattern matches scalio.log and every scalio.N.log archive, but not
                // scalio.debug or the .txt support bundles in the same folder.
                foreach (var file in System.IO.Directory.GetFiles(Directory, "scalio*.log"))
                    File.Delete(file);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { }
        }
    }

    private static void Write(LogLevel level, string source, string message)
    {
        // Formatted before taking the lock to keep the locked section short. The invariant culture
        // keeps the timestamp's digits and separators fixed whatever the user's locale; the time
        // is local, with no offset.
        var line = string.Create(CultureInfo.InvariantCulture, $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff} {Tag(level)} [{source}] {message}\n");
        lock (Gate)
        {
            try
            {
                // The file is opened for each line and closed right after. FileShare.ReadWrite
                // lets ReadShared and other handles open it while it is being appended.
                using var stream = new FileStream(CurrentFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                var bytes = Encoding.UTF8.GetBytes(line);
                stream.Write(bytes, 0, bytes.Length);
            }
            catch { }
        }
    }

    /// <summary>
    /// The fallback covers integers cast to LogLevel that match none of the four named values.
    /// </summary>
    private static string Tag(LogLevel level) => level switch
    {
        LogLevel.Debug => "DBG",
        LogLevel.Info => "INF",
        LogLevel.Warn => "WRN",
        LogLevel.Error => "ERR",
        _ => "???",
    };

    /// <summary>Shifts scalio.2.log→.3.log … scalio.log→.1.log once the current file reaches <see cref="MaxBytes"/>.</summary>
    private static void Roll()
    {
        lock (Gate)
        {
            try
            {
                // Rolls only when the current file exists and holds at least 2,097,152 bytes.
                if (!File.Exists(CurrentFile) || new FileInfo(CurrentFile).Length < MaxBytes) return;
                var oldest = Path.Combine(Directory, $"scalio.{KeptArchives}.log");
                if (File.Exists(oldest)) File.Delete(oldest);
                // Walks from the highest index down, so each move goes into a slot that is already
                // empty. With three archives: .3 is deleted, .2 moves to .3, .1 moves to .2, then
                // scalio.log moves to .1.
                for (var kept = KeptArchives - 1; kept >= 1; kept--)
                {
                    var from = Path.Combine(Directory, $"scalio.{kept}.log");
                    if (File.Exists(from)) File.Move(from, Path.Combine(Directory, $"scalio.{kept + 1}.log"), overwrite: true);
                }
                File.Move(CurrentFile, Path.Combine(Directory, "scalio.1.log"), overwrite: true);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { }
        }
    }

    private static string ReadShared(string path)
    {
        // A missing file, such as the current log right after Clear, adds empty text.
        if (!File.Exists(path)) return string.Empty;
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var reader = new StreamReader(stream, Encoding.UTF8);
        return reader.ReadToEnd();
    }

    private static string EnsureDirectory()
    {
        var directory = Path.Combine(ScalioPaths.DataRoot, "logs");
        System.IO.Directory.CreateDirectory(directory);
        return directory;
    }
}
