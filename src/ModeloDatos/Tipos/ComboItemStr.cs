/*
 * Text id and name pair; Activo defaults to false unless set.
 */
namespace ModeloDatos.Tipos
{
    public class ComboItemStr
    {
        public string ID { get; set; }
        public string Nombre { get; set; }
        public bool Activo { get; set; }
    }
}
