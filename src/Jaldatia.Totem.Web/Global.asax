<%@ Application Language="C#" Inherits="Jaldatia.Totem.Web.MvcApplication" %>
