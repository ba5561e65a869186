/*
 * Plain user row: numeric ID_USUARIO, CD_USUARIO and DS_USUARIO strings, and an integer Tipo.
 */
namespace ModeloDatos.Tipos
{
    public class TUsuarioListado
    {
        public int ID_USUARIO { get; set; }
        public string CD_USUARIO { get; set; }
        public string DS_USUARIO { get; set; }
        public int Tipo { get; set; }
    }
}
