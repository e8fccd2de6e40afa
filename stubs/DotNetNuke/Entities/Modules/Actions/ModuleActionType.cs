// Stand-in for DNN's ModuleActionType: the kinds of module menu entries (their command names).
namespace DotNetNuke.Entities.Modules.Actions
{
    public class ModuleActionType
    {
        public const string AddContent = "AddContent.Action";
        public const string EditContent = "Edit.Content";
        public const string ContentOptions = "ContentOptions.Action";
    }
}
