<%@ Control Language="C#" AutoEventWireup="true" Inherits="Includes_Controles_RalsaraNumerico" %>
<asp:TextBox ID="txtNumero" runat="server" CssClass="numero" />
