/*
 * Contract for an entity on the map: a string id, latitude and longitude, a display name and an
 * overworld sprite, plus equality and id checks.
 */
namespace BattleLib.Core
{
    public interface IEntity
    {
        string Id { get; set; }
        double Latitudine { get; set; }
        double Longitude { get; set; }
        string Name { get; set; }
        string OverworldSprite { get; set; }

        bool Equals(object obj);
        int GetHashCode();
        bool HasValidID();
        string ToString();
    }
}
