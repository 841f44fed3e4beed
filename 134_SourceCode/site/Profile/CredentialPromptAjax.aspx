<%@ Page Language="C#" Inherits="Profile_CredentialPromptAjax" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
