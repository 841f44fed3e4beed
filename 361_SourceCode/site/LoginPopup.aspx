<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.LoginPopup" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls.Input" TagPrefix="sfi" %>
<!DOCTYPE html>
<html>
<head><title></title></head>
<body>
    <form id="form1" runat="server">
        <sfc:FormField ID="UsernameField" runat="server">
            <sfi:Textbox ID="UserName" runat="server" />
        </sfc:FormField>
        <sfc:FormField ID="PasswordField" runat="server">
            <sfi:Password ID="Password" runat="server" />
        </sfc:FormField>
        <sfc:FormField ID="ExtraDataField" runat="server">
            <sfi:Textbox ID="ExtraData" runat="server" />
        </sfc:FormField>
        <sfc:FormField ID="CacheCredentialsField" runat="server">
            <sfi:Checkbox ID="CacheCredentials" runat="server" />
        </sfc:FormField>
        <sfc:Button ID="SignInButton" runat="server" />
    </form>
</body>
</html>
