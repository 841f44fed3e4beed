<%@ Page Language="C#" Inherits="SourceCode.WebDesigner.WebForms.DownloadPage" %>
<html>
<body>
  <form id="form1" runat="server"></form>
</body>
</html>
