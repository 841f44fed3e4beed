<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Webfiles.content.html.RuleDesigner.PartialPage" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls.Input" TagPrefix="sfi" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:PaneContainer ID="RulesWizardPaneContainer" runat="server">
            <Panes>
            <sfc:Pane ID="RulesWizardTopPane" runat="server">
                <Content>
                <sfc:Panel ID="rwTabbedRuleItemSelectorPanel" runat="server">
                    <Content>
                    <div id="rwToolboxPC" runat="server">
                        <div id="rwToolboxSearchPane" runat="server">
                            <div id="rwSearchPanelPanel" runat="server">
                                <sfc:SearchBox ID="rwSearchTxt" runat="server" />
                            </div>
                        </div>
                        <div id="rwToolboxPane" runat="server">
                            <sfc:TabBox ID="RuleItemTabBox" runat="server">
                                <sfc:Tabs ID="Tabs1" runat="server">
                                    <sfc:Tab ID="rwTabbedRuleItemEventsTab" runat="server" />
                                    <sfc:Tab ID="rwTabbedRuleItemConditionsTab" runat="server" />
                                    <sfc:Tab ID="rwTabbedRuleItemActionsTab" runat="server" />
                                </sfc:Tabs>
                                <sfc:TabBody ID="rwTabBody1" runat="server">
                                    <sfc:TabContent ID="rwTabbedRuleItemSelectorContent" runat="server">
                                        <div id="EventsRulePanelbox" runat="server"></div>
                                        <div id="ConditionsRulePanelbox" runat="server"></div>
                                        <div id="ActionsRulePanelbox" runat="server"></div>
                                    </sfc:TabContent>
                                </sfc:TabBody>
                            </sfc:TabBox>
                        </div>
                    </div>
                    </Content>
                </sfc:Panel>
                </Content>
            </sfc:Pane>
            <sfc:Pane ID="RulesWizardBottomPane" runat="server">
                <Content>
                <sfc:Panel ID="RulePanelbox" runat="server">
                    <Toolbars>
                    <sfc:ToolbarGroup ID="rwBottomPaneToolbarGroup" runat="server">
                        <sfc:Toolbar ID="rwBottomPaneToolbar" runat="server">
                            <sfc:ToolbarDivider ID="rwEnableDisableTbDivider" runat="server" />
                            <sfc:ToolbarButton ID="rwMoveDownRuleTb" runat="server" />
                            <sfc:ToolbarButton ID="rwMoveUpRuleTb" runat="server" />
                            <sfc:ToolbarButton ID="rwDeleteRuleTb" runat="server" />
                            <sfc:ToolbarButton ID="rwCommentRuleTb" runat="server" />
                        </sfc:Toolbar>
                    </sfc:ToolbarGroup>
                    </Toolbars>
                </sfc:Panel>
                </Content>
            </sfc:Pane>
            </Panes>
        </sfc:PaneContainer>
        <sfc:Panel ID="RuleSettingsDialog" runat="server">
            <Content>
            <sfc:FormField ID="RuleNameFF" runat="server">
                <sfi:Textbox ID="RuleName" runat="server" />
            </sfc:FormField>
            <sfc:FormField ID="RuleDescFF" runat="server">
                <sfi:TextArea ID="RuleDesc" runat="server" />
            </sfc:FormField>
            </Content>
        </sfc:Panel>
        <sfc:Panel ID="rwCommentsPanel" runat="server">
            <Content>
            <sfi:TextArea ID="rwTxtComments" runat="server" />
            </Content>
        </sfc:Panel>
        <sfc:Panel ID="readOnlyCommentsPanel" runat="server">
            <Content>
            <sfi:TextArea ID="readOnlyTxtComments" runat="server" />
            </Content>
        </sfc:Panel>
        <sfi:HiddenField ID="hiddenRulesXml" runat="server" />
        <sfi:HiddenField ID="configuredRulesDefinitionXml" runat="server" />
    </form>
</body>
</html>
