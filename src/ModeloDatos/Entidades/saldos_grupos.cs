/*
 * Entity Framework row keyed by idConsorcio, idGrupo and idPeriodo, holding a starting balance
 * plus nullable entradas and salidas.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class saldos_grupos
    {
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int idConsorcio { get; set; }
        [Key, Column(Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int idGrupo { get; set; }
        /// <summary>
        /// As a string key, idPeriodo is not generated by convention either, so all three key parts
        /// come from the code.
        /// </summary>
        [Key, Column(Order = 2)]
        public string idPeriodo { get; set; }
        public decimal saldoInicio { get; set; }
        public decimal? entradas { get; set; }
        public decimal? salidas { get; set; }
    }
}
