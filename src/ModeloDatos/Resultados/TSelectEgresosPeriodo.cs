/*
 * Holds one row of the select_egresos_periodo result, which TEGRESOSPERIODOSELECT in the context
 * reads into a list of this type. The same type is exposed as the TSelectEgresosPeriodos set.
 * Almost every field is nullable, so a column the function returns as null can be held.
 * TipoMovimiento is the one non-nullable field, and reads zero when unset.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class TSelectEgresosPeriodo
    {
        public int? idImporte { get; set; }
        /// <summary>
        /// idMovimiento and nroLinea together form the key. With attribute-declared composite keys
        /// EF6 needs Column(Order) to fix their order, here 0 and then 1.
        /// </summary>
        [Key, Column(Order = 0)]
        public int? idMovimiento { get; set; }
        [Key, Column(Order = 1)]
        public int? nroLinea { get; set; }
        public int? idCbteDetalle { get; set; }
        public int? idUnidadOperativa { get; set; }
        public int? idConsorcio { get; set; }
        public string periodo { get; set; }
        public string periodoCbte { get; set; }
        public int? idProveedor { get; set; }
        public string nombreProveedor { get; set; }
        public string nroCbteProveedor { get; set; }
        public string nombreUnidad { get; set; }
        public int? idCuenta { get; set; }
        public int? SubCuenta { get; set; }
        /// <summary>
        /// idRubro and IdRubro are separate properties that differ only in case, as are idSubrubro
        /// and IdSubRubro; C# keeps each as its own member.
        /// </summary>
        public int? idRubro { get; set; }
        public int? IdRubro { get; set; }
        public int? idSubrubro { get; set; }
        public int? IdSubRubro { get; set; }
        public string rubro { get; set; }
        public string subrubro { get; set; }
        public string conceptoFacturacion { get; set; }
        public string numeroFactura { get; set; }
        public DateTime? fecha { get; set; }
        public string bDI { get; set; }
        public string observaciones { get; set; }
        public string descripcion { get; set; }
        public decimal? importe { get; set; }
        public decimal? importeSinIva { get; set; }
        public decimal? centavos { get; set; }
        public decimal? IGE_neto { get; set; }
        public decimal? ImportePagado { get; set; }
        public string tipo { get; set; }
        public int TipoMovimiento { get; set; }
        public string seccion { get; set; }
        public int? orden { get; set; }
        public int? orden2 { get; set; }
        public int? fila { get; set; }
        public int? OrdenImpresion { get; set; }
        public bool? exenta { get; set; }
        public bool? Prorrateable { get; set; }
        public string origen { get; set; }
        public bool? anulado { get; set; }
        public int? esDolares { get; set; }
    }
}
