<%@ Control Language="C#" AutoEventWireup="true" Inherits="Includes_Controles_RalsaraTexto" %>
<asp:TextBox ID="textBoxResultado" runat="server" CssClass="texto" />
