using System.Collections.Generic;

namespace ModeloDatos.Tipos
{
    // Amount of one expense line for each group of the building.
    public class GastosPorGrupo : List<PagoGrupo>
    {
        public GastosPorGrupo()
        {
        }

        public GastosPorGrupo(IEnumerable<PagoGrupo> pagos) : base(pagos)
        {
        }
    }
}
