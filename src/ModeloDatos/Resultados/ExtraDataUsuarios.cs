/*
 * Groups five settable values: four strings that start null, and an int Camara that starts at
 * zero.
 */
namespace ModeloDatos
{
    public class ExtraDataUsuarios
    {
        public string Altura { get; set; }
        public string Departamento { get; set; }
        public int Camara { get; set; }
        public string NombreCamara { get; set; }
        public string Telefono { get; set; }
    }
}
