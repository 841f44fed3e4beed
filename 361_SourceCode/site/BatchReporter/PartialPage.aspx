<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.BatchReporter.PartialPage" %>
<%: Text %>
