namespace Scalio.Core.Pipeline;

/// <summary>Kırpmanın hedef piksel boyutu; en-boy oranı bu boyuttan çıkar.</summary>
public sealed record CropPreset(int Width, int Height)
{
    /// <summary>Width over height, e.g. 1920x1080 gives 1.777….</summary>
    public double AspectRatio => (double)Width / Height;
}

/// <summary>Arayüzün sunduğu hazır kırpma boyutları.</summary>
public static class CropPresets
{
    public static readonly CropPreset Hero = new(1920, 1080);
    public static readonly CropPreset Card = new(1200, 800);
    public static readonly CropPreset InstagramPortrait = new(1080, 1350);
    public static readonly CropPreset OpenGraph = new(1200, 630);
}
