/*
 * Wide flat row for one expense line. It holds movement, source-row and detail ids, provider,
 * account and invoice data, rubro and subrubro classification, several amounts and several
 * ordering fields. The class has no logic, so every value, totals included, is whatever the code
 * filling it sets.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class LineaGastos
    {
        public int IdImporte { get; set; }
        public int IdMovimiento { get; set; }
        public int IdReferenciaFila { get; set; }
        /// <summary>
        /// IdGasto and Fila are the only nullable ints. Their absence stays null, while every other
        /// unset id reads 0.
        /// </summary>
        public int? IdGasto { get; set; }
        public int IdUnidadOperativa { get; set; }
        public int IdConsorcio { get; set; }
        public string Periodo { get; set; }
        public int IdProveedor { get; set; }
        public string NombreProveedor { get; set; }
        public int IdCuenta { get; set; }
        public int SubCuenta { get; set; }
        public string NumeroFactura { get; set; }
        public DateTime Fecha { get; set; }
        public string Rubro { get; set; }
        public string Subrubro { get; set; }
        public string CbteAFIP { get; set; }
        public string Observaciones { get; set; }
        public string Descripcion { get; set; }
        public decimal Importe { get; set; }
        public decimal ImporteSinIva { get; set; }
        public string Tipo { get; set; }
        public int IdSubRubro { get; set; }
        public string Seccion { get; set; }
        public int IdRubro { get; set; }
        public int Orden { get; set; }
        public int? Fila { get; set; }
        public int itemOrden { get; set; }
        public bool Exenta { get; set; }
        public decimal Centavos { get; set; }
        public int TipoMovimiento { get; set; }
        public bool Prorrateable { get; set; }
        public decimal IGENeto { get; set; }
        public int Orden2 { get; set; }
        public decimal ImportePagado { get; set; }
        public int Nivel { get; set; }
        public int Categoria { get; set; }
        public bool LG_MOSTRAR_CBTE_PROPIO { get; set; }
        public int IdCbteDetalle { get; set; }
        public string Concepto { get; set; }
        public string Cuenta { get; set; }
        public int Cuenta_Detalle { get; set; }
        public string Numero { get; set; }
        public string Origen { get; set; }
        public string Proveedor { get; set; }
        public string Unidad { get; set; }
        public string UnidadMedida { get; set; }
        public bool EnPesos { get; set; }
        /// <summary>
        /// List of PagoGrupo entries, one amount per group. It is null until assigned, so check it
        /// before enumerating.
        /// </summary>
        public GastosPorGrupo GastosPorGrupo { get; set; }
        /// <summary>
        /// Nothing here keeps TotalLinea equal to the GastosPorGrupo amounts or to Importe; whoever
        /// fills the row sets each one.
        /// </summary>
        public decimal TotalLinea { get; set; }
    }
}
