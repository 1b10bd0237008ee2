/*
 * Edits one meeting room. On the first load it loads or creates a SALA object, keeps it in session
 * under "SALA", and fills the form from it; later postbacks read the form back into that same
 * object before saving or deleting. The room's resource list lives in that session object and is
 * shown in grdRecursosSala, so every add or delete first copies the grid's current rows into it
 * through ActualizarRecursosSala. The room photo travels between requests as a byte array in the
 * "FicheroSubido" session entry, which ActualizaObjDatos copies into the room. Deleting a room
 * that has relations needs a browser confirmation, and ExecuteEvent runs EliminarRegistro when a
 * request names "EliminarRegistro" as its custom event target.
 */
using System;
using System.Data;
using System.Web;
using System.Collections;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using RALVAVEX.GRSalas.BC;
using System.Collections.Generic;
using System.Text;
using System.IO;

public partial class Sala : PageBase
{
    #region " Atributos protegidos "

    /// <summary>
    /// Toolbar whose Eliminar flag is turned off for new rooms, for rooms already marked BAJA, and
    /// after a refused delete of an unsaved room.
    /// </summary>
    protected Includes_Toolbar ToolbarEdicion;
    #region labels
    protected Includes_Controles_RalsaraTexto txtCodigo;
    #endregion
    protected System.Web.UI.WebControls.CheckBox chkBaja;
    protected System.Web.UI.WebControls.Button imgAbrirSala;
    protected System.Web.UI.WebControls.Button imgBorrarFoto;
    protected System.Web.UI.WebControls.Image foto;
    protected Includes_Controles_RalsaraTexto txtNombre;
    protected System.Web.UI.WebControls.CheckBox chkReservable;
    protected System.Web.UI.WebControls.DropDownList cboTipoSala;
    protected System.Web.UI.WebControls.DropDownList cboPais;
    protected System.Web.UI.WebControls.DropDownList cboEdificio;
    protected System.Web.UI.WebControls.CheckBox chkAudiovisual;
    protected System.Web.UI.WebControls.CheckBox chkVideoConferencia;
    protected System.Web.UI.WebControls.CheckBox chkReservableFinSemana;
    protected Includes_Controles_RalsaraTexto txtPlanta;
    protected Includes_Controles_RalsaraTexto txtEmailAprobador;
	/// <summary>
	/// Numeric inputs with a nullable Numero; in ActualizaObjDatos an empty box becomes null for
	/// the repetition fields and 0 for capacity.
	/// </summary>
	protected Includes_Controles_RalsaraNumerico txtCapacidad;
	protected Includes_Controles_RalsaraNumerico txtRepeticionVeces;
	protected Includes_Controles_RalsaraNumerico txtRepeticionDias;
    protected Includes_Controles_RalsaraTexto txtObservaciones;
    /// <summary>
    /// Shows the room's SALA_TIPO_RECURSO list; each row maps to list position PageSize * PageIndex
    /// + RowIndex.
    /// </summary>
    protected System.Web.UI.WebControls.GridView grdRecursosSala;
    #endregion

    #region Propiedades
    /// <summary>
    /// Typed shortcut to the request's profile, hiding the base property with a cast.
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
    }
    protected new ASP.global_asax ApplicationInstance
    {
        get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
    }
    #endregion

    /// <summary>
    /// Runs on every request. It checks the session and permissions and dispatches any custom
    /// script event; only on a first load (not a postback) does it build the session SALA and fill
    /// the form. EstablecerApariencia runs last each time, so the approver field follows the posted
    /// room type.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // A new session has lost the "SALA" object and the other session entries this page relies
        // on, so the user goes to the time-out page; Response.Redirect ends the request here.
        if (Session.IsNewSession)
        {
            Response.Redirect("SessionTimeOut.aspx");
        }

        //---------------------------------------------
        //COMPROBAR PERMISOS
        this.CompruebaPermisos(this.Page.Request.RawUrl.ToString());
        // Custom event fields posted by the page's script; on an ordinary request they are null,
        // which matches no case in ExecuteEvent and does nothing.
        this.ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);
        

        if (!Page.IsPostBack)
        {
            txtNombre.Focus();

            int idSala;
            if ((PageBase.GetSessionObject("ID") == null))
            {
                idSala = 0;
            }
            else
            {
                idSala = Convert.ToInt32(PageBase.GetSessionObject("ID"));
            }
            // The ID and any earlier image bytes are cleared at once so a later visit does not
            // reopen the same room or reuse its photo.
            Session.Remove("ID");
            Session.Remove("FicheroSubido");

            // No ID and no code means a new room: it starts as not BAJA and cannot be deleted yet.
            if (idSala == 0 && this.txtCodigo.Text == string.Empty)
            {
                ToolbarEdicion.Eliminar = false;
                SALA objDato = new SALA();
                objDato.BAJA = false;
                PageBase.SetSessionObject("SALA", objDato);
            }
            else
            {
                ToolbarEdicion.Eliminar = true;
                // An existing room is loaded by its ID and stored in session, where all later
                // postbacks read and change it.
                SALA objDato = new SALA(idSala);
                PageBase.SetSessionObject("SALA", objDato);
            }

            // InicializarCampos must run before BuscaDatos, which selects values in the country
            // and building lists it fills.
            InicializarCampos();
            BuscaDatos();
        }
        
		EstablecerApariencia();
	}//Page_Load

    /// <summary>
    /// Adds a browser confirmation to both delete controls on every request, so the delete postback
    /// only happens when the user accepts.
    /// </summary>
    protected override void OnLoadComplete(EventArgs e)
    {
        ToolbarEdicion.BotonEliminar.Attributes.Add("onclick", "return confirm('" + Resources.Resource.ConfirmarEliminacionRecurso + "')");
        ToolbarEdicion.LinkEliminar.Attributes.Add("onclick", "return confirm('" + Resources.Resource.ConfirmarEliminacionRecurso + "')");
    }//OnLoadComplete

    #region "Métodos Privados"
	
	/// <summary>
	/// Fills the country list from the session "PAISES_SESION" array with a leading empty "select"
	/// item, then fills the buildings for the selected country. It also stores the resource types
	/// for the current language in session, for the grid rows to use.
	/// </summary>
	private void InicializarCampos()
	{
		try
		{
            DatoPais[] PAISES = (DatoPais[])(PageBase.GetSessionObject("PAISES_SESION"));
            if (PAISES != null)
            {
                this.cboPais.Items.Clear();
                this.cboPais.DataSource = PAISES;
                this.cboPais.DataValueField = "ID_PAIS";
                this.cboPais.DataTextField = "DESC_PAIS";
                this.cboPais.DataBind();
                this.cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, string.Empty));
            }
            else
            {
                this.cboPais.Items.Clear();
                this.cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, string.Empty));
            }//if else

            // Right after binding, the selected country is the empty placeholder, so the building
            // list gets only its placeholder until a country is chosen.
            RellenaEdificios(this.cboPais.SelectedValue);
            
            // poner campos descriptivos en el idioma seleccionado.
            string codIdioma = PageBase.GetSessionObject("IDIOMA").ToString();
            int idIdioma = 0;
            // The language code from session is turned into its numeric ID; that ID picks the
            // descriptions returned by TIPO_RECURSO.Listar_LeftJoin.
            var idiomaActual = new IDIOMA(codIdioma);
            if (idiomaActual != null) idIdioma = idiomaActual.ID_IDIOMA;

            PageBase.SetSessionObject("TipoRecursos", TIPO_RECURSO.Listar_LeftJoin(idIdioma));

            SALA OBJ = ((SALA)PageBase.GetSessionObject("SALA"));
            // A room already marked BAJA cannot be deleted again from this page.
            if (OBJ.BAJA == true)
            {
                ToolbarEdicion.Eliminar = false;
            }
           
		}
        catch (Exception ex)
        {
            // Rethrows a plain Exception carrying only the message; the original exception type
            // and stack trace are not passed on.
            throw new Exception(ex.Message);
        }//try catch
	}//InicializaCampos

    /// <summary>
    /// Rebinds the building list for one country ID; an empty ID leaves the list with only the
    /// placeholder item, and int.Parse throws on a non-numeric ID.
    /// </summary>
    private void RellenaEdificios(string idPais)
    {
        try
        {
            if (idPais != string.Empty)
            {
                this.cboEdificio.Items.Clear();
                this.cboEdificio.DataSource = EDIFICIO.ListarEdificios("", false, int.Parse(idPais), null);
                this.cboEdificio.DataValueField = "ID_EDIFICIO";
                this.cboEdificio.DataTextField = "DESC_EDIFICIO";
                this.cboEdificio.DataBind();
                this.cboEdificio.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
            else
            {
                this.cboEdificio.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }//try catch
    }//RellenaEdificios

	private void EstablecerApariencia()
	{
		//titulos paginas
        Page.Title = rmGlobal("GestionSalas");
        ToolbarEdicion.Titulo = rmGlobal("GestionSalas");
        txtCodigo.Enabled = false;
        
        // The approver email is editable only when a room type is chosen and it is not "N"; for
        // example, type "N" or no selection disables it, and any other type enables it.
        if (cboTipoSala.SelectedValue == string.Empty || cboTipoSala.SelectedValue.ToUpper() == "N")
        {
            txtEmailAprobador.Enabled = false;
        }
        else
        {
            txtEmailAprobador.Enabled = true;
        }
		
	}//EstablecerApariencia

	
	
	/// <summary>
	/// Dispatches the custom event target read in Page_Load; any other target is ignored.
	/// </summary>
	public void ExecuteEvent(string eventTarget, string eventArg)
	{
		if(eventTarget != string.Empty)
		{
			switch(eventTarget)
			{
                case "EliminarRegistro":
                    EliminarRegistro();
                    break;
                case "ActualizarFoto":
                    ActualizarFoto();
                    break;
				
			}//switch
		}
		
	}//ExecuteEven

    /// <summary>
    /// Expects "FicheroSubido" to hold a list whose second element is the uploaded file's bytes,
    /// and replaces the entry with just those bytes, the form ActualizaObjDatos reads. The current
    /// time is added to the image URL so each upload gives a new address and the browser fetches
    /// the new picture.
    /// </summary>
    private void ActualizarFoto()
    {
        try
        {
            ArrayList documento = (ArrayList)PageBase.GetSessionObject("FicheroSubido");
            
            Session.Add("FicheroSubido", documento[1]);

            this.foto.ImageUrl = "MuestraImagen.aspx?id=" + DateTime.Now; 
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }//try catch

    }//ActulizarFoto


	#endregion

	#region "Eventos Controles"

    /// <summary>
    /// Rebuilds the buildings for the newly chosen country, which drops the previous building
    /// selection.
    /// </summary>
    protected void cboPais_SelectedIndexChanged(object sender, EventArgs e)
    {
        RellenaEdificios(this.cboPais.SelectedValue);
    }
	
	#endregion

    #region "Métodos de Búsqueda de Datos"

    /// <summary>
    /// Copies the session room into the controls; for a new room (ID 0) only the code is cleared.
    /// The resource grid is bound in both cases, and without a session room the user goes back to
    /// the search page.
    /// </summary>
    private void BuscaDatos()
    {
        SALA OBJ = (SALA)PageBase.GetSessionObject("SALA");
        if (OBJ != null)
        {
            if (OBJ.ID_SALA == 0)
            {
                this.txtCodigo.Text = "";
            }
            else
            {
                this.txtCodigo.Text = OBJ.ID_SALA.ToString();
                this.txtNombre.Text = OBJ.DESC_SALA;
                this.txtPlanta.Text = OBJ.UBICACION;
                // The country is selected before RellenaEdificios so the building list matches the
                // room's country and can then select its building.
                if (this.cboPais.Items.Count > 0)
                    this.cboPais.SelectedValue = OBJ.EDIFICIO.ID_PAIS.ToString();
                RellenaEdificios(OBJ.EDIFICIO.ID_PAIS.ToString());
                if (this.cboEdificio.Items.Count > 0)
                    this.cboEdificio.SelectedValue = OBJ.ID_EDIFICIO.ToString();
                this.cboTipoSala.SelectedValue = OBJ.TIPO_SALA.ToString();
                this.chkReservable.Checked = OBJ.RESERVABLE;
                this.chkReservableFinSemana.Checked = OBJ.RESERVABLE_FIN_DE_SEMANA;
                this.chkAudiovisual.Checked = OBJ.AUDIOVISUAL;
                this.chkVideoConferencia.Checked = OBJ.VIDEOCONFERENCIA;
                this.chkBaja.Checked = OBJ.BAJA;
                this.txtEmailAprobador.Text = OBJ.EMAIL_RESPONSABLE;
                this.txtCapacidad.Numero = OBJ.CAPACIDAD;
                this.txtObservaciones.Text = OBJ.OBSERVACIONES;
                // Repetition values are nullable; null leaves the numeric boxes empty.
                if (OBJ.REPETICION_DIAS.HasValue)
                    this.txtRepeticionDias.Numero = OBJ.REPETICION_DIAS.Value;
                else
                    this.txtRepeticionDias.Numero = null;

                if (OBJ.REPETICION_VECES.HasValue)
                    this.txtRepeticionVeces.Numero = OBJ.REPETICION_VECES.Value;
                else this.txtRepeticionVeces.Numero = null;
		
                // A stored image is kept in session as raw bytes so MuestraImagen.aspx can show it
                // and a later save writes it back; only element 1 of the list, the bytes, goes
                // into session.
                if (OBJ.IMAGEN!=null)
                {
                    ArrayList documento = new ArrayList();
                    documento.Add("File Name Imagen"); //introducimos en 1ª posición un valor.
                    documento.Add(OBJ.IMAGEN.ToArray()); //añadimos en 2ª posición el fichero.
                    PageBase.SetSessionObject("FicheroSubido", documento[1]);                       
                    this.foto.ImageUrl = "MuestraImagen.aspx";
                }
            }

            // The grid is bound from the room's list even for a new room, so rows added with
            // imgAdd_Click appear before the first save.
            this.grdRecursosSala.DataSource = OBJ.SALA_TIPO_RECURSO;
            this.grdRecursosSala.DataBind();

        }
        else
		{
            Response.Redirect(@"BuscarSala.aspx?existeFiltro=true");
		}//if else
    }//BuscaDatos
    #endregion

    #region "Metodos de Gestión"

    /// <summary>
    /// Actualiza las propiedades de la entidad de la sala con los datos proporcionados por los controles de la página
    /// </summary>
    /// <param name="obj">objeto de la sala</param>
    private void ActualizaObjDatos(SALA obj)
    {
        // An empty code means the room is new, so its ID is 0.
        if (txtCodigo.Text == "")
        {
            obj.ID_SALA = 0;
        }
        else 
        {
            obj.ID_SALA = System.Convert.ToInt32(txtCodigo.Text);
        }
                
        obj.DESC_SALA = txtNombre.Text;
        obj.UBICACION = txtPlanta.Text;
        obj.BAJA = chkBaja.Checked;
        obj.RESERVABLE = chkReservable.Checked;
        obj.RESERVABLE_FIN_DE_SEMANA = chkReservableFinSemana.Checked;
        obj.AUDIOVISUAL = chkAudiovisual.Checked;
        obj.VIDEOCONFERENCIA = chkVideoConferencia.Checked;
        // char.Parse needs a one-character value; no selection stores '\0'.
        if (cboTipoSala.SelectedValue != string.Empty)
            obj.TIPO_SALA = char.Parse(cboTipoSala.SelectedValue);
        else obj.TIPO_SALA = '\0';
        obj.EMAIL_RESPONSABLE = txtEmailAprobador.Text;
        // An empty capacity is saved as 0, while empty repetition fields stay null.
        if (txtCapacidad.Numero.HasValue)
            obj.CAPACIDAD = int.Parse(txtCapacidad.Numero.Value.ToString());
        else obj.CAPACIDAD = 0;

        obj.OBSERVACIONES = txtObservaciones.Text;
        if (txtRepeticionDias.Numero.HasValue)
            obj.REPETICION_DIAS = int.Parse(txtRepeticionDias.Numero.Value.ToString());
        else obj.REPETICION_DIAS = null;
        if (txtRepeticionVeces.Numero.HasValue)
            obj.REPETICION_VECES = int.Parse(txtRepeticionVeces.Numero.ToString());
        else obj.REPETICION_VECES = null;

        // Only the building ID is set, on a fresh EDIFICIO assigned to the room.
        if (cboEdificio.SelectedValue != string.Empty)
        {
            var edificioActual = new EDIFICIO(int.Parse(cboEdificio.SelectedValue));
            var edi = new EDIFICIO();
            edi.ID_EDIFICIO = int.Parse(cboEdificio.SelectedValue);
            obj.EDIFICIO = edi;
        }
        else
        {
            obj.EDIFICIO = null;
        }

		// The image comes only from session, so after imgBorrarFoto removes the entry the room's
		// IMAGEN becomes null.
		if (PageBase.GetSessionObject("FicheroSubido") != null)
			obj.IMAGEN =((byte[])PageBase.GetSessionObject("FicheroSubido"));
		else
			obj.IMAGEN=null;

        // Grid edits are copied into the session room before it is stored, so a save also carries
        // the resource rows typed on this postback.
        ActualizarRecursosSala();

        PageBase.SetSessionObject("SALA", obj);
    }//ActualizaObjDatos
    #endregion

    #region "Métodos de Evento"

    protected void Salir_Click(object sender, System.EventArgs e)
    {
        Response.Redirect(@"BuscarSala.aspx?existeFiltro=true");
    }

    protected void Guardar_Click(object sender, EventArgs e)
    {
        GrabaDatos();
    }

    protected void Eliminar_Click(object sender, EventArgs e)
    {
        BorraDatos();
    }

    /// <summary>
    /// ActualizaObjDatos runs before the try, so its errors do not become a page message. Only a
    /// BusinessException from Guardar is shown, and on success the redirect ends the request.
    /// </summary>
    private void GrabaDatos()
    {
        SALA OBJ = (SALA)PageBase.GetSessionObject("SALA");
        ActualizaObjDatos(OBJ);
        try
        {
            OBJ.Guardar();
            Response.Redirect(@"BuscarSala.aspx?existeFiltro=true", true);
        }
        catch (Ralsara.ExceptionManagement.BusinessException ex)
        {
            MostrarMensajeError(ex.Message);
        }//try catch
    }//GrabaDatos

    /// <summary>
    /// Deleting an unsaved room only shows a warning and disables delete. A saved room with
    /// relations is not deleted yet: a startup script asks the user and, if accepted, calls the
    /// client EliminarRegistro function. Otherwise the room is deleted and the user returns to the
    /// search page.
    /// </summary>
    private void BorraDatos()
    {
        try
        {
            SALA OBJ = (SALA)PageBase.GetSessionObject("SALA");
            ActualizaObjDatos(OBJ);
            if (txtCodigo.Text == string.Empty)
            {
                base.MostrarAviso(base.rmGlobal("EliminarRegistroCreado"));
                ToolbarEdicion.Eliminar = false;
                return;
            }


            if (OBJ.ExisteRelaciones())
            {
                StringBuilder mensaje = new StringBuilder();
                mensaje.Append("\n<script language='javascript'>\n");
                mensaje.Append("function setMensajeEliminar() {");
                mensaje.Append("  if(confirm('" + Resources.Resource.ExistenRelacionesDeseaEliminarSala + "')){ EliminarRegistro();}else{return false;}");
                mensaje.Append("}");
                // The one-millisecond timer runs the confirmation after the page has loaded.
                mensaje.Append("window.setTimeout('setMensajeEliminar()', 1);\n");
                mensaje.Append("</script>\n");
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "_setMensajeEliminar", mensaje.ToString(), false);
            }
            else
            {
                OBJ.Borrar();
                Response.Redirect(@"BuscarSala.aspx?existeFiltro=true", true);
            }
        }
        catch (Ralsara.ExceptionManagement.BusinessException ex)
        {
            MostrarMensajeError("<UL>" + ex.Message + "</UL>");
        }//try catch
    }//BorraDatos

    /// <summary>
    /// Deletes the session room without checking relations again, then returns to the search page.
    /// </summary>
    private void EliminarRegistro()
    {
        try
        {
            SALA OBJ = (SALA)PageBase.GetSessionObject("SALA");
            OBJ.Borrar();
            Response.Redirect(@"BuscarSala.aspx?existeFiltro=true", true);
        }
        catch (Ralsara.ExceptionManagement.BusinessException ex)
        {
            MostrarMensajeError("<UL>" + ex.Message + "</UL>");
        }//try catch
    }//EliminarRegistro
    #endregion

   

    #region Métodos de grid
    /// <summary>
    /// Rebuilds each data row's type list from the session "TipoRecursos" (Codigo/Descripcion) with
    /// an empty placeholder. It then selects the row's stored type from txtIdTipoRecurso when that
    /// is not empty.
    /// </summary>
    protected void grdRecursosSala_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try 
	    {      
            switch (e.Row.RowType)
            {
                case DataControlRowType.DataRow:

                    DropDownList cboTipoRecurso = ((DropDownList)e.Row.FindControl("cboTipoRecurso"));
                    var tiposRecursos = PageBase.GetSessionObject("TipoRecursos");
                    if (tiposRecursos != null)
                    {
                        cboTipoRecurso.Items.Clear();
                        cboTipoRecurso.DataSource = tiposRecursos;
                        cboTipoRecurso.DataValueField = "Codigo";
                        cboTipoRecurso.DataTextField = "Descripcion";
                        cboTipoRecurso.DataBind();
                        cboTipoRecurso.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
                    }
                    else
                    {
                        cboTipoRecurso.Items.Clear();
                        cboTipoRecurso.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
                    }

                    string valTipoRecurso = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtIdTipoRecurso")).Text;
                    // Setting a value that is not in the list makes SelectedValue throw, and the
                    // catch rethrows it.
                    if(valTipoRecurso != string.Empty)
                        cboTipoRecurso.SelectedValue = valTipoRecurso;
                    break;
            }//switch

	    }
	    catch (Exception ex)
	    {
		    throw new Exception(ex.Message);
	    }//try catch
    }//grdRecursosSala_RowDataBound

    protected void grdRecursosSala_RowDeleting(object sender, GridViewDeleteEventArgs e)
    {
        // Current grid input is saved into the session room first, so removing a row and rebinding
        // does not lose edits in the other rows. The list position is PageSize * PageIndex +
        // RowIndex; for example, page size 10, page 2 and row 3 give 23.
        ActualizarRecursosSala();
        //localizo indice sobre el total del objeto
        int indRow = this.grdRecursosSala.PageSize * (this.grdRecursosSala.PageIndex + 1) - this.grdRecursosSala.PageSize + e.RowIndex;
        //rescato las asignaciones 
        SALA OBJ = new SALA();
        if (PageBase.GetSessionObject("SALA") != null)
        {
            OBJ = (SALA)PageBase.GetSessionObject("SALA");
        }
        //y borro el que necesito
        OBJ.SALA_TIPO_RECURSO.RemoveAt(indRow);
        grdRecursosSala.EditIndex = -1;
        PageBase.SetSessionObject("SALA", OBJ);
        this.grdRecursosSala.DataSource = OBJ.SALA_TIPO_RECURSO;
        this.grdRecursosSala.DataBind();
    }//grdRecursosSala_RowDeleting

    #endregion

    #region Métodos de las imagenes del grid
    /// <summary>
    /// Saves the current grid input, then appends an empty resource (type 0, no email) for the
    /// room's ID and rebinds so it shows as a new row; without a session room nothing is added.
    /// </summary>
    protected void imgAdd_Click(object sender, ImageClickEventArgs e)
    {
        try
        {
            ActualizarRecursosSala();

            if (PageBase.GetSessionObject("SALA") != null)
            {
                SALA OBJ = (SALA)PageBase.GetSessionObject("SALA");

                SALA_TIPO_RECURSO tipoRecurso = new SALA_TIPO_RECURSO();
                tipoRecurso.ID_SALA = OBJ.ID_SALA;
                tipoRecurso.ID_TIPO_RECURSO = 0;
                tipoRecurso.EMAIL_RESPONSABLE = string.Empty;
                OBJ.SALA_TIPO_RECURSO.Add(tipoRecurso);

                this.grdRecursosSala.DataSource = OBJ.SALA_TIPO_RECURSO;
                this.grdRecursosSala.DataBind();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
       
    }//imgAdd_Click

    /// <summary>
    /// Copies each visible grid row into the matching list entry of the session room: the email
    /// from txtEmailResponsable and the type from cboTipoRecurso. Only rows on the current grid
    /// page are read.
    /// </summary>
    private void ActualizarRecursosSala()
    {
        try
        {
            if (PageBase.GetSessionObject("SALA") != null)
            {
                SALA OBJ = (SALA)PageBase.GetSessionObject("SALA");
                int indRow;

                foreach (GridViewRow row in grdRecursosSala.Rows)
                {
                    //localizo indice sobre el total del objeto
                    indRow = this.grdRecursosSala.PageSize * (this.grdRecursosSala.PageIndex + 1) - this.grdRecursosSala.PageSize + row.RowIndex;

                    OBJ.SALA_TIPO_RECURSO[indRow].ID_TIPO_RECURSO = (indRow + 1);
                    OBJ.SALA_TIPO_RECURSO[indRow].EMAIL_RESPONSABLE = ((Includes_Controles_RalsaraTexto)row.FindControl("txtEmailResponsable")).Text;

                    string tipoRecurso = ((DropDownList)row.FindControl("cboTipoRecurso")).SelectedValue;
                    // An unselected type is stored as int.MinValue rather than 0.
                    if(tipoRecurso != string.Empty)
                        OBJ.SALA_TIPO_RECURSO[indRow].ID_TIPO_RECURSO = int.Parse(tipoRecurso);
                    else OBJ.SALA_TIPO_RECURSO[indRow].ID_TIPO_RECURSO = int.MinValue;
                }//foreach

                PageBase.SetSessionObject("SALA", OBJ);
            }
        }//try
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }//try catch
    }//ActualizarRecursosSala
#endregion

    /// <summary>
    /// Fills the room's repetition days and times from the chosen building's defaults, only where
    /// the room's value is empty or 0; a building without a value gives 0. For example, empty room
    /// days and building days 7 give 7, while room days 3 stay 3.
    /// </summary>
    protected void cboEdificio_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            string idEdificio = this.cboEdificio.SelectedValue;
            if (idEdificio != string.Empty)
            {
                EDIFICIO edificio = new EDIFICIO(int.Parse(idEdificio));
                int diasRepeticionEdi = 0;
                if (edificio.REPETICION_DIAS.HasValue)
                    diasRepeticionEdi = edificio.REPETICION_DIAS.Value;
                int vecesRepeticionEdi = 0;
                if (edificio.REPETICION_VECES.HasValue)
                    vecesRepeticionEdi = edificio.REPETICION_VECES.Value;
                if (!this.txtRepeticionDias.Numero.HasValue)
                    this.txtRepeticionDias.Numero = diasRepeticionEdi;
                else if (this.txtRepeticionDias.Numero.Value == 0)
                    this.txtRepeticionDias.Numero = diasRepeticionEdi;

                if (!this.txtRepeticionVeces.Numero.HasValue)
                    this.txtRepeticionVeces.Numero = vecesRepeticionEdi;
                else if (this.txtRepeticionVeces.Numero.Value == 0)
                    this.txtRepeticionVeces.Numero = vecesRepeticionEdi;
            }//if
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }//try catch
    }//cboEdificio_SelectedIndexChanged

    /// <summary>
    /// Shows the placeholder picture and drops the session bytes; ActualizaObjDatos then sets the
    /// session room's IMAGEN to null, which is stored only when Guardar is pressed.
    /// </summary>
    protected void imgBorrarFoto_Click(object sender, EventArgs e)
    {
        try
        {
            this.foto.ImageUrl = "~/App_Themes/img/UI/imagen_no_disponible.png";
            Session.Remove("FicheroSubido");
            SALA OBJ = (SALA)PageBase.GetSessionObject("SALA");
            ActualizaObjDatos(OBJ);
        }
        catch (Exception ex)
        {
           throw new Exception(ex.Message);
        }//try catch
    }//imgBorrarFoto_Click
}
