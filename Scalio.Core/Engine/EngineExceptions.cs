using Scalio.Core.Localization;

namespace Scalio.Core.Engine;

/// <summary>
/// A condition an upscale ended because of, and that the caller can act on
/// rather than report as a bug.
///
/// These carry a <i>message</i>; the caller supplies the wording.
/// </summary>
public abstract class EngineException : Exception
{
    /// <summary>
    /// Protected, so only the two sealed subclasses below can be created, and a catch on this type
    /// gets exactly those two cases.
    /// </summary>
    protected EngineException(string message) : base(message) { }
}

public sealed class EngineOutOfMemoryException : EngineException
{
    public EngineOutOfMemoryException(string message) : base(message) { }
}

public sealed class EngineFailedException : EngineException
{
    public EngineFailedException(string message) : base(message) { }
}
