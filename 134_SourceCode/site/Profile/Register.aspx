<%@ Page Language="C#" Inherits="Profile_Register" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<asp:CreateUserWizard ID="CreateUserWizard1" runat="server" OnCreatedUser="CreateUserWizard1_CreatedUser" OnCreatingUser="CreateUserWizard1_CreatingUser" OnContinueButtonClick="CreateUserWizard1_Continue">
<WizardSteps>
<asp:CreateUserWizardStep ID="CreateUserStep" runat="server">
<ContentTemplate>
<table>
<tr><td>User name</td><td><asp:TextBox ID="UserName" runat="server" /></td></tr>
<tr><td>Password</td><td><asp:TextBox ID="Password" runat="server" TextMode="Password" /></td></tr>
<tr><td>Confirm password</td><td><asp:TextBox ID="ConfirmPassword" runat="server" TextMode="Password" /></td></tr>
<tr><td>E-mail</td><td><asp:TextBox ID="Email" runat="server" /></td></tr>
<tr><td>Security question</td><td><asp:TextBox ID="Question" runat="server" /></td></tr>
<tr><td>Security answer</td><td><asp:TextBox ID="Answer" runat="server" /></td></tr>
<tr><td>Domain</td><td><asp:TextBox ID="Domain" runat="server" /></td></tr>
</table>
</ContentTemplate>
</asp:CreateUserWizardStep>
<asp:CompleteWizardStep ID="CompleteStep" runat="server" />
</WizardSteps>
</asp:CreateUserWizard>
</form>
</body>
</html>
