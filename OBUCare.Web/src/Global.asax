<%@ Application Codebehind="Global.asax.cs" Inherits="OBUCare.Web.MvcApplication" Language="C#" %>
