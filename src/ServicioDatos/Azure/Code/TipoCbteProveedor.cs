namespace AdministracionGlobalUI2
{
    /// <summary>
    /// Tipos de comprobante de proveedor; el nombre es el código que se guarda en CD_CBTE
    /// </summary>
    public enum TipoCbteProveedor
    {
        /// <summary>
        /// Nota de crédito del proveedor
        /// </summary>
        nc_prove
    }
}
