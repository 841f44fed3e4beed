<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.SmartObjects.ContextTabContent" %>
<a id="SmartObjectTreeRoot" runat="server"></a>
