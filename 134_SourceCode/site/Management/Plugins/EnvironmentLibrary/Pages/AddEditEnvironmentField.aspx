<%@ Page Language="C#" Inherits="Management_Plugins_EnvironmentLibrary_Pages_AddEditEnvironmentField" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
