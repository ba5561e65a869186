/*
 * Query row for one provider voucher line, carrying ID_CBTE and NO_LINEA with upper-case stored
 * fields and lower-case display names and flags. CD_CONSORCIO and CD_LIQUIDA_SUBRUBRO are
 * nullable, while CD_PROVEEDOR is not.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class TCbtesProveedorParaConsulta
    {
        public int ID_CBTE { get; set; }
        public int NO_LINEA { get; set; }
        public int? CD_CONSORCIO { get; set; }
        public int? CD_LIQUIDA_SUBRUBRO { get; set; }
        public int CD_PROVEEDOR { get; set; }
        public string ID_UNIDAD { get; set; }
        public string DS_CBTE_DETALLE { get; set; }
        public string NO_CBTE_DETALLE { get; set; }
        public string DS_PERIODO { get; set; }
        public DateTime? DT_EMISION { get; set; }
        /// <summary>
        /// emision is independent of DT_EMISION, as periodo is of DS_PERIODO, so setting one does
        /// not change the other.
        /// </summary>
        public DateTime? emision { get; set; }
        public DateTime? vencimiento { get; set; }
        public decimal VL_IMPORTE { get; set; }
        public decimal VL_SALDO { get; set; }
        public bool anulado { get; set; }
        public string nombreProveedor { get; set; }
        public string nombreConsorcio { get; set; }
        public string nombreUnidad { get; set; }
        public string nombreSubrubro { get; set; }
        public string nombreUsuario { get; set; }
        public int tipo { get; set; }
        public string periodo { get; set; }
    }
}
