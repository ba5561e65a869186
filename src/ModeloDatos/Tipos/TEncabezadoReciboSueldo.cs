/*
 * Flat header row combining building fields (name, legal name, tax id, address, last deposit) and
 * provider fields (name, tax id and three text attributes) with a period and FechaIngreso. Only
 * the two ids and FechaIngreso are not text.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class TEncabezadoReciboSueldo
    {
        public int IdConsorcio { get; set; }
        public string NombreConsorcio { get; set; }
        public string RazonSocialConsorcio { get; set; }
        public string CuitConsorcio { get; set; }
        public string DomicilioConsorcio { get; set; }
        public string UltimoDeposito { get; set; }
        public string Periodo { get; set; }
        public int IdProveedor { get; set; }
        public string NombreProveedor { get; set; }
        public string CuitProveedor { get; set; }
        public string CalificacionProfesionalProveedor { get; set; }
        public string ObraSocialProveedor { get; set; }
        public string AfjpProveedor { get; set; }
        public DateTime FechaIngreso { get; set; }
    }
}
