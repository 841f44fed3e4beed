<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Rules.Order" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:Panel ID="FilterPanel" runat="server">
            <Content>
            <sfc:Grid ID="OrderGrid" runat="server" />
            </Content>
        </sfc:Panel>
    </form>
</body>
</html>
