using System;

namespace ModeloDatos.Tipos
{
    // Row of the stored function obtener_info_periodos (materialized by column name).
    public class InfoPeriodo
    {
        public string Periodo { get; set; }
        public DateTime? Vencimiento { get; set; }
        public bool EnCurso { get; set; }
        public bool Cerrado { get; set; }
    }
}
