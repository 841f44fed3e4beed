<%@ Page Language="C#" Inherits="EventBus_CustomEventLandingPage" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<table>
<tr><td id="tdEventBusTopCenter" runat="server"></td><td><img id="Help_Button" runat="server" alt="Help" /></td></tr>
</table>
</form>
</body>
</html>
