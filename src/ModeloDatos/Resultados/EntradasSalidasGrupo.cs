/*
 * A plain row: an int id and three decimals, saldo_inicial, entradas, salidas.
 */
namespace ModeloDatos
{
    public class EntradasSalidasGrupo
    {
        public int id { get; set; }
        public decimal saldo_inicial { get; set; }
        public decimal entradas { get; set; }
        public decimal salidas { get; set; }
    }
}
