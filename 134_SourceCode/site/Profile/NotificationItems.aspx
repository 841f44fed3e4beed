<%@ Page Language="C#" Inherits="Profile_NotificationItems" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
