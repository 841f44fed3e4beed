<%@ Page Language="C#" Inherits="Default" %>
<html>
<head id="Head1" runat="server"><title></title></head>
<body>
  <form id="frmWebDesigner" runat="server">
    <input type="hidden" id="IsUserSearch" value="false" runat="server" />
    <input type="hidden" id="EventData" runat="server" />
    <input type="hidden" id="MetaData" runat="server" />
    <input type="hidden" id="MailData" runat="server" />
    <input type="hidden" id="FileVersion" runat="server" />
    <input type="hidden" id="ServiceUrl" runat="server" />
    <input type="hidden" id="RootUrl" runat="server" />
    <input type="hidden" id="txtInputData" runat="server" />
    <input type="hidden" id="DesignerPlugIns" runat="server" />
    <input type="hidden" id="EventDataTest" runat="server" />
    <input type="hidden" id="UserName" runat="server" />
    <input type="hidden" id="SaveVersion" runat="server" />
    <div id="WizardDiv" runat="server"><iframe id="WizardDivFrame" runat="server"></iframe></div>
    <div id="WizardContextDiv" runat="server"><iframe id="WizardContextDivFrame" runat="server"></iframe></div>
    <div id="GuideDiv" runat="server"><iframe id="GuideDivFrame" runat="server"></iframe></div>
    <div id="EventDragData" runat="server"></div>
  </form>
</body>
</html>
