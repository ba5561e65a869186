/*
 * Bank movement row with id, date, description and amount; none of its fields refers to a unit.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class TMovimientoBancarioSinIdentificarCobranza
    {
        public int Id { get; set; }
        public DateTime Fecha { get; set; }
        public string Descripcion { get; set; }
        public decimal Importe { get; set; }
    }
}
