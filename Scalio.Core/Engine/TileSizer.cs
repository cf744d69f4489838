namespace Scalio.Core.Engine;

/// <summary>Pure tile-size heuristic, kept out of <see cref="EsrganRunner"/> so it stays unit-testable without the bundled engine.</summary>
public static class TileSizer
{
    /// <summary>Longest edge above which a tile of 400 is suggested.</summary>
    public const int LargeEdgeThreshold = 4000;

    /// <summary>Longest edge above which a tile of 200 is suggested.</summary>
    public const int VeryLargeEdgeThreshold = 8000;

    /// <summary>Returns null to let the engine pick its own default.</summary>
    public static int? Suggest(int width, int height) => Math.Max(width, height) switch
    {
        > VeryLargeEdgeThreshold => 200,
        > LargeEdgeThreshold => 400,
        _ => null,
    };
}
