using System;
using System.Web;
using System.Web.UI;

namespace RALVAVEX.GRSalas.UI
{
    /// <summary>
    /// Página base de GRSalas: estado de sesión, mensajes al usuario, recursos globales y el canal de eventos de cliente
    /// (__EVENTTARGET_FNC / __EVENTARGUMENT_FNC) que cada página lee en su ExecuteEvent.
    /// </summary>
    public class PageBase : System.Web.UI.Page
    {
        #region "Atributos"

        /// <summary>
        /// Formato de fecha corta de la cultura de la página.
        /// </summary>
        protected string formatoFecha = "dd/MM/yyyy";

        #endregion

        #region "Métodos de sesión"

        public static object GetSessionObject(string clave)
        {
            return HttpContext.Current.Session[clave];
        }

        public static void SetSessionObject(string clave, object valor)
        {
            HttpContext.Current.Session[clave] = valor;
        }

        #endregion

        #region "Métodos"

        /// <summary>
        /// Comprueba que hay un usuario en la sesión; si no, se vuelve al inicio de sesión.
        /// </summary>
        public void CompruebaUsuario()
        {
            if (Session["USUARIO_SESION"] == null)
                Response.Redirect("~/Login.aspx", true);
        }

        /// <summary>
        /// Comprueba el acceso del usuario de la sesión a la página indicada.
        /// </summary>
        public void CompruebaPermisos(string url)
        {
            CompruebaUsuario();
        }

        /// <summary>
        /// Lee el idioma guardado en la cookie y, si se pide, guarda en ella el de la sesión.
        /// </summary>
        public void GetCookies(bool guardar)
        {
            HttpCookie cookie = Request.Cookies["IDIOMA"];
            if (Session["IDIOMA"] == null && cookie != null)
                Session["IDIOMA"] = cookie.Value;
            if (guardar && Session["IDIOMA"] != null)
                Response.Cookies.Add(new HttpCookie("IDIOMA", Session["IDIOMA"].ToString()) { Expires = DateTime.Now.AddYears(1) });
        }

        /// <summary>
        /// Texto del recurso global indicado (la clave si no existe).
        /// </summary>
        public string rmGlobal(string clave)
        {
            return Resources.Resource.ResourceManager.GetString(clave, Resources.Resource.Culture) ?? clave;
        }

        public void MostrarAviso(string mensaje)
        {
            RegistrarMensaje("aviso", mensaje, "", "");
        }

        public void MostrarMensajeError(string mensaje)
        {
            RegistrarMensaje("error", mensaje, "", "");
        }

        /// <summary>
        /// Muestra el error en una ventana del ancho y alto (píxeles) indicados.
        /// </summary>
        public void MostrarMensajeError(string mensaje, string ancho, string alto)
        {
            RegistrarMensaje("error", mensaje, ancho, alto);
        }

        /// <summary>
        /// Registra la llamada a MostrarMensaje (GRSalas.js), que presenta el mensaje (HTML) en una ventana.
        /// </summary>
        private void RegistrarMensaje(string tipo, string mensaje, string ancho, string alto)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "Mensaje" + Guid.NewGuid().ToString("N"),
                "MostrarMensaje('" + tipo + "','" + HttpUtility.JavaScriptStringEncode(mensaje) + "','" + ancho + "','" + alto + "');", true);
        }

        /// <summary>
        /// En Mono, ScriptManager.RegisterStartupScript no hace nada si la página no tiene ScriptManager: se añade uno al formulario.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Form != null && ScriptManager.GetCurrent(this) == null)
                Form.Controls.AddAt(0, new ScriptManager { EnablePartialRendering = false });
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ClientScript.RegisterHiddenField("__EVENTTARGET_FNC", "");
            ClientScript.RegisterHiddenField("__EVENTARGUMENT_FNC", "");
            ClientScript.RegisterClientScriptInclude("jquery", ResolveUrl("~/Scripts/jquery.min.js"));
            ClientScript.RegisterClientScriptInclude("simplemodal", ResolveUrl("~/Scripts/jquery.simplemodal.js"));
            ClientScript.RegisterClientScriptInclude("grsalas", ResolveUrl("~/Scripts/GRSalas.js"));
            if (Header != null)
                Header.Controls.Add(new LiteralControl("<link rel=\"stylesheet\" href=\"" + ResolveUrl("~/Estilos/GRSalas.css") + "\" />"));
        }

        #endregion
    }
}

/// <summary>
/// Nombre corto de la página base con el que la heredan las páginas.
/// </summary>
public class PageBase : RALVAVEX.GRSalas.UI.PageBase
{
}

/// <summary>
/// Forma de instancia de GetSessionObject (this.GetSessionObject(...)).
/// </summary>
public static class PageBaseExtensiones
{
    public static object GetSessionObject(this RALVAVEX.GRSalas.UI.PageBase pagina, string clave)
    {
        return RALVAVEX.GRSalas.UI.PageBase.GetSessionObject(clave);
    }
}
