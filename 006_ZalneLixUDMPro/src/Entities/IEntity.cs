/*
 * Requires entities to expose a readable and writable integer EntityId.
 */
namespace ZalneLix.UDM_Pro.Entities
{
    public interface IEntity
    {
        int EntityId { get; set; }
    }
}
