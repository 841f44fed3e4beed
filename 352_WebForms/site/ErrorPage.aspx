<%@ Page Language="C#" Inherits="SourceCode.WebDesigner.WebForms.ErrorPage" %>
<html>
<head id="Head1" runat="server"><title></title></head>
<body>
  <form id="ErrorDisplayPage" runat="server">
    <div id="ErrorMessageNew" runat="server"></div>
  </form>
</body>
</html>
