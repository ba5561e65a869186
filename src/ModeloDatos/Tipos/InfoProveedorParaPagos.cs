namespace ModeloDatos.Tipos
{
    // Row of the stored function detalles_proveed_para_pagos (materialized by column name).
    public class InfoProveedorParaPagos
    {
        public int IdProveedor { get; set; }
        public string Nombre { get; set; }
        public decimal Saldo { get; set; }
    }
}
