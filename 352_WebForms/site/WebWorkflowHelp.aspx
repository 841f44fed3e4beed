<%@ Page Language="C#" Inherits="WebWorkflowHelp" %>
<html>
<head id="Head1" runat="server"><title></title></head>
<body>
  <form id="form1" runat="server"></form>
</body>
</html>
