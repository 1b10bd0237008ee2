/*
 * Writes the rows left in the session under "__dataToExportToExcel__" as an HTML table with an
 * Excel content type, so the browser downloads it as GRSalas.xls. The first row's runtime type,
 * filtered through EsSimple, fixes the columns and the header row, and every row then writes those
 * same properties HTML-encoded.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Web;

/// <summary>
/// Exporta a Excel (tabla HTML .xls) el resultado de la última búsqueda, que las páginas dejan en la sesión
/// bajo "__dataToExportToExcel__": una columna por cada propiedad simple de las filas.
/// </summary>
public partial class Includes_ExcelReport : PageBase
{
    protected void Page_Load(object sender, EventArgs e)
    {
        CompruebaUsuario();
        IEnumerable datos = (IEnumerable)Session["__dataToExportToExcel__"];
        Response.Clear();
        Response.ContentType = "application/vnd.ms-excel";
        Response.AddHeader("Content-Disposition", "attachment; filename=GRSalas.xls");
        Response.Write("<html><head><meta charset=\"utf-8\" /></head><body><table border=\"1\">");
        PropertyInfo[] columnas = null;
        // With nothing in the session the loop runs zero times, and the result is an empty table
        // with no header row.
        foreach (object fila in datos ?? new object[0])
        {
            if (columnas == null)
            {
                // Later rows are read with these same PropertyInfo objects, so every row must be
                // of the first row's type.
                columnas = fila.GetType().GetProperties().Where(p => EsSimple(p.PropertyType) && p.GetIndexParameters().Length == 0).ToArray();
                Response.Write("<tr>" + string.Concat(columnas.Select(p => "<th>" + HttpUtility.HtmlEncode(p.Name) + "</th>")) + "</tr>");
            }
            // A null property value becomes an empty cell, because Convert.ToString returns an
            // empty string for null.
            Response.Write("<tr>" + string.Concat(columnas.Select(p => "<td>" + HttpUtility.HtmlEncode(Convert.ToString(p.GetValue(fila, null))) + "</td>")) + "</tr>");
        }
        Response.Write("</table></body></html>");
        Response.End();
    }

    private static bool EsSimple(Type tipo)
    {
        // Unwrapping Nullable makes, for example, int? and DateTime? properties count as simple,
        // like int and DateTime.
        tipo = Nullable.GetUnderlyingType(tipo) ?? tipo;
        return tipo.IsPrimitive || tipo.IsEnum || tipo == typeof(string) || tipo == typeof(decimal) || tipo == typeof(DateTime) || tipo == typeof(TimeSpan);
    }
}
