<%@ Control Language="C#" Inherits="Management_Controls_FilterCriteriaBar" %>
<asp:Image ID="ToolBarLeft01" runat="server" />
<asp:DropDownList ID="ddlFilter" runat="server" />
<asp:Image ID="ConfigImage" runat="server" />
<table><tr><td id="tdFilterExpand" runat="server"></td></tr></table>
<asp:Image ID="imgFilterExpand" runat="server" />
<table><tr><td id="dtRefershFilterSerach" runat="server"></td></tr></table>
<asp:Image ID="imgRefreshFilterSearch" runat="server" />
<asp:Image ID="Spacer02" runat="server" />
<asp:DropDownList ID="ddlColumns" runat="server" />
<asp:Image ID="Spacer03" runat="server" />
<asp:Image ID="Spacer05" runat="server" />
<asp:Image ID="Spacer06" runat="server" />
<asp:Image ID="Spacer07" runat="server" />
<asp:Image ID="ToolBarRight02" runat="server" />
<asp:CheckBox ID="chkFilterProcessName" runat="server" />
<asp:CheckBox ID="chkFilterActionDisplayName" runat="server" />
<asp:CheckBox ID="chkFilterEventName" runat="server" />
<asp:CheckBox ID="chkFilterFolio" runat="server" />
<asp:CheckBox ID="chkFilterDestination" runat="server" />
<asp:CheckBox ID="chkFilterStartDate" runat="server" />
<table><tr><td id="btnFilterSearch" runat="server"></td></tr></table>
<div id="lblGidView" runat="server"></div>
<table id="NavigationDiv" runat="server"><tr><td></td></tr></table>
<table><tr><td id="Td1" runat="server"></td></tr></table>
<table><tr><td id="prevStep" runat="server"></td></tr></table>
<table><tr><td id="finishStep" runat="server"></td></tr></table>
<table><tr><td id="tdPageNumber" runat="server"></td></tr></table>
<table><tr><td id="nextStep" runat="server"></td></tr></table>
<table><tr><td id="Td2" runat="server"></td></tr></table>
<asp:HiddenField ID="hdnPageSize" runat="server" />
<asp:HiddenField ID="hdnListName" runat="server" />
<asp:HiddenField ID="hdnImagePath" runat="server" />
<asp:HiddenField ID="hdnOrderBy" runat="server" />
<asp:HiddenField ID="hdnSortDirection" runat="server" />
<div id="CollectionPanel" runat="server"></div>
<asp:HiddenField ID="XMLCollection" runat="server" />
<asp:Panel ID="pnlGrid" runat="server" />
<asp:Panel ID="SingleQuery" runat="server" />
<asp:TextBox ID="txtQueryName" runat="server" />
<asp:DropDownList ID="ddlSortColumn" runat="server" />
<asp:DropDownList ID="ddlSortOrder" runat="server" />
<asp:HiddenField ID="XMLQuery" runat="server" />
<asp:Panel ID="SingleQueryGrid" runat="server" />
<asp:Panel ID="ConfigLayout" runat="server" />
<div id="lblCriteriaItems" runat="server"></div>
