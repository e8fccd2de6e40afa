// Stand-ins for DNN's shared user controls (~/controls/*.ascx), as server controls: a label, and a URL picker that
// offers the portal's files (the Files table) and, where shown, a typed address.
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.UI.UserControls
{
    /// <summary>DNN's field label: its text is the key its ID names in its module control's resource file, where that has it.</summary>
    public class LabelControl : Label
    {
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Control module = Parent;
            while (module != null && !(module is DotNetNuke.Entities.Modules.PortalModuleBase))
            {
                module = module.Parent;
            }
            string text = module == null ? null : DotNetNuke.Services.Localization.Localization.GetString(ID, ((DotNetNuke.Entities.Modules.PortalModuleBase)module).LocalResourceFile);
            if (!string.IsNullOrEmpty(text))
            {
                Text = text;
            }
        }
    }

    public class UrlControl : CompositeControl
    {
        private DropDownList _cboFiles;
        private TextBox _txtUrl;

        public UrlControl()
        {
            FileFilter = UrlType = string.Empty;
            ShowFiles = ShowUrls = true;
        }

        /// <summary>Extensions offered, separated by ','; all when empty.</summary>
        public string FileFilter { get; set; }
        public string UrlType { get; set; }
        public bool ShowFiles { get; set; }
        public bool ShowUrls { get; set; }
        public bool ShowTabs { get; set; }
        public bool ShowLog { get; set; }
        public bool ShowNone { get; set; }
        public bool ShowTrack { get; set; }
        public bool ShowNewWindow { get; set; }

        /// <summary>"FileID=n" for a chosen file, otherwise the typed address.</summary>
        public string Url
        {
            get
            {
                EnsureChildControls();
                if (ShowFiles && _cboFiles.SelectedValue != string.Empty)
                {
                    return "FileID=" + _cboFiles.SelectedValue;
                }
                return _txtUrl.Text;
            }
            set
            {
                EnsureChildControls();
                if (value != null && value.StartsWith("FileID=", StringComparison.OrdinalIgnoreCase))
                {
                    ListItem item = _cboFiles.Items.FindByValue(value.Substring(7));
                    if (item != null)
                    {
                        _cboFiles.ClearSelection();
                        item.Selected = true;
                    }
                }
                else
                {
                    _txtUrl.Text = value;
                }
            }
        }

        protected override void CreateChildControls()
        {
            _cboFiles = new DropDownList();
            _cboFiles.ID = "cboFiles";
            _txtUrl = new TextBox();
            _txtUrl.ID = "txtUrl";
            PortalSettings portal = HttpContext.Current == null ? null : (PortalSettings)HttpContext.Current.Items["PortalSettings"];
            if (portal != null)
            {
                foreach (DataRow file in HostData.Query("SELECT f.FileId, f.Folder, f.FileName FROM {databaseOwner}{objectQualifier}Files f WHERE f.PortalId = @p0 ORDER BY f.Folder, f.FileName", portal.PortalId).Rows)
                {
                    string name = (string)file["FileName"];
                    if (FileFilter == string.Empty || Array.IndexOf(FileFilter.ToLowerInvariant().Split(','), Path.GetExtension(name).TrimStart('.').ToLowerInvariant()) >= 0)
                    {
                        _cboFiles.Items.Add(new ListItem(file["Folder"] + name, file["FileId"].ToString()));
                    }
                }
            }
            Controls.Add(_cboFiles);
            Controls.Add(_txtUrl);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            EnsureChildControls();
            _cboFiles.Visible = ShowFiles;
            _txtUrl.Visible = ShowUrls;
            base.Render(writer);
        }
    }
}

namespace DotNetNuke.UI.UserControls
{
    /// <summary>A section heading that shows or hides its section (the control named by Section).</summary>
    public class SectionHeadControl : System.Web.UI.WebControls.WebControl
    {
        public string Section { get; set; }
        public string Text { get; set; }
        public bool IsExpanded { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.WriteEncodedText(Text ?? string.Empty);
        }
    }

    /// <summary>DNN's rich text editor, as a plain multi-line text box whose Text is the HTML.</summary>
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            TextMode = TextBoxMode.MultiLine;
        }
    }
}
