/*
 * Plain record that Permission.GetDeny matches by action, element and denied node.
 */
namespace ZalneLix.UMS.Tools
{
    public class DenyObject
    {
        public string ActionName;
        public string ElementID;
        public string DenyElementID;
    }
}
