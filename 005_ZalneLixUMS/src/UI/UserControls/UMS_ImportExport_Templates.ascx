<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_ManageTemplates" %>
<table id="_tblDetails" runat="server"><tr><td></td></tr></table>
<table id="_table1" runat="server"><tr><td></td></tr></table>
<table id="_tblTemplateEdit" runat="server"><tr><td></td></tr></table>
<table id="_tblManageTemplates" runat="server"><tr><td></td></tr></table>
<asp:Panel ID="_pnlAddTemplate" runat="server" />
<asp:Panel ID="_pnlTemplateList" runat="server" />
<asp:Panel ID="_pnlTemplateControl" runat="server" />
<asp:TextBox ID="_txtNewTemplate" runat="server" />
<asp:TextBox ID="_txtTemplateFileName" runat="server" />
<asp:RegularExpressionValidator ID="_revTxtNewName" runat="server" ControlToValidate="_txtNewTemplate" ValidationExpression="[^\\/:*?&quot;&lt;&gt;|]*" />
<asp:LinkButton ID="_cmdEditSaveTemplate" runat="server" />
<asp:LinkButton ID="_cmdAddNewTemplate" runat="server" />
<asp:LinkButton ID="_cmdTemplateMinimal" runat="server" />
<asp:ImageButton ID="_cmdEditTemplate" runat="server" />
<asp:DropDownList ID="_cmbTemplateList" runat="server" />
<asp:LinkButton ID="_cmdManageTemplates" runat="server" />
<asp:DataGrid ID="_grdTemplateFiles" runat="server" AutoGenerateColumns="false"><Columns><asp:TemplateColumn><ItemTemplate><asp:Label ID="lblFilePath" runat="server" Text='<%# Container.DataItem %>' /></ItemTemplate><EditItemTemplate><asp:TextBox ID="_txtTemplateFileName" runat="server" /></EditItemTemplate></asp:TemplateColumn><asp:ButtonColumn CommandName="Select" Text="Load" /><asp:ButtonColumn CommandName="Edit" Text="Rename" /><asp:ButtonColumn CommandName="Update" Text="Save" /><asp:TemplateColumn><ItemTemplate><asp:LinkButton ID="cmdDeleteTemplate" runat="server" CommandName="Delete" Text="Delete" /></ItemTemplate></asp:TemplateColumn></Columns></asp:DataGrid>
