namespace Scalio.Core.Pipeline;

/// <summary>Kuyruk genel ilerlemesi; her bir iş bittiğinde yayılır.</summary>
public sealed record QueueProgress(int Total, int Completed);
