<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.SmartObjects.ServiceMethodLinksDialog" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:PaneContainer ID="ServiceMethodLinksDialogPC" runat="server">
            <Panes>
            <sfc:Pane ID="ServiceMethodLinksPane" runat="server">
                <Content>
                <sfc:FormField ID="ServiceObjectMethodFrom" runat="server" />
                <sfc:FormField ID="ServiceObjectLinkType" runat="server" />
                <sfc:FormField ID="ServiceObjectMethodTo" runat="server" />
                <sfc:Grid ID="ServiceMethodLinksGrid" runat="server">
                    <Toolbars>
                    <sfc:ToolbarGroup runat="server">
                        <sfc:Toolbar runat="server">
                            <sfc:ToolbarButton ID="AssignMethodMappingButton" runat="server" />
                            <sfc:ToolbarDivider ID="ToolbarDivider1" runat="server" />
                            <sfc:ToolbarButton ID="ClearMethodMappingButton" runat="server" />
                            <sfc:ToolbarDivider ID="ToolbarDivider2" runat="server" />
                            <sfc:ToolbarButton ID="ClearAllMethodMappingsButton" runat="server" />
                        </sfc:Toolbar>
                    </sfc:ToolbarGroup>
                    </Toolbars>
                </sfc:Grid>
                </Content>
            </sfc:Pane>
            </Panes>
        </sfc:PaneContainer>
    </form>
</body>
</html>
