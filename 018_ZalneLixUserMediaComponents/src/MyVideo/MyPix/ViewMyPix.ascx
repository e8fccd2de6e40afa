<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UserMediaComponents.MyVideo.MyPix.ViewMyPix" %>
<asp:Label ID="_lblAlert" runat="server" Visible="false" CssClass="NormalRed" Text="The portal has no profile property of the data type MyPix." />
