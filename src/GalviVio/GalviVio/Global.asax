<%@ Application Codebehind="Global.asax.cs" Inherits="GalviVio.MvcApplication" Language="C#" %>
