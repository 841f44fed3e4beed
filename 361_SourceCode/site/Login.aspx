<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Login" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls.Input" TagPrefix="sfi" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <div id="SignInPanel" runat="server">
            <sfc:FormField ID="UserNameField" runat="server">
                <sfi:Textbox ID="UserName" Name="UserName" runat="server" />
            </sfc:FormField>
            <sfc:FormField ID="PasswordField" runat="server">
                <sfi:Password ID="Password" Name="Password" runat="server" />
            </sfc:FormField>
            <sfc:FormField ID="RememberMeField" runat="server">
                <sfi:Checkbox ID="RememberMe" Name="RememberMe" Value="true" runat="server" />
            </sfc:FormField>
            <sfc:FormField ID="SignInButton" runat="server">
                <input type="submit" value="Sign In" />
            </sfc:FormField>
        </div>
        <asp:PlaceHolder ID="ErrorMessagePH" runat="server" />
    </form>
</body>
</html>
