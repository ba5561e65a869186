/*
 * Four display strings, provider name and phone plus unit name and owner, with no ids.
 */
namespace ModeloDatos.Tipos
{
    public class TInfoProveedorUnidadTooltipIncidente
    {
        public string NombreProveedor { get; set; }
        public string TelefonoProveedor { get; set; }
        public string NombreUnidad { get; set; }
        public string Propietario { get; set; }
    }
}
