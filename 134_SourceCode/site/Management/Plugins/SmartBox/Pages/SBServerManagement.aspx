<%@ Page Language="C#" Inherits="Management_Plugins_SmartBox_Pages_SBServerManagement" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
