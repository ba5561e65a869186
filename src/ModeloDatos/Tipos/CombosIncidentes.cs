/*
 * Bundle of five id/name lists. Each list is null until assigned, so set them before enumerating.
 */
using System.Collections.Generic;

namespace ModeloDatos.Tipos
{
    public class CombosIncidentes
    {
        public List<ComboItem> Consorcios { get; set; }
        public List<ComboItem> Provedores { get; set; }
        public List<ComboItem> Usuarios { get; set; }
        public List<ComboItem> Tipos { get; set; }
        public List<ComboItem> Estados { get; set; }
    }
}
