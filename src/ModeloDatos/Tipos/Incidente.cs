/*
 * Flat row with no behavior, holding one incident line's references, dates, text and amount. Every
 * id except the text IdUnidad is a non-nullable int, so an unset reference reads 0. Unset dates
 * read DateTime.MinValue.
 */
using System;

namespace ModeloDatos.Tipos
{
    // One line (detail) of an incident, with the incident header's description.
    public class Incidente
    {
        public int Id { get; set; }
        public short Linea { get; set; }
        public string EncabezadoDescripcion { get; set; }
        public int IdResponsable { get; set; }
        public int IdAsigno { get; set; }
        public int IdConsorcio { get; set; }
        public string IdUnidad { get; set; }
        public int IdProveedor { get; set; }
        public int IdTipo { get; set; }
        public int IdEstado { get; set; }
        public DateTime Alta { get; set; }
        public DateTime Vencimiento { get; set; }
        public string Descripcion { get; set; }
        public decimal Importe { get; set; }
    }
}
