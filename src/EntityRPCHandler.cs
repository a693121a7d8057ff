using System.Collections;
using BattleClient.Remote;

/// <summary>
/// Sends the requests of a place's screen. The default hands them on to the server's EntityRPC;
/// a subclass can route them elsewhere (a room of a multi-room dungeon).
/// </summary>
public class EntityRPCHandler
{
    public EntityRPCHandler()
    {
    }

    public virtual IEnumerator EntityRPC<T>(string EntityType, string EntityId, object data, ServerResponseHolder<T> holder)
    {
        return ServerScript.Server.EntityRPC(EntityType, EntityId, data, holder);
    }
}
