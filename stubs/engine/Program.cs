// Stand-in for the Real-ESRGAN ncnn/Vulkan engine (realesrgan-ncnn-vulkan.exe), which needs a GPU
// and is served by no package registry. It takes the same command line,
//   -i input -o output -n model -m models -s scale [-t tile]
// enlarges the input by the scale with Magick.NET instead of a neural network, and fails like the
// engine, with a message on stderr and a non-zero exit code. The files in models/ are blank
// placeholders; only their presence is checked.
using ImageMagick;

var options = new Dictionary<string, string>();
for (var index = 0; index + 1 < args.Length; index += 2)
{
    options[args[index]] = args[index + 1];
}

if (!options.TryGetValue("-i", out var input) || !options.TryGetValue("-o", out var output)
    || !options.TryGetValue("-n", out var model) || !options.TryGetValue("-m", out var models)
    || !options.TryGetValue("-s", out var scaleText) || !uint.TryParse(scaleText, out var scale) || scale < 1)
{
    Console.Error.WriteLine("usage: realesrgan-ncnn-vulkan -i input -o output -n model -m models -s scale [-t tile]");
    return 1;
}

var param = Path.Combine(models, model + ".param");
if (!File.Exists(param))
{
    Console.Error.WriteLine($"failed to load model param {param}");
    return 1;
}

try
{
    using var image = new MagickImage(input);
    image.Resize(new MagickGeometry(image.Width * scale, image.Height * scale) { IgnoreAspectRatio = true });
    image.Write(output);
}
catch (Exception exception) when (exception is MagickException or IOException or UnauthorizedAccessException)
{
    Console.Error.WriteLine($"decode or encode image failed {input}: {exception.Message}");
    return 1;
}

Console.WriteLine($"{input} -> {output} done");
return 0;
