<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.SmartObjects.ServiceObjectMethodBrowser" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:Panel ID="ServiceObjectMethodBrowserTreePanel" runat="server" />
    </form>
</body>
</html>
