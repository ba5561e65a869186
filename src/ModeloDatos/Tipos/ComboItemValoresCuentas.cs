/*
 * Text id with a numeric IdCuenta and a display name.
 */
namespace ModeloDatos.Tipos
{
    public class ComboItemValoresCuentas
    {
        public string Id { get; set; }
        public int IdCuenta { get; set; }
        public string Nombre { get; set; }
    }
}
