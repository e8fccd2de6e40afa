// Stand-in for DNN's ModuleActionType: the command names of the standard module actions.
namespace DotNetNuke.Entities.Modules.Actions
{
    public class ModuleActionType
    {
        public const string EditContent = "Edit";
    }
}
