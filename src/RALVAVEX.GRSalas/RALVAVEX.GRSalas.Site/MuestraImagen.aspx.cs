using System;
using System.Web.UI;

/// <summary>
/// Devuelve como imagen la foto guardada en la sesión (FicheroSubido); el parámetro id de la URL solo evita la caché.
/// </summary>
public partial class MuestraImagen : Page
{
    #region "Eventos"

    protected void Page_Load(object sender, EventArgs e)
    {
        byte[] imagen = Session["FicheroSubido"] as byte[];
        Response.Clear();
        Response.ContentType = "image/jpeg";
        if (imagen != null)
            Response.BinaryWrite(imagen);
        Response.End();
    }

    #endregion
}
