// Stand-in for DNN's module actions: the menu entries a module control offers (IActionable).
using System.Collections;
using DotNetNuke.Security;

namespace DotNetNuke.Entities.Modules.Actions
{
    public class ModuleAction
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string CommandName { get; set; }
        public string CommandArgument { get; set; }
        public string Icon { get; set; }
        public string Url { get; set; }
        public bool UseActionEvent { get; set; }
        public SecurityAccessLevel Secure { get; set; }
        public bool Visible { get; set; }
        public bool NewWindow { get; set; }

        public ModuleAction()
        {
        }

        /// <summary>
        /// clientScript is dropped because this stub has no ClientScript property, unlike DNN's
        /// ModuleAction, which keeps it.
        /// </summary>
        public ModuleAction(int id, string title, string cmdName, string cmdArg, string icon, string url, string clientScript, bool useActionEvent, SecurityAccessLevel secure, bool visible, bool newWindow)
        {
            ID = id;
            Title = title;
            CommandName = cmdName;
            CommandArgument = cmdArg;
            Icon = icon;
            Url = url;
            UseActionEvent = useActionEvent;
            Secure = secure;
            Visible = visible;
            NewWindow = newWindow;
        }
    }

    public class ModuleActionCollection : CollectionBase
    {
        public ModuleAction this[int index]
        {
            get { return (ModuleAction)List[index]; }
        }

        public ModuleAction Add(int id, string title, string cmdName, string cmdArg, string icon, string url, bool useActionEvent, SecurityAccessLevel secure, bool visible, bool newWindow)
        {
            ModuleAction action = new ModuleAction();
            action.ID = id;
            action.Title = title;
            action.CommandName = cmdName;
            action.CommandArgument = cmdArg;
            action.Icon = icon;
            action.Url = url;
            action.UseActionEvent = useActionEvent;
            action.Secure = secure;
            action.Visible = visible;
            action.NewWindow = newWindow;
            List.Add(action);
            return action;
        }

        /// <summary>
        /// clientScript is dropped here as well, while DNN keeps it on the action.
        /// </summary>
        public ModuleAction Add(int id, string title, string cmdName, string cmdArg, string icon, string url, string clientScript, bool useActionEvent, SecurityAccessLevel secure, bool visible, bool newWindow)
        {
            return Add(id, title, cmdName, cmdArg, icon, url, useActionEvent, secure, visible, newWindow);
        }

        public int Add(ModuleAction value)
        {
            return List.Add(value);
        }
    }

    public interface IActionable
    {
        ModuleActionCollection ModuleActions { get; }
    }
}
