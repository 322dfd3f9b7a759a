<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.ping" %>
<!DOCTYPE html>
<html><head><title>ping</title></head><body></body></html>
