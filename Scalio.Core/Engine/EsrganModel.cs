/*
 * Picks which engine model a run uses; ToModelName maps it.
 */
namespace Scalio.Core.Engine;

public enum EsrganModel
{
    Photo,
    Anime,
}
