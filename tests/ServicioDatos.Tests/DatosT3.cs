namespace ServicioDatos.Tests
{
    /// <summary>
    /// Filas comunes de las pruebas de empleados, sindicatos y usuarios: la administración 7, cuyo esquema es el de la prueba.
    /// </summary>
    static class DatosT3
    {
        public static void Administracion(Servicio s)
        {
            s.Sql("INSERT INTO administraciones (id, nombre, \"nombreDb\", activa) VALUES (7, 'Administración', @p1, true)", s.Esquema);
        }
    }
}
