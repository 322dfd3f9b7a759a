<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.CalendarNav" %>
