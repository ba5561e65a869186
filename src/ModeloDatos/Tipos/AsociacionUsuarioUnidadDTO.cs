namespace ModeloDatos.Tipos
{
    // Row of the stored function usuarios_asociados_unidad (materialized by column name).
    public class AsociacionUsuarioUnidadDTO
    {
        public int IdUsuario { get; set; }
        public string NombreUsuario { get; set; }
        public string IdUnidad { get; set; }
    }
}
