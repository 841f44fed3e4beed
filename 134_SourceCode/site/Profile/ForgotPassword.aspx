<%@ Page Language="C#" Inherits="Profile_ForgotPassword" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<asp:PasswordRecovery ID="PasswordRecovery1" runat="server" OnSendMailError="PasswordRecovery1_SendMailError" />
</form>
</body>
</html>
