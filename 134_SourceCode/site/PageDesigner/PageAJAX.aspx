<%@ Page Language="C#" Inherits="PageDesigner_PageAJAX" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
