<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.StyleBuilder.StyleBuilderDialog" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls.Input" TagPrefix="sfi" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfi:HiddenField ID="culturesXml" runat="server" />
        <sfi:HiddenField ID="currentCulture" runat="server" />
        <sfi:HiddenField ID="dropDownClear" runat="server" />
        <sfi:HiddenField ID="dropDownNone" runat="server" />
        <sfc:TabBox ID="StyleBuilderTabBox" runat="server">
            <sfc:Tabs ID="StyleBuilderTabs" runat="server">
                <sfc:Tab ID="FormatTab" runat="server" />
                <sfc:Tab ID="FontTab" runat="server" />
                <sfc:Tab ID="BordersTab" runat="server" />
                <sfc:Tab ID="MarginTab" runat="server" />
                <sfc:Tab ID="PaddingTab" runat="server" />
                <sfc:Tab ID="BackgroundTab" runat="server" />
            </sfc:Tabs>
            <sfc:TabBody ID="StyleBuilderTabBody" runat="server">
                <sfc:TabContent ID="StyleBuilderTabContent" runat="server">
                    <sfc:PaneContainer ID="StyleBuilderFormatContainer" runat="server">
                        <Panes>
                        <sfc:Pane ID="StyleBuilderFormatListPane" runat="server">
                            <Content>
                            <sfc:Grid ID="StyleBuilderFormatListGrid" runat="server" />
                            </Content>
                        </sfc:Pane>
                        <sfc:Pane ID="StyleBuilderFormatContentPane" runat="server">
                            <Content>
                            <sfc:PaneContainer ID="StyleBuilderFormatContentPaneContainer" runat="server">
                                <Panes>
                                <sfc:Pane ID="StyleBuilderFormatPreviewPane" runat="server">
                                    <Content>
                                    <sfc:Panel ID="StyleBuilderFormatPreviewPanel" runat="server" />
                                    </Content>
                                </sfc:Pane>
                                <sfc:Pane ID="StyleBuilderFormatTabsPane" runat="server">
                                    <Content>
                                    <sfc:Panel ID="None_Content" runat="server" />
                                    <sfc:Panel ID="Number_Content" runat="server">
                                        <Content>
                                        <sfi:Textbox ID="styleBuilderDecimalPlaces" runat="server" />
                                        <sfi:Checkbox ID="styleBuilderUseSeparator" runat="server" />
                                        <sfc:Grid ID="styleBuilderNegativeNumbers" runat="server" />
                                        <sfi:RadioButtonGroup ID="styleBuilderNumberLocaleRadio" runat="server">
                                            <sfi:RadioButton ID="styleBuilderNumberUseUserLocale" runat="server" />
                                            <sfi:RadioButton ID="styleBuilderNumberUseSpecificLocale" runat="server" />
                                        </sfi:RadioButtonGroup>
                                        </Content>
                                    </sfc:Panel>
                                    <sfc:Panel ID="Currency_Content" runat="server">
                                        <Content>
                                        <sfi:Textbox ID="styleBuilderCurrencyDecimalPlaces" runat="server" />
                                        <sfi:Textbox ID="styleBuilderCurrencySymbol" runat="server" />
                                        <sfc:Grid ID="styleBuilderCurrencyNegativeNumbers" runat="server" />
                                        <sfi:RadioButtonGroup ID="styleBuilderCurrencyLocaleRadio" runat="server">
                                            <sfi:RadioButton ID="styleBuilderCurrencyUseUserLocale" runat="server" />
                                            <sfi:RadioButton ID="styleBuilderCurrencyUseSpecificLocale" runat="server" />
                                        </sfi:RadioButtonGroup>
                                        </Content>
                                    </sfc:Panel>
                                    <sfc:Panel ID="Date_Content" runat="server">
                                        <Content>
                                        <sfi:RadioButtonGroup ID="styleBuilderDateLocaleRadio" runat="server">
                                            <sfi:RadioButton ID="styleBuilderDateUseUserLocale" runat="server" />
                                            <sfi:RadioButton ID="styleBuilderDateUseSpecificLocale" runat="server" />
                                        </sfi:RadioButtonGroup>
                                        </Content>
                                    </sfc:Panel>
                                    <sfc:Panel ID="Percentage_Content" runat="server">
                                        <Content>
                                        <sfi:Textbox ID="styleBuilderPercentage" runat="server" />
                                        <sfi:RadioButtonGroup ID="styleBuilderPercentageLocaleRadio" runat="server">
                                            <sfi:RadioButton ID="styleBuilderPercentageUseUserLocale" runat="server" />
                                            <sfi:RadioButton ID="styleBuilderPercentageUseSpecificLocale" runat="server" />
                                        </sfi:RadioButtonGroup>
                                        </Content>
                                    </sfc:Panel>
                                    <sfc:Panel ID="Scientific_Content" runat="server">
                                        <Content>
                                        <sfi:Textbox ID="styleBuilderScientific" runat="server" />
                                        <sfi:RadioButtonGroup ID="styleBuilderScientificLocaleRadio" runat="server">
                                            <sfi:RadioButton ID="styleBuilderScientificUseUserLocale" runat="server" />
                                            <sfi:RadioButton ID="styleBuilderScientificUseSpecificLocale" runat="server" />
                                        </sfi:RadioButtonGroup>
                                        </Content>
                                    </sfc:Panel>
                                    <sfc:Panel ID="Custom_Content" runat="server">
                                        <Content>
                                        <sfi:Textbox ID="styleBuilderCustomTextBox" runat="server" />
                                        <sfc:Grid ID="styleBuilderCustomGrid" runat="server" />
                                        <sfi:RadioButtonGroup ID="styleBuilderCustomLocaleRadio" runat="server">
                                            <sfi:RadioButton ID="styleBuilderCustomUseUserLocale" runat="server" />
                                            <sfi:RadioButton ID="styleBuilderCustomUseSpecificLocale" runat="server" />
                                        </sfi:RadioButtonGroup>
                                        </Content>
                                    </sfc:Panel>
                                    <sfc:Panel ID="Special_Content" runat="server">
                                        <Content>
                                        <sfc:Grid ID="styleBuilderSpecialGrid" runat="server" />
                                        <sfi:RadioButtonGroup ID="styleBuilderSpecialLocaleRadio" runat="server">
                                            <sfi:RadioButton ID="styleBuilderSpecialUseUserLocale" runat="server" />
                                            <sfi:RadioButton ID="styleBuilderSpecialUseSpecificLocale" runat="server" />
                                        </sfi:RadioButtonGroup>
                                        </Content>
                                    </sfc:Panel>
                                    <sfc:Panel ID="Duration_Content" runat="server">
                                        <Content>
                                        <sfc:Grid ID="styleBuilderDurationConvertFromGrid" runat="server" />
                                        <sfc:Grid ID="styleBuilderDurationFormatGrid" runat="server" />
                                        <sfi:RadioButtonGroup ID="styleBuilderDurationLocaleRadio" runat="server">
                                            <sfi:RadioButton ID="styleBuilderDurationUseUserLocale" runat="server" />
                                            <sfi:RadioButton ID="styleBuilderDurationUseSpecificLocale" runat="server" />
                                        </sfi:RadioButtonGroup>
                                        </Content>
                                    </sfc:Panel>
                                    </Content>
                                </sfc:Pane>
                                </Panes>
                            </sfc:PaneContainer>
                            </Content>
                        </sfc:Pane>
                        </Panes>
                    </sfc:PaneContainer>
                    <sfi:HiddenField ID="styleBuilderFontFamilyOptions" runat="server" />
                    <sfc:PaneContainer ID="StyleBuildeOtherTabsStyleContainer" runat="server">
                        <Panes>
                        <sfc:Pane ID="StyleBuilderPropertiesPane" runat="server">
                            <Content>
                            <sfc:Panel ID="StyleBuilderProperties" runat="server">
                                <Content>
                                <sfc:FormField ID="FormFieldFontFamily" runat="server" />
                                <sfc:FormField ID="FormFieldFontStyle" runat="server" />
                                <sfc:FormField ID="FormFieldFontSize" runat="server" />
                                <sfc:FormField ID="FormFieldColorPicker" runat="server" />
                                <sfc:FormField ID="FormFieldFontAlign" runat="server">
                                    <sfc:ToolbarGroup ID="StyleBuilderToolbarGroupTextAlignLeft" runat="server">
                                        <sfc:Toolbar ID="StyleBuilderToolbarTextAlignLeft" runat="server">
                                            <sfc:ToolbarButton ID="styleBuilderTextAlign_left" runat="server" />
                                        </sfc:Toolbar>
                                    </sfc:ToolbarGroup>
                                    <sfc:ToolbarGroup ID="StyleBuilderToolbarGroupTextAlignCenter" runat="server">
                                        <sfc:Toolbar ID="StyleBuilderToolbarTextAlignCenter" runat="server">
                                            <sfc:ToolbarButton ID="styleBuilderTextAlign_center" runat="server" />
                                        </sfc:Toolbar>
                                    </sfc:ToolbarGroup>
                                    <sfc:ToolbarGroup ID="StyleBuilderToolbarGroupTextAlignRight" runat="server">
                                        <sfc:Toolbar ID="StyleBuilderToolbarTextAlignRight" runat="server">
                                            <sfc:ToolbarButton ID="styleBuilderTextAlign_right" runat="server" />
                                        </sfc:Toolbar>
                                    </sfc:ToolbarGroup>
                                    <sfc:ToolbarGroup ID="StyleBuilderToolbarGroupTextAlignJustify" runat="server">
                                        <sfc:Toolbar ID="StyleBuilderToolbarTextAlignJustify" runat="server">
                                            <sfc:ToolbarButton ID="styleBuilderTextAlign_justify" runat="server" />
                                        </sfc:Toolbar>
                                    </sfc:ToolbarGroup>
                                </sfc:FormField>
                                <sfc:FormField ID="FormFieldTextDecoration" runat="server">
                                    <sfc:ToolbarGroup ID="StyleBuilderToolbarGroupTextDecorationNone" runat="server">
                                        <sfc:Toolbar ID="StyleBuilderToolbarTextDecorationNone" runat="server">
                                            <sfc:ToolbarButton ID="styleBuilderTextDecoration_none" runat="server" />
                                        </sfc:Toolbar>
                                    </sfc:ToolbarGroup>
                                    <sfc:ToolbarGroup ID="StyleBuilderToolbarGroupTextDecorationUnderline" runat="server">
                                        <sfc:Toolbar ID="StyleBuilderToolbarTextDecorationUnderline" runat="server">
                                            <sfc:ToolbarButton ID="styleBuilderTextDecoration_underline" runat="server" />
                                        </sfc:Toolbar>
                                    </sfc:ToolbarGroup>
                                    <sfc:ToolbarGroup ID="StyleBuilderToolbarGroupTextDecorationLineThrough" runat="server">
                                        <sfc:Toolbar ID="StyleBuilderToolbarTextDecorationLineThrough" runat="server">
                                            <sfc:ToolbarButton ID="styleBuilderTextDecoration_linethrough" runat="server" />
                                        </sfc:Toolbar>
                                    </sfc:ToolbarGroup>
                                </sfc:FormField>
                                <sfc:FormField ID="BorderStyleFormField" runat="server" />
                                <sfc:FormField ID="BorderColorFormField" runat="server" />
                                <sfc:FormField ID="BorderWidthFormField" runat="server" />
                                <sfc:FormField ID="FormField" runat="server">
                                    <sfc:ToolbarGroup ID="ToolbarGroup1" runat="server">
                                        <sfc:Toolbar ID="BorderTopToolbar" runat="server">
                                            <sfc:ToolbarButton ID="BorderTop" runat="server" />
                                        </sfc:Toolbar>
                                    </sfc:ToolbarGroup>
                                    <sfc:ToolbarGroup ID="ToolbarGroup2" runat="server">
                                        <sfc:Toolbar ID="Toolbar1" runat="server">
                                            <sfc:ToolbarButton ID="BorderDefault" runat="server" />
                                        </sfc:Toolbar>
                                    </sfc:ToolbarGroup>
                                    <sfc:ToolbarGroup ID="ToolbarGroup3" runat="server">
                                        <sfc:Toolbar ID="Toolbar3" runat="server">
                                            <sfc:ToolbarButton ID="BorderBottom" runat="server" />
                                        </sfc:Toolbar>
                                    </sfc:ToolbarGroup>
                                    <sfc:ToolbarGroup ID="ToolbarGroup4" runat="server">
                                        <sfc:Toolbar ID="Toolbar4" runat="server">
                                            <sfc:ToolbarButton ID="BorderNone" runat="server" />
                                        </sfc:Toolbar>
                                    </sfc:ToolbarGroup>
                                    <sfc:ToolbarGroup ID="ToolbarGroup5" runat="server">
                                        <sfc:Toolbar ID="Toolbar5" runat="server">
                                            <sfc:ToolbarButton ID="BorderLeft" runat="server" />
                                        </sfc:Toolbar>
                                    </sfc:ToolbarGroup>
                                    <sfc:ToolbarGroup ID="ToolbarGroup6" runat="server">
                                        <sfc:Toolbar ID="Toolbar6" runat="server">
                                            <sfc:ToolbarButton ID="BorderRight" runat="server" />
                                        </sfc:Toolbar>
                                    </sfc:ToolbarGroup>
                                </sfc:FormField>
                                <sfc:FormField ID="StyleBuilderMarginFormFieldDefault" runat="server" />
                                <sfc:FormField ID="StyleBuilderMarginFormFieldTop" runat="server" />
                                <sfc:FormField ID="StyleBuilderMarginFormFieldRight" runat="server" />
                                <sfc:FormField ID="StyleBuilderMarginFormFieldBottom" runat="server" />
                                <sfc:FormField ID="StyleBuilderMarginFormLeft" runat="server" />
                                <sfc:FormField ID="StyleBuilderPaddingFormFieldDefault" runat="server" />
                                <sfc:FormField ID="StyleBuilderPaddingFormFieldTop" runat="server" />
                                <sfc:FormField ID="StyleBuilderPaddingFormFieldRight" runat="server" />
                                <sfc:FormField ID="StyleBuilderPaddingFormFieldBottom" runat="server" />
                                <sfc:FormField ID="StyleBuilderPaddingFormFieldLeft" runat="server" />
                                <sfc:FormField ID="FormFieldBackgroundColorPicker" runat="server" />
                                <sfc:FormField ID="StyleBuilderBackgroundgroundImageFormField" runat="server">
                                    <sfc:LookupBox ID="StyleBuilderBackgroundImageName" runat="server" />
                                </sfc:FormField>
                                <sfc:FormField ID="StyleBuilderBackgroundgroundImageRepeatHorizontallyFormField" runat="server">
                                    <sfi:Checkbox ID="BackgroundImageRepeatHorizontallyCheckbox" runat="server" />
                                </sfc:FormField>
                                <sfc:FormField ID="StyleBuilderBackgroundgroundImageRepeatVerticalFormField" runat="server">
                                    <sfi:Checkbox ID="BackgroundImageRepeatVerticallyCheckbox" runat="server" />
                                </sfc:FormField>
                                <sfc:FormField ID="StyleBuilderBackgroundgroundImageSizeFormField" runat="server" />
                                <sfc:FormField ID="StyleBuilderBackgroundgroundImagePositionFormField" runat="server" />
                                <sfc:FormField ID="StyleBuilderBackgroundgroundImageShadowFormField" runat="server">
                                    <sfi:Checkbox ID="BackgroundImageShadowCheckbox" runat="server" />
                                </sfc:FormField>
                                <sfc:FormField ID="StyleBuilderBackgroundgroundImageRoundedCornerFormField" runat="server" />
                                </Content>
                            </sfc:Panel>
                            </Content>
                        </sfc:Pane>
                        <sfc:Pane ID="StyleBuilderPreviewPane" runat="server">
                            <Content>
                            <sfc:Panel ID="jq_styleBuilderPreviewPanelbox" runat="server" />
                            </Content>
                        </sfc:Pane>
                        </Panes>
                    </sfc:PaneContainer>
                </sfc:TabContent>
            </sfc:TabBody>
        </sfc:TabBox>
    </form>
</body>
</html>
