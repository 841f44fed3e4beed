<%@ Control Language="C#" Inherits="PageDesigner_WizardDesigner" %>
