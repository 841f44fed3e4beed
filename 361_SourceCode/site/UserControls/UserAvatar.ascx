<%@ Control Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.UserControls.UserAvatar" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<div id="MainControl" runat="server">
    <span id="AvatarImageSmall" runat="server"></span>
    <span id="AvatarName" runat="server"></span>
    <div>
        <span id="LblDisplayName" runat="server"></span>
        <span id="LblEmail" runat="server"></span>
        <sfc:Button ID="EmailLink" runat="server" />
        <sfc:Button ID="LogoutLink" runat="server" />
    </div>
</div>
