<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.SmartObjects.PartialPage" %>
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
        <sfc:Wizard ID="SoWizard" runat="server">
            <Steps>
            <sfc:WizardStep ID="DetailsStep" runat="server">
                <StepContent>
                <sfc:FormField ID="FormField1" runat="server">
                    <sfi:HiddenField ID="soGuid" runat="server" />
                    <sfi:HiddenField ID="isEdit" runat="server" />
                    <sfi:HiddenField ID="soSysName" runat="server" />
                    <sfi:Textbox ID="soNameText" runat="server" />
                </sfc:FormField>
                <sfc:FormField ID="FormField2" runat="server">
                    <sfi:TextArea ID="soDescText" runat="server" />
                </sfc:FormField>
                <sfc:FormField ID="FormField4" runat="server">
                    <sfc:CategoryLookup ID="CategoryLookup1" runat="server" />
                    <sfi:HiddenField ID="SOCategoryId" runat="server" />
                    <sfi:HiddenField ID="SOCategoryPath" runat="server" />
                </sfc:FormField>
                <sfc:FormField ID="FormField3" runat="server">
                    <sfi:RadioBox ID="SOTypeSelector" runat="server">
                        <Buttons>
                        <sfi:RadioBoxButton ID="SimpleSoButton" runat="server" />
                        <sfi:RadioBoxButton ID="CompositeSoButton" runat="server" />
                        </Buttons>
                    </sfi:RadioBox>
                </sfc:FormField>
                <sfc:FormField ID="FFLinkProcess" runat="server">
                    <sfi:Checkbox ID="SOLinkProcess" runat="server" />
                </sfc:FormField>
                <sfc:Button ID="btnCreateSmartObject" runat="server" />
                <sfc:Button ID="Button1" runat="server" />
                </StepContent>
            </sfc:WizardStep>
            <sfc:WizardStep ID="SimpleSOPropertiesStep" runat="server">
                <StepContent>
                <sfc:ToolbarGroup ID="PropertiesGridToolbarGroup" runat="server">
                    <sfc:Toolbar ID="propsToolbar" runat="server">
                        <sfc:ToolbarButton ID="AddPropertyButton" runat="server" />
                        <sfc:ToolbarDivider ID="ToolbarDivider1" runat="server" />
                        <sfc:ToolbarButton ID="EditPropertyButton" runat="server" />
                        <sfc:ToolbarDivider ID="ToolbarDivider2" runat="server" />
                        <sfc:ToolbarButton ID="RemovePropertyButton" runat="server" />
                        <sfc:ToolbarDivider ID="ToolbarDivider3" runat="server" />
                        <sfc:ToolbarButton ID="RemoveAllPropertiesButton" runat="server" />
                        <sfc:ToolbarDivider ID="ToolbarDivider4" runat="server" />
                        <sfc:ToolbarButton ID="MovePropertyUpButton" runat="server" />
                        <sfc:ToolbarDivider ID="ToolbarDivider5" runat="server" />
                        <sfc:ToolbarButton ID="MovePropertyDownButton" runat="server" />
                    </sfc:Toolbar>
                </sfc:ToolbarGroup>
                <sfc:Grid ID="SmartObjectPropertiesGrid" runat="server" />
                </StepContent>
            </sfc:WizardStep>
            <sfc:WizardStep ID="CompositeSOPropertiesStep" runat="server">
                <StepContent>
                <sfc:PaneContainer ID="CompositeMethodsPropsLayoutPC" runat="server">
                    <Panes>
                    <sfc:Pane ID="LeftNavPane" runat="server">
                        <Content>
                        <div id="Step1Panel" runat="server"></div>
                        </Content>
                    </sfc:Pane>
                    <sfc:Pane ID="ContentPane" runat="server">
                        <Content>
                        <sfc:TabBox runat="server">
                            <sfc:Tabs runat="server">
                                <sfc:Tab ID="CompositePropertiesTab" runat="server" />
                                <sfc:Tab ID="CompositeMethodsTab" runat="server" />
                            </sfc:Tabs>
                        </sfc:TabBox>
                        <sfc:Grid ID="SmartObjectMethodsGrid" runat="server">
                            <Toolbars>
                            <sfc:ToolbarGroup ID="CompositeMethodsToolbarGroup" runat="server">
                                <sfc:Toolbar ID="CompositeMethodsToolbar" runat="server">
                                    <sfc:ToolbarButton ID="addMethodButton" runat="server" />
                                    <sfc:ToolbarDivider ID="ToolbarDivider14" runat="server" />
                                    <sfc:ToolbarButton ID="editMethodButton" runat="server" />
                                    <sfc:ToolbarDivider ID="ToolbarDivider15" runat="server" />
                                    <sfc:ToolbarButton ID="removeMethodButton" runat="server" />
                                    <sfc:ToolbarDivider ID="ToolbarDivider16" runat="server" />
                                    <sfc:ToolbarButton ID="removeAllMethodButton" runat="server" />
                                </sfc:Toolbar>
                            </sfc:ToolbarGroup>
                            </Toolbars>
                        </sfc:Grid>
                        </Content>
                    </sfc:Pane>
                    </Panes>
                </sfc:PaneContainer>
                </StepContent>
            </sfc:WizardStep>
            <sfc:WizardStep ID="AssociationsStep" runat="server">
                <StepContent>
                <sfc:PaneContainer ID="AssociationsLayoutPC" runat="server">
                    <Panes>
                    <sfc:Pane ID="AssociationsLeftPane" runat="server">
                        <Content>
                        <uc:CategoryExplorer ID="CategoryExplorerPanel" runat="server" />
                        </Content>
                    </sfc:Pane>
                    <sfc:Pane ID="AssociationsRightPane" runat="server">
                        <Content>
                        <sfc:PaneContainer ID="AssociationsPaneContainer" runat="server">
                            <Panes>
                            <sfc:Pane ID="AssociationsPane" runat="server">
                                <Content>
                                <sfc:PaneContainer ID="AssociationsSubPaneContainer" runat="server">
                                    <Panes>
                                    <sfc:Pane ID="AssociationsSubPane" runat="server">
                                        <Content>
                                        <sfc:Grid ID="SmartObjectAssociationsGrid" runat="server">
                                            <Toolbars>
                                            <sfc:ToolbarGroup ID="AssociationsPanelToolbarGroup" runat="server">
                                                <sfc:Toolbar ID="assocToolbar" runat="server">
                                                    <sfc:ToolbarButton ID="addAssocButton" runat="server" />
                                                    <sfc:ToolbarDivider ID="ToolbarDivider6" runat="server" />
                                                    <sfc:ToolbarButton ID="editAssocButton" runat="server" />
                                                    <sfc:ToolbarDivider ID="ToolbarDivider7" runat="server" />
                                                    <sfc:ToolbarButton ID="removeAssocButton" runat="server" />
                                                    <sfc:ToolbarDivider ID="ToolbarDivider8" runat="server" />
                                                    <sfc:ToolbarButton ID="removeAllAssocButton" runat="server" />
                                                </sfc:Toolbar>
                                            </sfc:ToolbarGroup>
                                            </Toolbars>
                                        </sfc:Grid>
                                        </Content>
                                    </sfc:Pane>
                                    </Panes>
                                </sfc:PaneContainer>
                                </Content>
                            </sfc:Pane>
                            </Panes>
                        </sfc:PaneContainer>
                        </Content>
                    </sfc:Pane>
                    </Panes>
                </sfc:PaneContainer>
                </StepContent>
            </sfc:WizardStep>
            </Steps>
        </sfc:Wizard>
        <sfi:HiddenField ID="SmartObjectDefinition" runat="server" />
        <sfi:HiddenField ID="CurrentAssociationXml" runat="server" />
        <sfi:HiddenField ID="CurrentMethodXml" runat="server" />
        <sfi:HiddenField ID="SmartObjectExtraXml" runat="server" />
        <sfi:HiddenField ID="SelectedAssociation" runat="server" />
        <sfi:HiddenField ID="HiddenFieldSMOSettings" runat="server" />
    </form>
</body>
</html>
