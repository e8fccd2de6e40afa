// Stand-in for DNN's ModuleActionType: the command names of the standard module actions.
namespace DotNetNuke.Entities.Modules.Actions
{
    public class ModuleActionType
    {
        public const string AddContent = "AddContent.Action";
        public const string EditContent = "EditContent.Action";
        public const string ContentOptions = "ContentOptions.Action";
        public const string Edit = "Edit.Action";
    }
}
