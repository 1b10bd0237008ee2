using System;
using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// Fecha en el formato corto de la cultura de la página; Fecha es null cuando el texto no es una fecha.
/// </summary>
public partial class Includes_Controles_RalsaraFecha : UserControl
{
    public TextBox TextBoxResultado;

    public DateTime? Fecha
    {
        get
        {
            DateTime valor;
            return DateTime.TryParse(TextBoxResultado.Text, out valor) ? valor.Date : (DateTime?)null;
        }
        set { TextBoxResultado.Text = value.HasValue ? value.Value.ToShortDateString() : ""; }
    }
}
