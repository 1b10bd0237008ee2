<%@ Control Language="C#" AutoEventWireup="true" Inherits="Includes_Controles_RalsaraFecha" %>
<asp:TextBox ID="TextBoxResultado" runat="server" CssClass="fecha" />
