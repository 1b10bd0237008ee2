/*
 * Wraps textBoxResultado and passes its text, enabled state, tooltip, inline style and focus
 * straight through to the inner TextBox.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// Caja de texto de GRSalas.
/// </summary>
public partial class Includes_Controles_RalsaraTexto : UserControl
{
    public TextBox textBoxResultado;

    public string Text
    {
        // Returns "" instead of null, so callers can use the text without checking for null.
        get { return textBoxResultado.Text ?? ""; }
        set { textBoxResultado.Text = value; }
    }

    public bool Enabled
    {
        get { return textBoxResultado.Enabled; }
        set { textBoxResultado.Enabled = value; }
    }

    public string ToolTip
    {
        get { return textBoxResultado.ToolTip; }
        set { textBoxResultado.ToolTip = value; }
    }

    public CssStyleCollection Style
    {
        get { return textBoxResultado.Style; }
    }

    public override void Focus()
    {
        textBoxResultado.Focus();
    }
}
