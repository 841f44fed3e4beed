<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Common.Views.AnalyzerAccordion" %>
