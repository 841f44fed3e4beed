<%@ Page Language="C#" Inherits="SourceCode.Deployment.SharePoint.Web.ConfigureServiceInstance" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Deployment</title></head>
<body><form id="form1" runat="server"></form></body>
</html>
