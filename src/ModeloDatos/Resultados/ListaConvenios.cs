/*
 * A flat list row: an int ID, Nombre, NombreSindicato and an Activo flag.
 */
namespace ModeloDatos
{
    public class ListaConvenios
    {
        public int ID { get; set; }
        public string Nombre { get; set; }
        public string NombreSindicato { get; set; }
        public bool Activo { get; set; }
    }
}
