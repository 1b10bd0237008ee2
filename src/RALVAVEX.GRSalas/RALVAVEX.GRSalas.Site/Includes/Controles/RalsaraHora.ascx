<%@ Control Language="C#" AutoEventWireup="true" Inherits="Includes_Controles_RalsaraHora" %>
<asp:TextBox ID="TextBoxResultado" runat="server" CssClass="hora" MaxLength="5" />
