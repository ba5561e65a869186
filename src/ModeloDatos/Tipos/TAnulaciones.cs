/*
 * Row with a date, a numeric Tipo, a description, and the user stored as text rather than as an
 * id.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class TAnulaciones
    {
        public int Id { get; set; }
        public DateTime Fecha { get; set; }
        public int Tipo { get; set; }
        public string Descripcion { get; set; }
        public string Usuario { get; set; }
    }
}
