/*
 * One reply's author id, date and text, with a read flag that defaults to false.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class RespuestaReclamo
    {
        public int IdUsuario { get; set; }
        public DateTime Fecha { get; set; }
        public string Texto { get; set; }
        public bool Leida { get; set; }
    }
}
