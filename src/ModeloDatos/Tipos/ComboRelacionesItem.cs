/*
 * Id, short line number and name, with no behavior or validation.
 */
namespace ModeloDatos.Tipos
{
    public class ComboRelacionesItem
    {
        public int ID { get; set; }
        public short Linea { get; set; }
        public string Nombre { get; set; }
    }
}
