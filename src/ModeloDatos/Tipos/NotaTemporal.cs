/*
 * Title and text with an Activa flag, which defaults to false.
 */
namespace ModeloDatos.Tipos
{
    public class NotaTemporal
    {
        public string Titulo { get; set; }
        public string Texto { get; set; }
        public bool Activa { get; set; }
    }
}
