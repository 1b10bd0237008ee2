using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// Ventana emergente de subida de la foto de una sala (la abre Sala.aspx desde imgAbrirSala): deja el fichero en
/// Session["FicheroSubido"] como ArrayList {nombre, bytes}, envía a la sala el evento ActualizarFoto y se cierra.
/// </summary>
public partial class SubirFoto : PageBase
{
    protected FileUpload fupFoto;

    protected void Page_Load(object sender, EventArgs e)
    {
        CompruebaUsuario();
    }

    protected void btnSubir_Click(object sender, EventArgs e)
    {
        if (fupFoto.HasFile)
        {
            SetSessionObject("FicheroSubido", new ArrayList { fupFoto.FileName, fupFoto.FileBytes });
            ScriptManager.RegisterStartupScript(this, GetType(), "FotoSubida",
                "window.parent.EjecutarEvento('ActualizarFoto', ''); window.parent.$.modal.close();", true);
        }
    }
}
