<%@ Page Language="C#" Inherits="EventBus_EventBus_Wizard" %>
<%@ Register Src="~/PageDesigner/WizardDesigner.ascx" TagPrefix="uc" TagName="WizardDesigner" %>
<%@ Register Src="~/PageDesigner/CategoryTree.ascx" TagPrefix="uc" TagName="CategoryTree" %>
<%@ Register Src="~/PageDesigner/ContextMenu_Page.ascx" TagPrefix="uc" TagName="ContextMenu" %>
<%@ Register TagPrefix="wc" Namespace="wizardControls" Assembly="SourceCode.WorkSpace.Web" %>
<html>
<head id="Head1" runat="server">
</head>
<body>
<form id="form1" runat="server">
<uc:WizardDesigner ID="StepTree1" runat="server" />
<input type="text" id="txtCustomEventName" runat="server" />
<textarea id="txtCustomEventDescr" runat="server"></textarea>
<uc:CategoryTree ID="CategoryTree1" runat="server" />
<span id="txtFrom" runat="server"></span>
<span id="txtTo" runat="server"></span>
<span id="txtSubject" runat="server"></span>
<wc:wizardButton ID="Back" runat="server" />
<wc:wizardButton ID="Next" runat="server" />
<wc:wizardButton ID="Finish" runat="server" />
<wc:wizardButton ID="Cancel" runat="server" />
<span id="txtUrlDisplay" runat="server"></span>
<span id="txtUrlAddress" runat="server"></span>
<input type="hidden" id="ebAssemblyMethodsXML" runat="server" />
<input type="hidden" id="selectedApp" runat="server" />
<asp:TextBox ID="txtTreeType" runat="server" />
<asp:TextBox ID="txtSelectCatID" runat="server" />
<asp:TextBox ID="txtRequest" runat="server" />
<asp:TextBox ID="txtID" runat="server" />
<uc:ContextMenu ID="ContextMenusl" runat="server" />
</form>
</body>
</html>
