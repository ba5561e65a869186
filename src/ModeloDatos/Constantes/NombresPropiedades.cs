namespace ModeloDatos
{
    public static class NombresPropiedades
    {
        /// <summary>
        /// Nombres de los parámetros de las consultas de movimientos (QueryConstants); cada uno es
        /// el del marcador @nombre en el SQL.
        /// </summary>
        public static class Mensajes
        {
            public const string PARAMETRO_PERIODO_DETALLE = "periodo_detalle";
            public const string PARAMETRO_IDENTIFICADOR = "identificador";
            public const string PARAMETRO_IDMOVIMIENTO = "id_movimiento";
            public const string PARAMETRO_PERIODO_INICIO = "periodo_inicio";
            public const string PARAMETRO_PERIODO_FIN = "periodo_fin";
        }

        /// <summary>
        /// Columnas de las filas de esas consultas y valores que se comparan con ellas.
        /// </summary>
        public static class Propiedades
        {
            public const string ID_MOVIMIENTO_DETALLE = "idMovimiento";
            public const string NO_LINEA = "nroLinea";
            // Número de movimiento como texto
            public const string MOVIMIENTO = "movimiento";
            public const string PERIODO = "idPeriodo";
            public const string ORDEN = "orden";
            public const string CODIGO_VALOR_ID = "CD_VALOR";
            public const string ID_VALOR = "ID_VALOR";
            public const string NO_VALOR = "NO_VALOR";
            // Movimiento o línea de un concepto dado de baja
            public const string CONCEPTO_DADO_DE_BAJA = "-1";
            // Valor de la columna "Movimiento" de los movimientos bancarios no identificados
            public const string CONCEPTO_OTROS_INGRESOS_VARIOS = "Otros ingresos varios";
        }
    }
}
