namespace Scalio.Core;

/// <summary>Where Scalio keeps its own data, such as the logs.</summary>
public static class ScalioPaths
{
    /// <summary>True when a file named `portable` stands beside the program.</summary>
    public static bool IsPortable => File.Exists(Path.Combine(AppContext.BaseDirectory, "portable"));

    /// <summary>`data` beside the program when portable, otherwise `Scalio` under the user's local application data.</summary>
    public static string DataRoot => IsPortable
        ? Path.Combine(AppContext.BaseDirectory, "data")
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Scalio");
}
