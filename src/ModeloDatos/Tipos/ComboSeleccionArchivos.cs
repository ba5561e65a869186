/*
 * Item carrying its own ID, the related record's id and line, and a name.
 */
namespace ModeloDatos.Tipos
{
    public class ComboSeleccionArchivos
    {
        public int ID { get; set; }
        public int IdRelacion { get; set; }
        public short LineaRelacion { get; set; }
        public string Nombre { get; set; }
    }
}
