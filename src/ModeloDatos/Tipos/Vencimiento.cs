/*
 * Dated entry: integer Id, Descripcion and a non-nullable Fecha.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class Vencimiento
    {
        public int Id { get; set; }
        public string Descripcion { get; set; }
        public DateTime Fecha { get; set; }
    }
}
