/*
 * Process-launch seam injected into GpuProbe and EsrganRunner through their constructors.
 */
namespace Scalio.Core.Engine;

public interface IProcessRunner
{
    Task<ProcessRunResult> RunAsync(ProcessRunRequest request, Action<string> onStdOut, Action<string> onStdErr, CancellationToken cancellationToken);
}
