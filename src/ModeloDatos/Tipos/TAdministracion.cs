/*
 * Id and name with a separate NombreDb text value.
 */
namespace ModeloDatos.Tipos
{
    public class TAdministracion
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public string NombreDb { get; set; }
    }
}
