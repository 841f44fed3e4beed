<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Expressions.ExpressionBuilder" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls.Input" TagPrefix="sfi" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:PaneContainer ID="ExpressionBuilderPaneContainer" runat="server">
            <Panes>
            <sfc:Pane ID="Pane1" runat="server">
                <Content>
                <sfc:PaneContainer ID="PaneContainer2" runat="server">
                    <Panes>
                    <sfc:Pane ID="Pane2" runat="server">
                        <Content>
                        <sfc:Panel ID="EBExpressionHeaderPanel" runat="server">
                            <Content>
                            <sfc:FormField ID="ffHeader" runat="server">
                                <sfi:Textbox ID="EBtxtExpressionHeader" runat="server" />
                                <sfi:HiddenField ID="EBExpressionID" runat="server" />
                            </sfc:FormField>
                            </Content>
                        </sfc:Panel>
                        </Content>
                    </sfc:Pane>
                    <sfc:Pane ID="Pane3" runat="server">
                        <Content>
                        <sfc:Panel ID="EBExpressionsPanel" runat="server">
                            <Toolbars>
                            <sfc:ToolbarGroup ID="ToolbarGroup1" runat="server">
                                <sfc:Toolbar ID="Toolbar1" runat="server">
                                    <sfc:ToolbarButton ID="DeleteExpressionTerm" runat="server" />
                                    <sfc:ToolbarDivider ID="ToolbarDivider10" runat="server" />
                                    <sfc:ToolbarButton ID="ClearAllExpressionTerms" runat="server" />
                                    <sfc:ToolbarDivider ID="ToolbarDivider11" runat="server" />
                                    <sfc:ToolbarButton ID="ExpressionValidateButton" runat="server" />
                                    <sfc:ToolbarDivider ID="ToolbarDivider1" runat="server" />
                                </sfc:Toolbar>
                            </sfc:ToolbarGroup>
                            </Toolbars>
                        </sfc:Panel>
                        </Content>
                    </sfc:Pane>
                    <sfc:Pane ID="Pane4" runat="server">
                        <Content>
                        <sfc:Panel ID="EBExpressionPreviewPanel" runat="server" />
                        </Content>
                    </sfc:Pane>
                    </Panes>
                </sfc:PaneContainer>
                </Content>
            </sfc:Pane>
            <sfc:Pane ID="Pane5" runat="server">
                <Content>
                <sfc:Panel ID="EBContextPanel" runat="server">
                    <Content>
                    <sfc:TabBox ID="EBContextTabBox" runat="server">
                        <sfc:Tabs ID="EBContextTabs" runat="server">
                            <sfc:Tab ID="ContextTab" runat="server" />
                            <sfc:Tab ID="OperatorsTab" runat="server" />
                        </sfc:Tabs>
                        <sfc:TabBody ID="TabBody1" runat="server">
                            <sfc:TabContent ID="EBContextTabsContent" runat="server" />
                        </sfc:TabBody>
                    </sfc:TabBox>
                    </Content>
                </sfc:Panel>
                </Content>
            </sfc:Pane>
            </Panes>
        </sfc:PaneContainer>
    </form>
</body>
</html>
