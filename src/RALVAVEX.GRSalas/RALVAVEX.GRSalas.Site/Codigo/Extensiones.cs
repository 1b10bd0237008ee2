using System.Web.UI.WebControls;

/// <summary>
/// Métodos de extensión de los controles de las páginas.
/// </summary>
public static class Extensiones
{
    /// <summary>
    /// Indica si la lista tiene un elemento con el valor indicado.
    /// </summary>
    public static bool ContainsValue(this ListControl lista, string valor)
    {
        return lista.Items.FindByValue(valor) != null;
    }
}
