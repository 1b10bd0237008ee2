using System;
using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// Hora en formato FormatoHora ("HH:mm"); Hora es null cuando el texto no es una hora.
/// </summary>
public partial class Includes_Controles_RalsaraHora : UserControl
{
    public TextBox TextBoxResultado;

    public string FormatoHora
    {
        get { return "HH:mm"; }
    }

    public TimeSpan? Hora
    {
        get
        {
            TimeSpan valor;
            return TimeSpan.TryParse(TextBoxResultado.Text, out valor) ? valor : (TimeSpan?)null;
        }
        set { TextBoxResultado.Text = value.HasValue ? value.Value.ToString(@"hh\:mm") : ""; }
    }
}
