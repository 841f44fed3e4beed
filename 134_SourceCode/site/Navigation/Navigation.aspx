<%@ Page Language="C#" Inherits="Navigation_Navigation" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<table>
<tr>
<td><img id="imgLogo" runat="server" alt="" /></td>
<td id="DesignMode" runat="server"><img id="homeIconAdvanced" runat="server" alt="" /></td>
<td id="tdAuthenticationText" runat="server"><span id="loginNameLabel" runat="server"></span><span id="loginSeparator" runat="server"></span><asp:LoginStatus ID="LoginStatus1" runat="server" /><img id="imgUserContextMenu" runat="server" alt="" /></td>
<td><span id="lblApplications" runat="server"></span><select id="SelectApp" runat="server"></select></td>
<td><img id="imgPowerBy" runat="server" alt="" /></td>
</tr>
<tr>
<td id="tdLeft" runat="server"><div id="scrollMenu" runat="server"><div id="menuAdmin" runat="server"><div id="menuItemAdmin" runat="server"></div></div></div></td>
<td id="PageContent" runat="server"><iframe id="ContentFrame" runat="server"></iframe></td>
<td id="tdRight" runat="server"></td>
</tr>
<tr>
<td id="tdWizardMenuLeft" runat="server"><img id="imgWizardMenuLeft" runat="server" alt="" /></td>
<td id="wizardMenuTD" runat="server"></td>
<td id="tdWizardMenuRight" runat="server"><img id="imgWizardMenuRight" runat="server" alt="" /></td>
</tr>
</table>
<asp:HiddenField ID="BBQuerystring" runat="server" />
</form>
</body>
</html>
