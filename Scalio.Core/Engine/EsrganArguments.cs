using System.Globalization;

namespace Scalio.Core.Engine;

/// <summary>
/// The command line Real-ESRGAN is given, on its own because it is pure string
/// building -- no process, no disk.
///
/// Invariant culture on purpose: the numbers must be formatted the same way
/// whatever the user's culture is.
/// </summary>
internal static class EsrganArguments
{
    public static string Build(
        string inputPath, string outputPath, string modelName,
        string modelsPath, int scale, int? tileSize)
    {
        // Each path is wrapped in double quotes so one with spaces stays a single argument. The
        // model name is not quoted, so it has to be a name without spaces, as ToModelName returns.
        // With scale 4 and no tile size the result ends in "-s 4".
        string argumentList = string.Create(CultureInfo.InvariantCulture,
            $"-i \"{inputPath}\" -o \"{outputPath}\" -n {modelName} -m \"{modelsPath}\" -s {scale}");

        // The -t option is added only when a tile size is given; null leaves it out entirely.
        if (tileSize is int tile)
        {
            argumentList += string.Create(CultureInfo.InvariantCulture, $" -t {tile}");
        }

        return argumentList;
    }
}

/// <summary>
/// The model names are the contract with the models folder.
/// </summary>
public static class EsrganModelExtensions
{
    /// <summary>
    /// Any enum value without a name here, including one cast from an unnamed integer, throws, so
    /// no unknown name ever reaches the command line.
    /// </summary>
    public static string ToModelName(this EsrganModel model) => model switch
    {
        EsrganModel.Photo => "realesrgan-x4plus",
        EsrganModel.Anime => "realesrgan-x4plus-anime",
        _ => throw new ArgumentOutOfRangeException(nameof(model), model, null)
    };
}
