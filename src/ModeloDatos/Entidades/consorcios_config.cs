/*
 * Per-consorcio print layout settings, one row per consorcio, keyed by an id_consorcio that the
 * caller assigns. Columns come in groups by prefix (dist, liq, avi_man, avi_int, rec_man). Each
 * group has an optional integrar flag, with two for liq, plus size settings and four decimal
 * margins. The row ends with a usar_pago_facil flag and an integer codigo_pago_facil.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class consorcios_config
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id_consorcio { get; set; }

        /// <summary>
        /// The integrar flags are nullable, so each has three states, and code that reads them must
        /// decide how null compares with false.
        /// </summary>
        public bool? dist_integrar { get; set; }
        public string dist_columnas_ocultas { get; set; }
        public short dist_tam_pagina { get; set; }
        public short dist_tam_letra { get; set; }
        public bool dist_apaisado { get; set; }
        public bool dist_membrete { get; set; }
        /// <summary>
        /// Margins are plain decimals, with no unit or range enforced here.
        /// </summary>
        public decimal dist_margen_superior { get; set; }
        public decimal dist_margen_inferior { get; set; }
        public decimal dist_margen_izquierdo { get; set; }
        public decimal dist_margen_derecho { get; set; }

        public bool? liq_fin_integrar { get; set; }
        public bool? liq_pat_integrar { get; set; }
        public short liq_tam_pagina { get; set; }
        public short liq_tam_letra { get; set; }
        public bool liq_apaisado { get; set; }
        public bool liq_membrete { get; set; }
        public decimal liq_margen_superior { get; set; }
        public decimal liq_margen_inferior { get; set; }
        public decimal liq_margen_izquierdo { get; set; }
        public decimal liq_margen_derecho { get; set; }

        public bool? avi_man_integrar { get; set; }
        public short avi_man_cuerpos { get; set; }
        public short avi_man_tam_pagina { get; set; }
        public decimal avi_man_margen_superior { get; set; }
        public decimal avi_man_margen_inferior { get; set; }
        public decimal avi_man_margen_izquierdo { get; set; }
        public decimal avi_man_margen_derecho { get; set; }

        /// <summary>
        /// avi_int has extra codes for type, height, placement and report besides its body count.
        /// </summary>
        public bool? avi_int_integrar { get; set; }
        public short avi_int_tipo { get; set; }
        public short avi_int_cuerpos { get; set; }
        public short avi_int_altura { get; set; }
        public short avi_int_ubicacion { get; set; }
        public short avi_int_reporte { get; set; }
        public decimal avi_int_margen_superior { get; set; }
        public decimal avi_int_margen_inferior { get; set; }
        public decimal avi_int_margen_izquierdo { get; set; }
        public decimal avi_int_margen_derecho { get; set; }

        public bool? rec_man_integrar { get; set; }
        public short rec_man_cuerpos { get; set; }
        public short rec_man_tam_pagina { get; set; }
        public decimal rec_man_margen_superior { get; set; }
        public decimal rec_man_margen_inferior { get; set; }
        public decimal rec_man_margen_izquierdo { get; set; }
        public decimal rec_man_margen_derecho { get; set; }

        public bool usar_pago_facil { get; set; }
        /// <summary>
        /// codigo_pago_facil is an int and reads 0 when it is not set.
        /// </summary>
        public int codigo_pago_facil { get; set; }
    }
}
