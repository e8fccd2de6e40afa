/*
 * Plain holder pairing a profile property id with its name.
 */
namespace ZalneLix.UMS_Pro.Entities
{
    internal class UMSPropertyDefinitionInfo
    {
        public int PropertyDefinitionId { get; set; }
        public string PropertyName { get; set; }
    }
}
