<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Webfiles.content.html.RuntimeFilterOrder.RuntimeFilterOrder" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls.Input" TagPrefix="sfi" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:PaneContainer ID="FilterPaneContainer" runat="server">
            <Panes>
            <sfc:Pane ID="FilterTopPane" runat="server">
                <Content>
                <asp:Literal ID="headerText" runat="server" OnLoad="UpdateLiteralText" />
                <sfc:FormField ID="FilterNameField" runat="server">
                    <sfi:Textbox ID="FilterName" runat="server" />
                </sfc:FormField>
                </Content>
            </sfc:Pane>
            <sfc:Pane ID="FilterBottomPane" runat="server">
                <Content>
                <sfc:TabBox ID="FilterTabBox" runat="server">
                    <sfc:Tabs ID="FilterTabs" runat="server">
                        <sfc:Tab ID="FilterTab" runat="server" />
                        <sfc:Tab ID="OrderTab" runat="server" />
                    </sfc:Tabs>
                    <sfc:TabBody ID="FilterTabBoxTabBody" runat="server">
                        <sfc:TabContent ID="FilterTabBoxTabsContent" runat="server" />
                    </sfc:TabBody>
                </sfc:TabBox>
                </Content>
            </sfc:Pane>
            </Panes>
        </sfc:PaneContainer>
    </form>
</body>
</html>
