<%@ Page Language="C#" Inherits="Administration_ApplicationWizard" %>
<%@ Register Src="~/PageDesigner/WizardDesigner.ascx" TagPrefix="uc" TagName="WizardDesigner" %>
<%@ Register Src="~/PageDesigner/CategoryTree.ascx" TagPrefix="uc" TagName="CategoryTree" %>
<%@ Register Src="~/PageDesigner/ContextMenu_Page.ascx" TagPrefix="uc" TagName="ContextMenu" %>
<%@ Register TagPrefix="wc" Namespace="wizardControls" Assembly="SourceCode.WorkSpace.Web" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<uc:WizardDesigner ID="StepTree1" runat="server" />
<table id="ApplicationTable" runat="server">
<tr><td><input type="text" id="txtApplicationName" runat="server" /></td></tr>
<tr><td><textarea id="txtApplicationDescription" runat="server"></textarea></td></tr>
</table>
<table id="CategoryTable" runat="server">
<tr><td><uc:CategoryTree ID="CategoryTree1" runat="server" /></td></tr>
</table>
<select id="selTheme" runat="server"></select>
<input type="text" id="txtLogoName" runat="server" />
<wc:wizardButton ID="prevStep" runat="server" />
<wc:wizardButton ID="cancelButton" runat="server" />
<wc:wizardButton ID="nextStep" runat="server" />
<wc:wizardButton ID="finishStep" runat="server" />
<input type="hidden" id="selectedApp" runat="server" />
<uc:ContextMenu ID="ContextMenusl" runat="server" />
</form>
</body>
</html>
