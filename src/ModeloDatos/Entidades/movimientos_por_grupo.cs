/*
 * Entity Framework row assigning an amount from one movement line to a group and type within a
 * consorcio and periodo, with an optional total and exchange rate.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class movimientos_por_grupo
    {
        /// <summary>
        /// All six key parts together identify a row, so one movement line can appear under several
        /// groups and types.
        /// </summary>
        [Key, Column(Order = 0)]
        public int idConsorcio { get; set; }
        [Key, Column(Order = 1)]
        public string idPeriodo { get; set; }
        [Key, Column(Order = 2), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int idMovimiento { get; set; }
        [Key, Column(Order = 3), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int nroLinea { get; set; }
        [Key, Column(Order = 4)]
        public int idGrupo { get; set; }
        [Key, Column(Order = 5)]
        public short tipo { get; set; }
        public decimal importe { get; set; }
        public decimal? total { get; set; }
        public decimal? cotizacion { get; set; }
    }
}
