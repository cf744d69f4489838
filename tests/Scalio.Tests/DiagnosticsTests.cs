/*
 * Exercises ScalioLog, a static file log in a fixed directory. Start reads the debug switch file
 * and rolls an oversized log, the level methods append lines, ReadAll joins the archives with the
 * current file, and Clear removes them. The tests share that directory, so each test clears it or
 * removes the switch file it created.
 */
using Scalio.Core.Diagnostics;
using Xunit;

namespace Scalio.Tests;

public class DiagnosticsTests
{
    private static string LogFile(string name) => Path.Combine(ScalioLog.Directory, name);

    [Fact]
    public void DebugLinesAreWrittenOnlyWhenTheSwitchFileExistedAtStart()
    {
        ScalioLog.Clear();
        // The switch file is read only by Start, so it is removed before Start, which begins this
        // run with verbose logging off.
        File.Delete(LogFile("scalio.debug"));
        ScalioLog.Start("test");
        Assert.False(ScalioLog.VerboseEnabled);
        ScalioLog.Debug("t", "gizli");
        ScalioLog.Info("t", "bilgi");
        ScalioLog.Warn("t", "uyarı");
        ScalioLog.Error("t", "hata", new InvalidOperationException("patladı"));

        // Creating the switch after Start changes nothing until Start runs again.
        File.WriteAllText(LogFile("scalio.debug"), "");
        ScalioLog.Debug("t", "hâlâ gizli");
        ScalioLog.Start("test");
        ScalioLog.Debug("t", "ayrıntı");
        File.Delete(LogFile("scalio.debug"));
        // Deleting the switch and restarting turns verbose logging back off, so later tests are
        // not affected.
        ScalioLog.Start("test");

        var text = ScalioLog.ReadAll();
        Assert.DoesNotContain("gizli", text);
        Assert.Contains(" INF [t] bilgi\n", text);
        Assert.Contains(" WRN [t] uyarı\n", text);
        // Error lines append the exception type and message after a middle dot.
        Assert.Contains(" ERR [t] hata · InvalidOperationException: patladı\n", text);
        Assert.Contains(" DBG [t] ayrıntı\n", text);
        // Start itself writes an info line under the source name it was given.
        Assert.Contains(" INF [test] Scalio ", text);
    }

    [Fact]
    public void StartRollsAFullLogIntoThreeArchivesAndReadAllReadsOldestFirst()
    {
        ScalioLog.Clear();
        // A log below MaxBytes stays in place at Start, so no archive appears.
        File.WriteAllText(ScalioLog.CurrentFile, "küçük\n");
        ScalioLog.Start("test");
        Assert.False(File.Exists(LogFile("scalio.1.log")));

        File.WriteAllText(LogFile("scalio.3.log"), "en-eski\n");
        File.WriteAllText(LogFile("scalio.2.log"), "ikinci\n");
        File.WriteAllText(LogFile("scalio.1.log"), "birinci\n");
        // Padding the current log past MaxBytes forces a roll.
        File.WriteAllText(ScalioLog.CurrentFile, "dolu" + new string('x', (int)ScalioLog.MaxBytes) + "\n");
        ScalioLog.Start("test");

        // Archives shift up by one: 2 becomes 3, 1 becomes 2 and the current log becomes 1, while
        // the old 3 is dropped, so at most three are kept.
        Assert.Equal("ikinci\n", File.ReadAllText(LogFile("scalio.3.log")));
        Assert.Equal("birinci\n", File.ReadAllText(LogFile("scalio.2.log")));
        Assert.StartsWith("dolu", File.ReadAllText(LogFile("scalio.1.log")));
        Assert.False(File.Exists(LogFile("scalio.4.log")));

        // ReadAll starts with the oldest archive and ends with the new current log, which holds
        // Start's line.
        var text = ScalioLog.ReadAll();
        Assert.DoesNotContain("en-eski", text);
        Assert.True(text.IndexOf("ikinci") < text.IndexOf("birinci"));
        Assert.True(text.IndexOf("birinci") < text.IndexOf("dolu"));
        Assert.True(text.IndexOf("dolu") < text.IndexOf(" INF [test] Scalio "));
    }

    [Fact]
    public void ClearDeletesOnlyTheLogFiles()
    {
        ScalioLog.Info("t", "bir satır");
        File.WriteAllText(LogFile("scalio.1.log"), "arşiv\n");
        File.WriteAllText(LogFile("scalio.debug"), "");
        // The support bundle lives in the log directory but is not a scalio*.log file, so Clear
        // must leave it in place.
        var bundle = SupportBundle.Write();

        ScalioLog.Clear();

        Assert.Empty(Directory.GetFiles(ScalioLog.Directory, "scalio*.log"));
        Assert.True(File.Exists(LogFile("scalio.debug")));
        Assert.True(File.Exists(bundle));
        Assert.Equal("", ScalioLog.ReadAll());
        File.Delete(LogFile("scalio.debug"));
    }
}
