/*
 * Queued is 0 and the default, so an unset status reads as Queued.
 */
namespace Scalio.Core.Pipeline;

/// <summary>Per-file lifecycle.</summary>
public enum JobStatus
{
    Queued,
    Processing,
    Completed,
    Failed,
    Cancelled,
}
