/*
 * Id plus Nombre and Periodo strings, with no checks of its own.
 */
namespace Tipos.Tipos
{
    public class CopiarLiquidacionDTO
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public string Periodo { get; set; }
    }
}
