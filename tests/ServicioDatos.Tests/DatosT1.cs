namespace ServicioDatos.Tests
{
    /// <summary>Rows shared by the cash, bank reconciliation and cancellation tests.</summary>
    public static class DatosT1
    {
        /// <summary>A movement (tipo 0 income, 1 expense) of the cash period, with one value row for its whole total.</summary>
        public static void Movimiento(Servicio s, int id, int tipo, string valor, decimal importe, int cuenta = 0, string periodo = "2024-03",
            int caja = 1, int cheque = 0, bool conciliado = false, int tipoDoc = 100)
        {
            s.Sql(@"INSERT INTO movimientos (id, tipo, ""idPeriodoCaja"", total, fecha, ""idCaja"", ""tipoDoc"", descripcion)
                    VALUES (@p1, @p2, @p3, @p4, to_date(@p3, 'YYYY-MM'), @p5, @p6, 'Movimiento ' || @p1);
                    INSERT INTO caja_movim_valores (""ID_MOVIM"", ""ID_VALOR"", ""CD_VALOR"", ""CD_BANCO_CUENTA"", ""VL_IMPORTE"", ""ID_CAJA"", id_cheque, conciliado)
                    VALUES (@p1, @p7 || '-' || @p1, @p7, @p8, @p4, @p5, @p9, @p10)",
                id, tipo, periodo, importe, caja, tipoDoc, valor, cuenta, cheque, conciliado);
        }
    }
}
