using System;

namespace Tipos.Tipos
{
    public class UsuarioConectado
    {
        public int IdUsuario { get; set; }
        public string Nombre { get; set; }
        public DateTime UltimaActividad { get; set; }
    }
}
