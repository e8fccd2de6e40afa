<%@ Control Language="C#" AutoEventWireup="false" Inherits="DotNetNuke.Entities.Modules.UserModuleBase" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Import Namespace="DotNetNuke.Entities.Profile" %>
<script runat="server">
    // Stand-in for DNN's user profile page (Admin/Security): the profile editor of the user it edits, and Update, which
    // stores the edited properties.
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        ProfileProperties.User = User;
    }

    protected void cmdUpdate_Click(object sender, EventArgs e)
    {
        ProfileController.UpdateUserProfile(User, (ProfilePropertyDefinitionCollection)ProfileProperties.DataSource);
    }
</script>
<dnn:ProfileEditorControl ID="ProfileProperties" runat="server" />
<asp:LinkButton ID="cmdUpdate" runat="server" Text="Update" OnClick="cmdUpdate_Click" />
