/*
 * A collection point keyed by ID_BOCA, optionally linked through id_bocas_cobranza to a
 * bocas_cobranza row; the link is null when that id is null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class boca_cobranza
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ID_BOCA { get; set; }
        public int? id_bocas_cobranza { get; set; }

        [ForeignKey("id_bocas_cobranza")]
        public virtual bocas_cobranza bocas_cobranza { get; set; }
    }
}
