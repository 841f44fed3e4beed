<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Views.ViewSettingsWidgetContent" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:PaneContainer ID="ViewSettingsWidgetContent_Container" runat="server" />
    </form>
</body>
</html>
