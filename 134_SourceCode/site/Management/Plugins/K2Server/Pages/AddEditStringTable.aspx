<%@ Page Language="C#" Inherits="Management_Plugins_K2Server_Pages_AddEditStringTable" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<asp:TextBox ID="txtName" runat="server" />
<asp:TextBox ID="txtValue" runat="server" />
</form>
</body>
</html>
