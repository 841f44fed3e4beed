<%@ Page Language="C#" Inherits="OOBReports_oobAJAX" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
