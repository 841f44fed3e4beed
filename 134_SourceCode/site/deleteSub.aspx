<%@ Page Language="C#" Inherits="deleteSub" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<asp:Button ID="Button1" runat="server" Text="Button1" OnClick="Button1_Click" />
<button id="Button2" runat="server" onserverclick="Button2_ServerClick">Button2</button>
</form>
</body>
</html>
