/*
 * Internal contract giving entities a settable integer EntityId.
 */
namespace ZalneLix.UMS_Pro.Entities
{
    internal interface IEntity
    {
        int EntityId { get; set; }
    }
}
