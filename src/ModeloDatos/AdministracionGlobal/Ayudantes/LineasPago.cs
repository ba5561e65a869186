/*
 * A list of LineaPago that adds no members of its own to List.
 */
using System.Collections.Generic;

namespace AdministracionGlobal.Ayudantes
{
    public class LineasPago : List<LineaPago>
    {
    }
}
