namespace Scalio.Core.Pipeline;

/// <summary>Output image format.</summary>
public enum OutputFormat
{
    /// <summary>
    /// Sets which format the output file is saved in.
    /// </summary>
    Png,
    Jpeg,
    WebP,
}
