/*
 * Starts an external process without a shell or window, passes each stdout and stderr line to the
 * caller's callbacks as it arrives, and waits for the process to exit. A cancellation registration
 * kills the whole process tree and marks the run as cancelled. The wait itself cannot be
 * cancelled, so the method returns only after the process has really exited. A cancelled run
 * reports exit code -1.
 */
using System.Diagnostics;

namespace Scalio.Core.Engine;

public sealed class ProcessRunRequest
{
    public required string FileName { get; init; }
    public required string Arguments { get; init; }
    public string? WorkingDirectory { get; init; }
}

public sealed class ProcessRunResult
{
    public required int ExitCode { get; init; }
    public required bool Cancelled { get; init; }
}

/// <summary>Runs an external process without a window and without a shell, streaming its output line-by-line. Cancellation kills the process tree.</summary>
public sealed class ProcessRunner : IProcessRunner
{
    public async Task<ProcessRunResult> RunAsync(ProcessRunRequest request, Action<string> onStdOut, Action<string> onStdErr, CancellationToken cancellationToken)
    {
        // UseShellExecute must be false for stream redirection; an empty working directory starts
        // the process in the current directory.
        var startInfo = new ProcessStartInfo
        {
            FileName = request.FileName,
            Arguments = request.Arguments,
            WorkingDirectory = request.WorkingDirectory ?? string.Empty,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };

        // EnableRaisingEvents lets WaitForExitAsync observe the exit.
        using var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };

        process.OutputDataReceived += (_, e) =>
        {
            // Each handler gets null when its stream closes, and that end marker is not passed on
            // to the callbacks.
            if (e.Data is not null)
                onStdOut(e.Data);
        };
        process.ErrorDataReceived += (_, e) =>
        {
            if (e.Data is not null)
                onStdErr(e.Data);
        };

        // Asynchronous line reading can only begin after Start. Draining both streams continuously
        // keeps the child from blocking on a full pipe.
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        var cancelled = false;
        // Registered after Start so Kill always has a process to act on; if the token is already
        // cancelled, the callback runs right away during Register.
        var registration = cancellationToken.Register(() =>
        {
            cancelled = true;
            try
            {
                // HasExited handles the usual case, and the catch covers a process that exits
                // between the check and Kill.
                if (!process.HasExited)
                    process.Kill(entireProcessTree: true);
            }
            catch (InvalidOperationException) { }
        });

        try
        {
            // Passing CancellationToken.None means cancellation ends the wait only through the
            // kill above, so ExitCode can be read afterwards.
            await process.WaitForExitAsync(CancellationToken.None).ConfigureAwait(false);
        }
        finally
        {
            // Disposing waits for a callback that is already running, so cancelled is settled
            // before it is read below.
            await registration.DisposeAsync();
        }

        return new ProcessRunResult
        {
            ExitCode = cancelled ? -1 : process.ExitCode,
            Cancelled = cancelled,
        };
    }
}
