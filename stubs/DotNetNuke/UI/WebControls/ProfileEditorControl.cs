// Stand-in for DNN's profile editor: a text box for each profile property of its data source. On a post back the
// properties take the posted values (as DNN's editors update their data source before the page's events run); with no
// data source bound, it is the user's properties. A property whose data type names an editor that is here (the Text
// of its "DataType" list entry, "type, assembly") gets that editor, as DNN's EditControlFactory makes it.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.UI.WebControls
{
    public class ProfileEditorControl : WebControl, INamingContainer
    {
        private ProfilePropertyDefinitionCollection _dataSource;

        public UserInfo User { get; set; }

        public object DataSource
        {
            get
            {
                if (_dataSource == null && User != null)
                {
                    _dataSource = User.Profile.ProfileProperties;
                    TakePostedValues();
                }
                return _dataSource;
            }
            set { _dataSource = (ProfilePropertyDefinitionCollection)value; }
        }

        public override void DataBind()
        {
            base.DataBind();
            TakePostedValues();
        }

        private void TakePostedValues()
        {
            if (_dataSource == null || Page == null || !Page.IsPostBack)
            {
                return;
            }
            foreach (ProfilePropertyDefinition property in _dataSource)
            {
                string posted = Page.Request.Form[UniqueID + "$" + property.PropertyName];
                if (posted != null)
                {
                    property.PropertyValue = posted;
                }
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (_dataSource == null)
            {
                return;
            }
            foreach (ProfilePropertyDefinition property in _dataSource)
            {
                EditControl editor = FindControl(property.PropertyName) as EditControl;
                if (editor != null)
                {
                    writer.Write("<div><label>" + System.Web.HttpUtility.HtmlEncode(property.PropertyName) + "</label> ");
                    editor.RenderControl(writer);
                    writer.Write("</div>");
                    continue;
                }
                writer.Write("<div><label>" + System.Web.HttpUtility.HtmlEncode(property.PropertyName) + "</label> <input type=\"text\" name=\"" +
                    UniqueID + "$" + System.Web.HttpUtility.HtmlAttributeEncode(property.PropertyName) + "\" value=\"" + System.Web.HttpUtility.HtmlAttributeEncode(property.PropertyValue) + "\" /></div>");
            }
        }

        protected override void CreateChildControls()
        {
            ProfilePropertyDefinitionCollection properties = DataSource as ProfilePropertyDefinitionCollection;
            if (properties == null)
            {
                return;
            }
            ListController lists = new ListController();
            foreach (ProfilePropertyDefinition property in properties)
            {
                ListEntryInfo dataType = lists.GetListEntryInfo("DataType", property.DataType);
                Type editorType = dataType == null ? null : Type.GetType(dataType.Text, false);
                if (editorType == null || !typeof(EditControl).IsAssignableFrom(editorType))
                {
                    continue;
                }
                EditControl editor = (EditControl)Activator.CreateInstance(editorType);
                editor.ID = property.PropertyName;
                editor.Name = property.PropertyName;
                editor.Value = editor.OldValue = property.PropertyValue ?? string.Empty;
                editor.EditMode = PropertyEditorMode.Edit;
                editor.ValueChanged += new PropertyChangedEventHandler(editor_ValueChanged);
                Controls.Add(editor);
            }
        }

        private void editor_ValueChanged(object sender, PropertyEditorEventArgs e)
        {
            ((ProfilePropertyDefinitionCollection)DataSource).GetByName(e.Name).PropertyValue = e.StringValue;
        }
    }
}
