// Stand-in for DNN's profile editor: a text box for each profile property of its data source; after a post back its
// data source (the one bound, else the user's properties) has the posted values.
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.UI.WebControls
{
    public class ProfileEditorControl : WebControl, INamingContainer
    {
        private ProfilePropertyDefinitionCollection _dataSource;
        private bool _postedApplied;

        public UserInfo User { get; set; }

        public object DataSource
        {
            get
            {
                if (!_postedApplied && Page != null && Page.IsPostBack)
                {
                    if (_dataSource == null && User != null)
                    {
                        _dataSource = new ProfilePropertyDefinitionCollection();
                        foreach (ProfilePropertyDefinition property in User.Profile.ProfileProperties)
                        {
                            _dataSource.Add(property);
                        }
                    }
                    if (_dataSource != null)
                    {
                        _postedApplied = true;
                        foreach (ProfilePropertyDefinition property in _dataSource)
                        {
                            string posted = Page.Request.Form[UniqueID + "$" + property.PropertyName];
                            if (posted != null)
                            {
                                property.PropertyValue = posted;
                            }
                        }
                    }
                }
                return _dataSource;
            }
            set
            {
                _dataSource = (ProfilePropertyDefinitionCollection)value;
                _postedApplied = false;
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
                writer.Write("<div><label>" + System.Web.HttpUtility.HtmlEncode(property.PropertyName) + "</label> <input type=\"text\" name=\"" +
                    UniqueID + "$" + System.Web.HttpUtility.HtmlAttributeEncode(property.PropertyName) + "\" value=\"" + System.Web.HttpUtility.HtmlAttributeEncode(property.PropertyValue) + "\" /></div>");
            }
        }
    }
}
