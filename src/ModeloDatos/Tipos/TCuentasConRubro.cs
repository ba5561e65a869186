/*
 * Two code/name pairs, subrubro and rubro, flattened into one row.
 */
namespace ModeloDatos.Tipos
{
    public class TCuentasConRubro
    {
        public int CD_LIQUIDA_SUBRUBRO { get; set; }
        public string DS_LIQUIDA_SUBRUBRO { get; set; }
        public int CD_LIQUIDA_RUBRO { get; set; }
        public string DS_LIQUIDA_RUBRO { get; set; }
    }
}
