<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.AppStudio.PartialGrid" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls.Input" TagPrefix="sfi" %>
<%@ Register Src="~/UserControls/WebUserControl1.ascx" TagName="CategoryExplorer" TagPrefix="uc" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:PaneContainer ID="AppStudioLandingPC" runat="server">
            <Panes>
            <sfc:Pane ID="AppStudioIntroPane" runat="server">
                <Content>
                <sfc:Panel ID="AppStudioIntroPanel" runat="server">
                    <Content>
                    <div id="NewHeaderDesigners" runat="server"></div>
                    <div id="NewDesignerOptionsA" runat="server">
                        <sfi:OptionSelectBox ID="AppStudioIntroOSB" runat="server">
                            <sfi:OptionSelect ID="SmartObjectOptionSelect" runat="server" Visible="false" />
                            <sfi:OptionSelect ID="ViewOptionSelect" runat="server" Visible="false" />
                            <sfi:OptionSelect ID="FormOptionSelect" runat="server" Visible="false" />
                            <sfi:OptionSelect ID="ProcessOptionSelect" runat="server" Visible="false" />
                        </sfi:OptionSelectBox>
                    </div>
                    <div id="HeaderBarDesigners" runat="server"></div>
                    <div id="RecentObjects" runat="server"></div>
                    <div id="RecentFolders" runat="server"></div>
                    </Content>
                </sfc:Panel>
                </Content>
            </sfc:Pane>
            </Panes>
        </sfc:PaneContainer>
        <sfc:PaneContainer ID="AppStudioGridPC" runat="server">
            <Panes>
            <sfc:Pane ID="MainNavigationPane" runat="server">
                <Content>
                <uc:CategoryExplorer ID="CategoryExplorerPanel" runat="server" />
                </Content>
            </sfc:Pane>
            <sfc:Pane ID="MainGridPane" runat="server">
                <Content>
                <sfc:Grid ID="AppStudioGrid" runat="server">
                    <Toolbars>
                    <sfc:ToolbarGroup ID="AppStudioGridToolbars" runat="server">
                        <sfc:Toolbar ID="AppStudioToolbar" runat="server">
                            <sfc:ToolbarButton ID="AppStudioGridOverflowButton" runat="server" />
                            <sfc:ToolbarDropDownButton ID="AppStudioGridDropDownNewButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider1" runat="server" />
                            <sfc:ToolbarButton ID="AppStudioGridEditButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider2" runat="server" />
                            <sfc:ToolbarButton ID="AppStudioGridDeleteButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider3" runat="server" />
                            <sfc:ToolbarButton ID="AppStudioGridSaveAsButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider4" runat="server" />
                            <sfc:ToolbarButton ID="AppStudioGridSecurityButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider18" runat="server" />
                            <sfc:ToolbarDropDownButton ID="AppStudioGridRunDropDownButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider5" runat="server" />
                            <sfc:ToolbarButton ID="AppStudioGridDesignViewButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider6" runat="server" />
                            <sfc:ToolbarButton ID="AppStudioGridDesignFormButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider7" runat="server" />
                            <sfc:ToolbarButton ID="AppStudioGridDesignProcessButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider8" runat="server" />
                            <sfc:ToolbarButton ID="AppStudioGridGenerateViewButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider9" runat="server" />
                            <sfc:ToolbarButton ID="AppStudioGridGenerateFormButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider10" runat="server" />
                            <sfc:ToolbarButton ID="AppStudioGridCheckInButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider11" runat="server" />
                            <sfc:ToolbarButton ID="AppStudioGridCheckOutButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider12" runat="server" />
                            <sfc:ToolbarButton ID="AppStudioGridUndoCheckOutButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider13" runat="server" />
                            <sfc:ToolbarButton ID="AppStudioGridRenameButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider14" runat="server" />
                            <sfc:ToolbarButton ID="AppStudioGridShowCategoryButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider15" runat="server" />
                            <sfc:ToolbarButton ID="AppStudioGridMoveToButton" runat="server" />
                            <sfc:ToolbarDivider ID="AppStudioGridToolbarDivider16" runat="server" />
                            <sfc:ToolbarButton ID="AppStudioGridRefreshButton" runat="server" />
                        </sfc:Toolbar>
                    </sfc:ToolbarGroup>
                    </Toolbars>
                    <Footer>
                    <sfc:ToolbarGroup ID="AppStudioFooterToolbarGroup" runat="server">
                        <sfc:Toolbar ID="AppStudioFooterToolbar" runat="server" />
                    </sfc:ToolbarGroup>
                    </Footer>
                </sfc:Grid>
                </Content>
            </sfc:Pane>
            </Panes>
        </sfc:PaneContainer>
    </form>
</body>
</html>
