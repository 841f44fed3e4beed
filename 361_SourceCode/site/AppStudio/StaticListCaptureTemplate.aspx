<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.AppStudio.StaticListCaptureTemplate" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:ToolbarGroup ID="PropertiesGridToolbarGroup" runat="server">
            <sfc:Toolbar ID="propsToolbar" runat="server">
                <sfc:ToolbarLabel ID="toolBarLabel" runat="server" />
                <sfc:ToolbarButton ID="MovePropertyUpButton" runat="server" />
                <sfc:ToolbarDivider ID="ToolbarDivider1" runat="server" />
                <sfc:ToolbarButton ID="EditButton" runat="server" />
                <sfc:ToolbarDivider ID="ToolbarDivider9" runat="server" />
                <sfc:ToolbarButton ID="RemoveButton" runat="server" />
            </sfc:Toolbar>
        </sfc:ToolbarGroup>
    </form>
</body>
</html>
