<%@ Page Language="C#" Inherits="Profile_ChangePassword" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<asp:ChangePassword ID="ChangePassword1" runat="server" />
<table><tr><td id="tdNavLayout" runat="server"></td></tr></table>
<a id="UserPreferenceLink" runat="server"></a>
</form>
</body>
</html>
