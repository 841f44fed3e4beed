<%@ Page Language="C#" Inherits="Profile_CredentialPrompt" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<asp:Label ID="lblProvider" runat="server" />
<asp:TextBox ID="txtUsername" runat="server" />
<asp:TextBox ID="txtPassword" runat="server" />
</form>
</body>
</html>
