using System;

namespace Scalio.Core.Pipeline;

/// <summary>
/// Bir işin durumunun değiştiğini duyurur.
/// </summary>
public sealed class JobStatusChangedEventArgs : EventArgs
{
    /// <summary>İşin kimliği.</summary>
    public required Guid JobId { get; init; }

    /// <summary>İş ayrıntıları.</summary>
    public required UpscaleJob Job { get; init; }

    /// <summary>Yeni durum.</summary>
    public required JobStatus Status { get; init; }

    /// <summary>Yalnız Failed durumunda dolar.</summary>
    public string? Error { get; init; }

    /// <summary>Yalnız Completed durumunda dolar.</summary>
    public UpscaleResult? Result { get; init; }
}
