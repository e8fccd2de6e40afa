// Stand-in for DNN's profile editor (ProfileEditorControl with its field editors and EditControlFactory): one editor a
// profile property of the user that its UserModuleBase edits, of the type that the property's data type names (the Text
// of its "DataType" list entry, "type, assembly"; a text box where the entry names none), and Update, which stores the
// values that the editors changed.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.UI.WebControls
{
    public class ProfileEditorControl : CompositeControl
    {
        private UserInfo _user;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            Control parent = Parent;
            while (!(parent is UserModuleBase))
            {
                parent = parent.Parent;
            }
            _user = ((UserModuleBase)parent).User;
            ListController lists = new ListController();
            foreach (ProfilePropertyDefinition definition in ProfileController.GetPropertyDefinitionsByPortal(_user.PortalID))
            {
                Controls.Add(new LiteralControl("<div class=\"dnnFormItem\"><label>" + HttpUtility.HtmlEncode(definition.PropertyName) + "</label>"));
                ListEntryInfo dataType = lists.GetListEntryInfo(definition.DataType);
                Type editorType = dataType == null ? null : Type.GetType(dataType.Text, false);
                EditControl editor = editorType == null ? new TextEditControl() : (EditControl)Activator.CreateInstance(editorType);
                editor.ID = definition.PropertyName;
                editor.Name = definition.PropertyName;
                editor.Value = editor.OldValue = _user.Profile.GetPropertyValue(definition.PropertyName);
                editor.EditMode = PropertyEditorMode.Edit;
                editor.ValueChanged += new PropertyChangedEventHandler(editor_ValueChanged);
                Controls.Add(editor);
                Controls.Add(new LiteralControl("</div>"));
            }
            LinkButton update = new LinkButton();
            update.ID = "cmdUpdate";
            update.Text = "Update";
            update.Click += new EventHandler(update_Click);
            Controls.Add(update);
        }

        private void editor_ValueChanged(object sender, PropertyEditorEventArgs e)
        {
            _user.Profile.SetProfileProperty(e.Name, e.StringValue);
        }

        private void update_Click(object sender, EventArgs e)
        {
            ProfileController.UpdateUserProfile(_user);
        }
    }

    /// <summary>DNN's text editor of a property: a text box.</summary>
    public class TextEditControl : EditControl
    {
        protected override string StringValue
        {
            get { return Value as string ?? string.Empty; }
            set { Value = value; }
        }

        protected override void OnDataChanged(EventArgs e)
        {
            PropertyEditorEventArgs args = new PropertyEditorEventArgs(Name);
            args.Value = Value;
            args.OldValue = OldValue;
            args.StringValue = StringValue;
            args.Changed = true;
            OnValueChanged(args);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.RegisterRequiresPostBack(this);
        }
    }
}
