/*
 * A list row: an Id, two name strings and an Activa flag.
 */
namespace ModeloDatos
{
    public class TRelacionListado
    {
        public int Id { get; set; }
        public string NombreEmpleado { get; set; }
        public string NombreConsorcio { get; set; }
        public bool Activa { get; set; }
    }
}
