/// <summary>
/// Exposes a readable and writable EntityRPCHandler on the implementing type.
/// </summary>
public interface IEntityRPCController
{
    EntityRPCHandler RPCHandler { get; set; }
}
