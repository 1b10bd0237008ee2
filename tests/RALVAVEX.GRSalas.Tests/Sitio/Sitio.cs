using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace RALVAVEX.GRSalas.Tests
{
    /// <summary>
    /// Levanta el sitio y su base de datos con el script de arranque del proyecto (una vez para todas las pruebas).
    /// </summary>
    public class SitioFixture
    {
        /// <summary>
        /// This is the address start.sh serves the site on.
        /// </summary>
        public const string Url = "http://127.0.0.1:8080/";
        public const string UsuarioEjemplo = "ana.garcia@grsalas.es";

        /// <summary>
        /// Carpeta raíz del proyecto (la de start.sh).
        /// </summary>
        public static string Raiz { get; private set; }

        public SitioFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // The loop walks up from the output folder to the project root. Without any start.sh,
            // GetDirectoryName reaches null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "start.sh")))
                dir = Path.GetDirectoryName(dir);
            Raiz = dir;
            var inicio = new ProcessStartInfo("bash", "start.sh") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = Process.Start(inicio))
            {
                // The fixture blocks until start.sh exits, so the script must return once the site
                // is up. The output is kept only for the exception.
                string salida = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception("start.sh: " + salida);
            }
        }
    }

    /// <summary>
    /// Every class in the "Sitio" collection shares one SitioFixture, and xUnit does not run them
    /// in parallel with each other.
    /// </summary>
    [CollectionDefinition("Sitio")]
    public class SitioColeccion : ICollectionFixture<SitioFixture> { }

    /// <summary>
    /// Navegador mínimo: mantiene la sesión (cookies) y reenvía los campos del último formulario recibido.
    /// </summary>
    public class Navegador
    {
        private readonly HttpClient cliente;
        public string Html { get; private set; }
        public HttpStatusCode Estado { get; private set; }
        public Uri UrlActual { get; private set; }

        public Navegador()
        {
            // Redirects are followed, so UrlActual is the final page and not the one posted to.
            cliente = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true }) { BaseAddress = new Uri(SitioFixture.Url), Timeout = TimeSpan.FromMinutes(3) };
        }

        /// <summary>
        /// A shared HttpClient means shared cookies and thus the same server session.
        /// </summary>
        private Navegador(HttpClient cliente)
        {
            this.cliente = cliente;
        }

        /// <summary>
        /// Ventana emergente (iframe) abierta desde esta página: otra página en la misma sesión; esta conserva la suya.
        /// </summary>
        public Navegador Emergente(string url)
        {
            // The popup keeps its own Html and UrlActual, so the parent can still post its own
            // form afterwards.
            var emergente = new Navegador(cliente);
            emergente.Get(url);
            return emergente;
        }

        public static Navegador Conectado(string email = SitioFixture.UsuarioEjemplo)
        {
            var n = new Navegador();
            n.Get("Login.aspx");
            n.Post(new Dictionary<string, string> { { "txtEmail", email }, { "btnEntrar", "Entrar" } });
            Assert.EndsWith("/Default.aspx", n.UrlActual.AbsolutePath);
            return n;
        }

        public string Get(string url)
        {
            return Responder(cliente.GetAsync(url).Result);
        }

        /// <summary>
        /// Envía el formulario de la página actual con sus campos (ocultos, de texto, listas y casillas marcadas) y los indicados;
        /// un valor null quita el campo (casilla desmarcada).
        /// </summary>
        public string Post(IDictionary<string, string> campos)
        {
            var valores = CamposFormulario();
            foreach (var c in campos)
            {
                // A short key such as "cboTipoSala" matches a field whose name is that key or ends
                // in "$cboTipoSala". Form fields are tried first, then any name attribute in the
                // page. A key that matches nothing is sent as given.
                string nombre = valores.Keys.Concat(Regex.Matches(Html, "name=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value))
                    .FirstOrDefault(k => k == c.Key || k.EndsWith("$" + c.Key)) ?? c.Key;
                if (c.Value == null) valores.Remove(nombre); else valores[nombre] = c.Value;
            }
            // The action is HTML-decoded ("&amp;" in its query) and resolved against the current
            // page.
            string accion = WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
            return Responder(cliente.PostAsync(new Uri(UrlActual, accion), new StringContent(string.Join("&", valores.Select(v => WebUtility.UrlEncode(v.Key) + "=" + WebUtility.UrlEncode(v.Value))),
                System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result); // FormUrlEncodedContent no admite valores de más de 65519 caracteres
        }

        /// <summary>
        /// Envía el formulario de la página actual con sus campos, los indicados y un fichero en el campo de tipo file indicado.
        /// </summary>
        public string Subir(string campoFichero, string nombreFichero, byte[] fichero, IDictionary<string, string> campos)
        {
            var datos = new MultipartFormDataContent();
            // Fields in campos are added after the form's own, not in place of them. The upload
            // goes to UrlActual.
            foreach (var c in CamposFormulario().Concat(campos))
                datos.Add(new StringContent(c.Value), c.Key);
            datos.Add(new ByteArrayContent(fichero), campoFichero, nombreFichero);
            return Responder(cliente.PostAsync(UrlActual, datos).Result);
        }

        /// <summary>
        /// Evento de cliente por los campos __EVENTTARGET_FNC / __EVENTARGUMENT_FNC.
        /// </summary>
        public string Evento(string destino, string argumento = "", IDictionary<string, string> campos = null)
        {
            // The two event fields are set last, so they override the same keys in campos.
            var todos = new Dictionary<string, string>(campos ?? new Dictionary<string, string>()) { ["__EVENTTARGET_FNC"] = destino, ["__EVENTARGUMENT_FNC"] = argumento };
            return Post(todos);
        }

        /// <summary>
        /// Postback de un control de servidor (__doPostBack) por el final de su nombre.
        /// </summary>
        public string PostBack(string control, string argumento = "", IDictionary<string, string> campos = null)
        {
            // The page writes __doPostBack with either encoded (&#39;) or plain quotes. Only one
            // group matches, so joining both gives the name.
            string nombre = CamposFormulario().Keys.Concat(Regex.Matches(Html, "__doPostBack\\(&#39;([^&]*)&#39;|__doPostBack\\('([^']*)'").Cast<Match>().Select(m => m.Groups[1].Value + m.Groups[2].Value))
                .FirstOrDefault(k => k == control || k.EndsWith("$" + control)) ?? control;
            var todos = new Dictionary<string, string>(campos ?? new Dictionary<string, string>()) { ["__EVENTTARGET"] = nombre, ["__EVENTARGUMENT"] = argumento };
            return Post(todos);
        }

        public Dictionary<string, string> CamposFormulario()
        {
            var campos = new Dictionary<string, string>();
            // This mimics what a browser sends: buttons and file inputs are skipped, and unchecked
            // boxes and radios are left out. A checked box without a value sends "on". A later
            // input with the same name overwrites an earlier one.
            foreach (Match m in Regex.Matches(Html, "<input([^>]*)>"))
            {
                string a = m.Groups[1].Value, tipo = Atributo(a, "type") ?? "text", nombre = Atributo(a, "name");
                if (nombre == null || tipo == "submit" || tipo == "image" || tipo == "button" || tipo == "file") continue;
                if ((tipo == "checkbox" || tipo == "radio") && !a.Contains("checked")) continue;
                campos[nombre] = Atributo(a, "value") ?? (tipo == "checkbox" ? "on" : "");
            }
            foreach (Match m in Regex.Matches(Html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                // The selected option is read only when "selected" comes before "value". Otherwise
                // the first option is used, as a browser does, and a select with no options is not
                // sent.
                Match op = Regex.Match(m.Groups[2].Value, "<option[^>]*selected=\"selected\"[^>]*value=\"([^\"]*)\"");
                if (!op.Success) op = Regex.Match(m.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
                if (op.Success) campos[WebUtility.HtmlDecode(m.Groups[1].Value)] = WebUtility.HtmlDecode(op.Groups[1].Value);
            }
            foreach (Match m in Regex.Matches(Html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
                campos[WebUtility.HtmlDecode(m.Groups[1].Value)] = WebUtility.HtmlDecode(m.Groups[2].Value.TrimStart('\r', '\n'));
            return campos;
        }

        private static string Atributo(string atributos, string nombre)
        {
            // The \b keeps e.g. "name" from matching the end of a longer attribute name made of
            // word characters.
            Match m = Regex.Match(atributos, "\\b" + nombre + "=\"([^\"]*)\"");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        private string Responder(HttpResponseMessage respuesta)
        {
            UrlActual = respuesta.RequestMessage.RequestUri;
            Estado = respuesta.StatusCode;
            Html = respuesta.Content.ReadAsStringAsync().Result;
            return Html;
        }
    }
}
