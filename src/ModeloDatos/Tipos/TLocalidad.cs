/*
 * Locality row with upper-case code and name fields, plus a province code and its display name.
 */
namespace ModeloDatos.Tipos
{
    public class TLocalidad
    {
        public int CD_LOCALIDAD { get; set; }
        public string DS_LOCALIDAD { get; set; }
        public string DS_LOCALIDAD_ABREVIATURA { get; set; }
        public int CD_PROVINCIA { get; set; }
        public string NombreProvincia { get; set; }
    }
}
