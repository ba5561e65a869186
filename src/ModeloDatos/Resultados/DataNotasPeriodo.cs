/*
 * Pairs one NotaTemporal, Nota, with a list of NotaTemporal, Historial.
 */
using System.Collections.Generic;
using ModeloDatos.Tipos;

namespace ModeloDatos
{
    public class DataNotasPeriodo
    {
        public NotaTemporal Nota { get; set; }
        public List<NotaTemporal> Historial { get; set; }
    }
}
