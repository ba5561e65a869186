/*
 * Numeric id and name pair with two independent flags, both defaulting to false.
 */
namespace ModeloDatos.Tipos
{
    public class ComboItemVigente
    {
        public int ID { get; set; }
        public string Nombre { get; set; }
        public bool Activo { get; set; }
        public bool Vigente { get; set; }
    }
}
