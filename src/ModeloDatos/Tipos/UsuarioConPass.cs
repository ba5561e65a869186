/*
 * Pairs a Nombre with a Pass string, both null until set.
 */
namespace ModeloDatos.Tipos
{
    public class UsuarioConPass
    {
        public string Nombre { get; set; }
        public string Pass { get; set; }
    }
}
