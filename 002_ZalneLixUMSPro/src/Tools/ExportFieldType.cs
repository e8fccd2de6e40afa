/*
 * Kinds of source an export field can come from.
 */
namespace ZalneLix.UMS_Pro.Tools
{
    public enum ExportFieldType
    {
        User,
        Role,
        UserRole,
        Profile,
        CustomTable
    }
}
