// Stand-in for DNN's ModuleActionType: the command names of module menu entries.
namespace DotNetNuke.Entities.Modules.Actions
{
    public class ModuleActionType
    {
        public const string ContentOptions = "ContentOptions";
        public const string EditContent = "EditContent";
        public const string ModuleSettings = "ModuleSettings";
    }
}
