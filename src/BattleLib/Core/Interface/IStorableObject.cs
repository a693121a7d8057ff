/*
 * Minimal contract for objects that carry a settable string identifier.
 */
namespace BattleLib.Core.Interface
{
    public interface IStorableObject
    {
        string Id { get; set; }
    }
}
