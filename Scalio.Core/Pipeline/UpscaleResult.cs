namespace Scalio.Core.Pipeline;

/// <summary>Pipeline'ın tek çıktıyı temsil eden, yazılmış ve bitmiş sonucu.</summary>
public sealed record UpscaleResult(string OutputPath);
