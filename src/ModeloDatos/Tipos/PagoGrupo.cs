/*
 * One group's id, name and amount; GastosPorGrupo is a list of these.
 */
namespace ModeloDatos.Tipos
{
    public class PagoGrupo
    {
        public int IdGrupo { get; set; }
        public string Nombre { get; set; }
        public decimal Monto { get; set; }
    }
}
