<%@ Page Language="C#" Inherits="Management_Plugins_SmartObjects_Pages_ServiceDefinition" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
