using System.Collections.Generic;
using Xunit;

namespace RALVAVEX.GRSalas.Tests
{
    [Collection("Sitio")]
    public class InicioTests
    {
        [Fact]
        public void ConCorreoDeUsuarioActivoLlegaAlInicio()
        {
            Navegador n = Navegador.Conectado();
            Assert.EndsWith("/Default.aspx", n.UrlActual.AbsolutePath);
            Assert.Contains("value=\"Nueva reserva\"", n.Html);
        }

        [Fact]
        public void ConCorreoDesconocidoSeQuedaEnLoginConSuMensaje()
        {
            var n = new Navegador();
            n.Get("Login.aspx");
            n.Post(new Dictionary<string, string> { { "txtEmail", "nadie@grsalas.es" }, { "btnEntrar", "Entrar" } });
            Assert.EndsWith("/Login.aspx", n.UrlActual.AbsolutePath);
            Assert.Contains("No existe ningún usuario activo", n.Html);
        }

        [Fact]
        public void UnErrorNoControladoLlegaAErrorConSuDetalle()
        {
            Navegador n = Navegador.Conectado();
            n.Evento("filaSeleccionadaMisReservas", "no-es-un-numero");
            Assert.EndsWith("/Error.aspx", n.UrlActual.AbsolutePath);
            Assert.Contains("FormatException", n.Html);
        }
    }
}
