<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_ManageTemplates" %>
<table id="_tblDetails" runat="server"><tr><td></td></tr></table>
<table id="_table1" runat="server"><tr><td></td></tr></table>
<table id="_tblTemplateEdit" runat="server"><tr><td></td></tr></table>
<table id="_tblManageTemplates" runat="server"><tr><td></td></tr></table>
<asp:Panel ID="_pnlTemplateControl" runat="server">
<asp:DropDownList ID="_cmbTemplateList" runat="server" AutoPostBack="true" />
<asp:ImageButton ID="_cmdEditTemplate" runat="server" />
<asp:LinkButton ID="_cmdManageTemplates" runat="server" Text="Manage templates" />
</asp:Panel>
<asp:Panel ID="_pnlTemplateList" runat="server" Visible="false">
<asp:DataGrid ID="_grdTemplateFiles" runat="server" AutoGenerateColumns="false"><Columns><asp:TemplateColumn><ItemTemplate><asp:Label ID="lblFileName" runat="server" Text='<%# Eval("FileName") %>' /><asp:Label ID="lblFilePath" runat="server" Visible="false" Text='<%# Eval("FilePath") %>' /></ItemTemplate><EditItemTemplate><asp:TextBox ID="_txtTemplateFileName" runat="server" Text='<%# Eval("FileName") %>' /><asp:Label ID="lblFilePath" runat="server" Visible="false" Text='<%# Eval("FilePath") %>' /></EditItemTemplate></asp:TemplateColumn><asp:ButtonColumn CommandName="Restore" Text="Load" /><asp:ButtonColumn CommandName="Store" Text="Save" /><asp:EditCommandColumn EditText="Rename" UpdateText="Update" CancelText="Cancel" /><asp:TemplateColumn><ItemTemplate><asp:LinkButton ID="cmdDeleteTemplate" runat="server" CommandName="Delete" Text="Delete" /></ItemTemplate></asp:TemplateColumn></Columns></asp:DataGrid>
<asp:LinkButton ID="_cmdTemplateMinimal" runat="server" Text="Close" />
</asp:Panel>
<asp:Panel ID="_pnlAddTemplate" runat="server">
<asp:TextBox ID="_txtNewTemplate" runat="server" />
<asp:RegularExpressionValidator ID="_revTxtNewName" runat="server" ControlToValidate="_txtNewTemplate" ValidationExpression="[^\\/:*?&quot;&lt;&gt;|]*" />
<asp:LinkButton ID="_cmdAddNewTemplate" runat="server" Text="Save as template" />
</asp:Panel>
<asp:TextBox ID="_txtTemplateFileName" runat="server" Visible="false" />
<asp:LinkButton ID="_cmdEditSaveTemplate" runat="server" Visible="false" />
