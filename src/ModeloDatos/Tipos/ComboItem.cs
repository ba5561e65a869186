/*
 * Numeric id and name pair; the nullable Activo stays null unless set.
 */
namespace ModeloDatos.Tipos
{
    public class ComboItem
    {
        public int ID { get; set; }
        public string Nombre { get; set; }
        public bool? Activo { get; set; }
    }
}
