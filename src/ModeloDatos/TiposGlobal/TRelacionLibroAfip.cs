using System;

namespace Tipos
{
    // An employment relation with the data of the AFIP salary book (employer, employee, agreement, health insurance).
    public class TRelacionLibroAfip
    {
        public int IdRelacion { get; set; }
        public int IdConsorcio { get; set; }
        public string NombreConsorcio { get; set; }
        public string CuitConsorcio { get; set; }
        public int IdEmpleado { get; set; }
        public string NombreEmpleado { get; set; }
        public string Cuil { get; set; }
        public DateTime? FechaIngreso { get; set; }
        public string Categoria { get; set; }
        public string Convenio { get; set; }
        public string ObraSocial { get; set; }
        public int? CodigoObraSocialAfip { get; set; }
        public string Cuenta { get; set; }
    }
}
