<%@ Page Language="C#" Inherits="_Default" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<asp:Login ID="Login1" runat="server" OnAuthenticate="Login1_Authenticate" OnLoggedIn="Login1_LoggedIn">
<LayoutTemplate>
<table>
<tr><td><asp:Label ID="Label1" runat="server" AssociatedControlID="Label" /></td><td><asp:TextBox ID="Label" runat="server" /></td></tr>
<tr><td><asp:Label ID="UserNameLabel" runat="server" AssociatedControlID="UserName" /></td><td><asp:TextBox ID="UserName" runat="server" /></td></tr>
<tr><td><asp:Label ID="PasswordLabel" runat="server" AssociatedControlID="Password" /></td><td><asp:TextBox ID="Password" runat="server" TextMode="Password" /></td></tr>
<tr><td colspan="2"><asp:Literal ID="FailureText" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Button ID="LoginButton" runat="server" CommandName="Login" /></td></tr>
</table>
</LayoutTemplate>
</asp:Login>
</form>
</body>
</html>
