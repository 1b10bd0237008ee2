/*
 * Edit page for one resource type and its per-language descriptions, driven by a TIPO_RECURSO
 * object kept in session under "TIPO_RECURSO". On the first GET, Page_Load reads an "ID" session
 * entry: a missing ID builds a new record, any other ID loads it, and BuscaDatos binds one grid
 * row per language. Save, delete and DarBaja each take the object back from session and copy the
 * form into it with ActualizaObjDatos before persisting. After a successful save or delete, the
 * page redirects to the search page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Resources;
using RALVAVEX.GRSalas.BC;
using System.Text;
using System.IO;
using Ralsara.ExceptionManagement;
using System.Data.Linq.SqlClient;

public partial class TipoRecurso : PageBase
{
    #region "Eventos"

    protected void Page_Load(object sender, EventArgs e)
    {
        // A fresh session has lost the stored record, so the page leaves before any handler can
        // read a null "TIPO_RECURSO".
        if (Session.IsNewSession)
        {
            Response.Redirect("SessionTimeOut.aspx");
        }

        //Comprobación de permisos
        base.CompruebaPermisos(Page.Request.RawUrl.ToString());

        // This runs on every request, before the first-load setup, so a "darBaja" postback acts on
        // the object stored by the previous request.
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        if (!Page.IsPostBack)
        {
            int codTipoRecurso;
            
            // A missing "ID" entry means a new record, represented by code 0.
            if (GetSessionObject("ID") == null)
                codTipoRecurso = 0;
            else
                codTipoRecurso = Convert.ToInt32(GetSessionObject("ID"));            

            // Removing the entry stops a later visit from reopening this record.
            Session.Remove("ID");

            if (codTipoRecurso == 0)
            {
                ToolbarEdicion.Eliminar = false;
                RALVAVEX.GRSalas.BC.TIPO_RECURSO oTipoRecurso = new RALVAVEX.GRSalas.BC.TIPO_RECURSO();
                oTipoRecurso.BAJA = false;
                SetSessionObject("TIPO_RECURSO", oTipoRecurso);
            }
            else
            {
                ToolbarEdicion.Eliminar = true;
                RALVAVEX.GRSalas.BC.TIPO_RECURSO oTipoRecurso = new RALVAVEX.GRSalas.BC.TIPO_RECURSO(codTipoRecurso);
                SetSessionObject("TIPO_RECURSO", oTipoRecurso);                
            }

            // This must follow SetSessionObject, because both calls read "TIPO_RECURSO" from
            // session; InicializarCampos can then override the delete flag set above.
            BuscaDatos();
            InicializarCampos();
        }

        // Rellenamos textos según idioma
        EstablecerApariencia();
    }
    /// <summary>
    /// Attached after load so that both delete controls, button and link, require a browser
    /// confirmation whatever happened earlier in the request.
    /// </summary>
    protected override void OnLoadComplete(EventArgs e){
        base.OnLoadComplete(e);
        //Confirmar eliminación 
        ToolbarEdicion.BotonEliminar.Attributes.Add("onclick", "return confirm('" + Resources.Resource.ConfirmarEliminacionRecurso + "')");
        ToolbarEdicion.LinkEliminar.Attributes.Add("onclick", "return confirm('" + Resources.Resource.ConfirmarEliminacionRecurso + "')");
    }
    public void ExecuteEvent(String eventTarget, String eventArg)
    {
        // A missing form field gives null, which also passes this test and falls through to
        // default.
        if (eventTarget != String.Empty)
        {
            switch (eventTarget)
            {
                case "darBaja":
                    DarBaja();
                    break;
                default:
                    break;
            }
        }
    }
    private void InicializarCampos()
    {
        try
        {
            RALVAVEX.GRSalas.BC.TIPO_RECURSO oTipoRecurso = (RALVAVEX.GRSalas.BC.TIPO_RECURSO)GetSessionObject("TIPO_RECURSO");

            // A record already marked BAJA cannot be deleted again, even though it was loaded with
            // an ID.
            if (oTipoRecurso.BAJA)
                ToolbarEdicion.Eliminar = false;


        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    #endregion

    #region "Aspecto"
    private void EstablecerApariencia()
    {    

        Page.Title = rmGlobal("GestionTipoRecursos");
        ToolbarEdicion.Titulo = rmGlobal("GestionTipoRecursos");

        // The code is assigned by the system, never typed; ActualizaObjDatos treats an empty box
        // as a new record.
        txtCodigo.Enabled = false;
    }
    #endregion

    #region "Métodos privados"

    /// <summary>
    /// Builds the language rows the grid edits, and their order is the index order that
    /// ActualizaObjDatos relies on. A null session object sends the user back to the search page.
    /// </summary>
    private void BuscaDatos()
    {
        RALVAVEX.GRSalas.BC.TIPO_RECURSO oTipoRecurso = (RALVAVEX.GRSalas.BC.TIPO_RECURSO)GetSessionObject("TIPO_RECURSO");

        if (oTipoRecurso != null)
        {
            if (oTipoRecurso.ID_TIPO_RECURSO == 0)
            {

                txtCodigo.Text = "";

                // For a new record, each language gets a blank description row with
                // ID_TIPO_RECURSO 0.
                List<IDIOMA> colidiomas = IDIOMA.ListaByID();
                foreach (IDIOMA idi in colidiomas)
                {
                    TIPO_RECURSO_IDIOMA elem = new TIPO_RECURSO_IDIOMA();
                    elem.ID_IDIOMA = idi.ID_IDIOMA;
                    elem.ID_TIPO_RECURSO = oTipoRecurso.ID_TIPO_RECURSO;
                    elem.DESC_TIPO_RECURSO = string.Empty;
                    elem.IDIOMA = idi;
                    oTipoRecurso.TIPO_RECURSO_IDIOMA.Add(elem);
                }

                grdDescripcion.DataSource = oTipoRecurso.TIPO_RECURSO_IDIOMA;
                grdDescripcion.DataBind();

            }
            else
            {

                txtCodigo.Text = oTipoRecurso.ID_TIPO_RECURSO.ToString();
                chkBaja.Checked = oTipoRecurso.BAJA;

                //Si me falta alguna traduccion de algún idioma se le crea la fila en la tabla intermedia
                if (oTipoRecurso.TIPO_RECURSO_IDIOMA.Count > 0)
                {
                    List<IDIOMA> colidiomas=IDIOMA.ListaByID();
                    // Only counts are compared, so missing languages are filled only when there
                    // are fewer translations than languages.
                    if (colidiomas.Count > oTipoRecurso.TIPO_RECURSO_IDIOMA.Count)
                    {
                        foreach (IDIOMA idi in colidiomas)
                        {
                            TIPO_RECURSO_IDIOMA elem = oTipoRecurso.TIPO_RECURSO_IDIOMA.Where(i => i.ID_IDIOMA.Equals(idi.ID_IDIOMA)).FirstOrDefault();

                            if (elem == null)
                            {
                                TIPO_RECURSO_IDIOMA nuevo = new TIPO_RECURSO_IDIOMA();
                                nuevo.ID_IDIOMA = idi.ID_IDIOMA;
                                nuevo.ID_TIPO_RECURSO = oTipoRecurso.ID_TIPO_RECURSO;
                                // A missing language copies the first existing description. For
                                // example, with three languages and only "Proyector" in one of
                                // them, each missing language also gets "Proyector".
                                nuevo.DESC_TIPO_RECURSO = oTipoRecurso.TIPO_RECURSO_IDIOMA.FirstOrDefault().DESC_TIPO_RECURSO;
                                nuevo.IDIOMA = idi;
                                oTipoRecurso.TIPO_RECURSO_IDIOMA.Add(nuevo);
                            }
                        }
                    }

                    grdDescripcion.DataSource = oTipoRecurso.TIPO_RECURSO_IDIOMA;
                    grdDescripcion.DataBind();
                }
                else
                {

                    // An existing record with no translations gets blank rows, as a new one does.
                    List<IDIOMA> colidiomas=IDIOMA.ListaByID();
                    foreach(IDIOMA idi in colidiomas)
                    {
                        TIPO_RECURSO_IDIOMA elem = new TIPO_RECURSO_IDIOMA();
                        elem.ID_IDIOMA=idi.ID_IDIOMA;
                        elem.ID_TIPO_RECURSO=oTipoRecurso.ID_TIPO_RECURSO;
                        elem.DESC_TIPO_RECURSO=string.Empty;
                        elem.IDIOMA=idi;
                        oTipoRecurso.TIPO_RECURSO_IDIOMA.Add(elem);                    
                    }

                    grdDescripcion.DataSource = oTipoRecurso.TIPO_RECURSO_IDIOMA;
                    grdDescripcion.DataBind();
                
                }

            }
        }
        else
        {
            Response.Redirect("BuscarTipoRecurso.aspx?existeFiltro=true");
        }
    }
    /// <summary>
    /// Writes the form back into the session object by position, so the grid rows must match the
    /// collection order built by BuscaDatos.
    /// </summary>
    private void ActualizaObjDatos(RALVAVEX.GRSalas.BC.TIPO_RECURSO obj)
    {
        if (txtCodigo.Text == "")
        {                        
            obj.ID_TIPO_RECURSO = 0;            
        }
        else
        {            
            obj.ID_TIPO_RECURSO = Convert.ToInt32(txtCodigo.Text);
        }

        obj.BAJA = chkBaja.Checked;

        int idx=0;
        int i = 0;
        foreach (GridViewRow row in grdDescripcion.Rows)
        {
            // This reduces to PageSize*PageIndex + RowIndex. For example, PageSize 10, PageIndex 1
            // and RowIndex 2 gives item 12.
            idx = (grdDescripcion.PageSize * (grdDescripcion.PageIndex + 1) - grdDescripcion.PageSize) + row.RowIndex;
            obj.TIPO_RECURSO_IDIOMA[idx].ID_TIPO_RECURSO = obj.ID_TIPO_RECURSO;
            obj.TIPO_RECURSO_IDIOMA[idx].DESC_TIPO_RECURSO = ((TextBox)row.FindControl("txtDescripcion")).Text;
            // The language id comes from a text box in the row; a non-numeric value makes
            // int.Parse throw FormatException.
            obj.TIPO_RECURSO_IDIOMA[idx].ID_IDIOMA = int.Parse(((TextBox)row.FindControl("txtID_IDIOMA")).Text);
            // The first visible row also supplies the record's main description.
            if (i == 0)
            {
                obj.DESC_TIPO_RECURSO = obj.TIPO_RECURSO_IDIOMA[idx].DESC_TIPO_RECURSO;
            }
            i++;
        }

        SetSessionObject("TIPO_RECURSO", obj);
    }
    protected void Salir_Click(Object sender, EventArgs e)
    {
        Response.Redirect("BuscarTipoRecurso.aspx?existeFiltro=true");
    }
    protected void Guardar_Click(Object sender, EventArgs e)
    {
        GrabaDatos();
    }
    protected void Eliminar_Click(Object sender, EventArgs e)
    {
        BorraDatos();
    }

    #endregion
    #region "Acceso a datos"

    /// <summary>
    /// Only BusinessException is shown to the user; other exceptions propagate. On success the
    /// redirect ends the response.
    /// </summary>
    private void GrabaDatos()
    {
        RALVAVEX.GRSalas.BC.TIPO_RECURSO TipoRecurso = (RALVAVEX.GRSalas.BC.TIPO_RECURSO)GetSessionObject("TIPO_RECURSO");
        ActualizaObjDatos(TipoRecurso);

        try
        {
            TipoRecurso.Guardar();
            Response.Redirect("BuscarTipoRecurso.aspx?existeFiltro=true", true);
        }
        catch (BusinessException ex)
        {
            MostrarMensajeError(ex.Message);
        }

    }
    private void BorraDatos()
    {

        try
        {
            RALVAVEX.GRSalas.BC.TIPO_RECURSO TipoRecurso = (RALVAVEX.GRSalas.BC.TIPO_RECURSO)GetSessionObject("TIPO_RECURSO");
            ActualizaObjDatos(TipoRecurso);

            // An empty code means the record was never saved, so there is nothing to delete and
            // the delete option is switched off.
            if (txtCodigo.Text == string.Empty)
            {
                MostrarAviso(rmGlobal("EliminarRegistroCreado"));
                ToolbarEdicion.Eliminar = false;
            }
            else
            {
                // When related data exists, no delete happens here. Instead a startup script calls
                // ConfirmarBaja in the browser.
                if (TipoRecurso.ExisteRelacion())
                {

                    StringBuilder oStringBuilder = new System.Text.StringBuilder();
                    StringWriter oStringWriter = new StringWriter(oStringBuilder);

                    //ConfirmarBaja
                    oStringWriter.WriteLine("<script>");
                    oStringWriter.WriteLine("ConfirmarBaja();");
                    oStringWriter.WriteLine("</script>");

                    if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTipoR"))
                        ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "ScriptActualizaTipoR", oStringWriter.ToString(), false);

                }
                else
                {
                    TipoRecurso.Borrar();
                    Response.Redirect("BuscarTipoRecurso.aspx?existeFiltro=true", true);
                }

            }
        }
        catch (BusinessException ex)
        {
            MostrarMensajeError("<UL>" + ex.Message + "</UL>");
        }

    }
    /// <summary>
    /// Reached only through ExecuteEvent with "darBaja". Unlike BorraDatos, it calls Borrar without
    /// checking relations.
    /// </summary>
    private void DarBaja()
    {
        try
        {
            RALVAVEX.GRSalas.BC.TIPO_RECURSO TipoRecurso = (RALVAVEX.GRSalas.BC.TIPO_RECURSO)GetSessionObject("TIPO_RECURSO");
            ActualizaObjDatos(TipoRecurso);

            TipoRecurso.Borrar();
            Response.Redirect("BuscarTipoRecurso.aspx?existeFiltro=true", true);
        }
        catch (BusinessException ex)
        {
            MostrarMensajeError("<UL>" + ex.Message + "</UL>");
        }
    }
    #endregion

    /// <summary>
    /// The hidden field descIdioma holds a resource key. Its localized text fills both the label
    /// and the flag's tooltip. Any error becomes an on-page message instead of stopping the bind.
    /// </summary>
    protected void grdDescripcion_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            DataControlRowType rowType = e.Row.RowType;
            if (rowType == DataControlRowType.DataRow)
            {
                ((Label)e.Row.FindControl("lblDescIdioma")).Text = rmGlobal(((HiddenField)e.Row.FindControl("descIdioma")).Value);
                ((Image)e.Row.FindControl("BanderasImageButton")).ToolTip = rmGlobal(((HiddenField)e.Row.FindControl("descIdioma")).Value);
            }
        }
        catch(Exception ex)
        {
            MostrarMensajeError("<UL>" + ex.Message + "</UL>");
        }
    }
}
