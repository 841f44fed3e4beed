<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/MasterPages/MasterPage.master" Inherits="SourceCode.Forms.Host" %>
<%@ Register Src="~/UserControls/UserAvatar.ascx" TagPrefix="uc" TagName="UserAvatar" %>
<asp:Content ContentPlaceHolderID="MainContentPlaceHolder" runat="server">
    <uc:UserAvatar ID="UserAvatar" runat="server" />
</asp:Content>
