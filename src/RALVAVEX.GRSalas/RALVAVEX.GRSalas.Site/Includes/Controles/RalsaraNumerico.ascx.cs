using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// Caja de texto numérica de GRSalas: Numero es null cuando está vacía.
/// </summary>
public partial class Includes_Controles_RalsaraNumerico : UserControl
{
    public TextBox txtNumero;

    public double? Numero
    {
        get
        {
            double valor;
            return double.TryParse(txtNumero.Text, out valor) ? valor : (double?)null;
        }
        set { txtNumero.Text = value.HasValue ? value.Value.ToString() : ""; }
    }
}
