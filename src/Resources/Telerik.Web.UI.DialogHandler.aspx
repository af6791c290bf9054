<%@ Page Language="C#" Inherits="Telerik.SharePoint.SPDialogHandler" %>
