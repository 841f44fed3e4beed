<%@ Page Language="C#" Inherits="Profile_UserPreference" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<table id="tblUserPreference" runat="server">
<tr><td id="tdNavLayout" runat="server"></td></tr>
<tr><td><asp:Label ID="lblPageName" runat="server" /></td></tr>
<tr><td>Application</td><td id="tdSelectApp" runat="server"></td></tr>
<tr><td>Category</td><td id="tdSelectCategory" runat="server"></td></tr>
<tr><td>Action</td><td id="tdSelectAction" runat="server"></td></tr>
<tr><td>Layout</td><td id="tdSelectLayout" runat="server"></td></tr>
<tr><td>Parts</td><td id="tdSelectPart" runat="server"></td></tr>
<tr><td>Mode</td><td id="tdSelectModes" runat="server"></td></tr>
<tr id="ChangePasswordRow" runat="server"><td><a id="ChangePasswordLink" runat="server" href="ChangePassword.aspx">Change password</a></td></tr>
</table>
<input type="hidden" id="DefaultApp" runat="server" />
</form>
</body>
</html>
