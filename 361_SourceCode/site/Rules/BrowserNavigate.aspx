<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Rules.BrowserNavigate" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls.Input" TagPrefix="sfi" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:PaneContainer ID="BrowserNavigatePC" runat="server">
            <Panes>
            <sfc:Pane ID="PaneURL" runat="server">
                <Content>
                <sfc:FormField ID="BrowserNavigateBaseURLFF" runat="server" />
                <sfc:FormField ID="BrowserNavigateOpenInFF" runat="server" />
                <sfc:Button ID="BrowserNavigateDialogOptionsButton" runat="server" />
                <sfc:FormField ID="BrowserNavigateDialogWidthFF" runat="server">
                    <sfi:Textbox ID="BrowserNavigateDialogWidth" runat="server" />
                </sfc:FormField>
                <sfc:FormField ID="BrowserNavigateDialogHeigthFF" runat="server">
                    <sfi:Textbox ID="BrowserNavigateDialogHeight" runat="server" />
                </sfc:FormField>
                <sfc:FormField ID="BrowserNavigateDialogResizableFF" runat="server">
                    <sfi:Checkbox ID="BrowserNavigateDialogResizable" runat="server" />
                </sfc:FormField>
                <sfc:FormField ID="BrowserNavigateDialogCenterFF" runat="server">
                    <sfi:Checkbox ID="BrowserNavigateDialogCenter" runat="server" />
                </sfc:FormField>
                <sfc:FormField ID="BrowserNavigateDialogTopFF" runat="server">
                    <sfi:Textbox ID="BrowserNavigateDialogTop" runat="server" />
                </sfc:FormField>
                <sfc:FormField ID="BrowserNavigateDialogLeftFF" runat="server">
                    <sfi:Textbox ID="BrowserNavigateDialogLeft" runat="server" />
                </sfc:FormField>
                <sfc:FormField ID="BrowserNavigateDialogStatusFF" runat="server">
                    <sfi:Checkbox ID="BrowserNavigateDialogStatus" runat="server" />
                </sfc:FormField>
                </Content>
            </sfc:Pane>
            <sfc:Pane ID="PaneGrid" runat="server">
                <Content>
                <sfc:Grid ID="URLParameters" runat="server">
                    <Toolbars>
                    <sfc:ToolbarGroup ID="URLParametersToolbarGroup" runat="server">
                        <sfc:Toolbar ID="URLParametersToolbar" runat="server">
                            <sfc:ToolbarButton ID="URLParametersAddPropertyButton" runat="server" />
                            <sfc:ToolbarDivider ID="ToolbarDivider1" runat="server" />
                            <sfc:ToolbarButton ID="URLParametersEditPropertyButton" runat="server" />
                            <sfc:ToolbarDivider ID="ToolbarDivider2" runat="server" />
                            <sfc:ToolbarButton ID="URLParametersRemovePropertyButton" runat="server" />
                            <sfc:ToolbarDivider ID="ToolbarDivider3" runat="server" />
                            <sfc:ToolbarButton ID="URLParametersRemoveAllPropertiesButton" runat="server" />
                        </sfc:Toolbar>
                    </sfc:ToolbarGroup>
                    </Toolbars>
                    <Columns>
                    <sfc:GridColumn>
                        <EditTemplate><sfi:Textbox ID="ParamName" runat="server" /></EditTemplate>
                    </sfc:GridColumn>
                    </Columns>
                </sfc:Grid>
                </Content>
            </sfc:Pane>
            <sfc:Pane ID="PanePreview" runat="server">
                <Content>
                <sfc:Panel ID="FormNavigatePreviewPanel" runat="server">
                    <Content>
                    <a id="FormNavigatePreviewURL" runat="server"></a>
                    </Content>
                </sfc:Panel>
                </Content>
            </sfc:Pane>
            </Panes>
        </sfc:PaneContainer>
    </form>
</body>
</html>
