/*
 * Flat listing row with ids, period, totals and names; ExtraData is a typed view over the JSON
 * string in Data, read and written through DatosJson on each access.
 */
using System;
using ModeloDatos.Util;

namespace Tipos
{
    public class TLiquidacionListado
    {
        public int Id { get; set; }
        public int IdAdministracion { get; set; }
        public int IdRelacion { get; set; }
        public int IdProveedor { get; set; }
        public int IdUsuarioCarga { get; set; }
        public string Periodo { get; set; }
        public DateTime Fecha { get; set; }
        public string Nombre { get; set; }
        public decimal PorcentajeDescuentos { get; set; }
        public decimal TotalBruto { get; set; }
        public decimal TotalDescuentos { get; set; }
        public decimal TotalNeto { get; set; }
        public bool ComprobantesGenerados { get; set; }
        public string NombreProveedor { get; set; }
        public string NombreUsuarioCarga { get; set; }
        public string Data { get; set; }

        // The settlement's extra data, kept as JSON in Data (as in liquidacion).
        public ModeloDatos.ExtraDataLiquidacion ExtraData
        {
            // Each get parses Data anew, so editing the returned object alone leaves Data
            // unchanged; null or blank Data gives null.
            get { return DatosJson.Leer<ModeloDatos.ExtraDataLiquidacion>(Data); }
            // Setting null stores null; any other value replaces Data with fresh JSON.
            set { Data = DatosJson.Escribir(value); }
        }
    }
}
