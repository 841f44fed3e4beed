<%@ Page Language="C#" Inherits="Management_Plugins_K2Server_Pages_UsersDetails" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
