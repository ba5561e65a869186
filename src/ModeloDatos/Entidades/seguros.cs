/*
 * Entity Framework row with an identity id, coverage dates and an insured sum. Its Data text
 * column is exposed as the typed ExtraData through DatosJson.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ModeloDatos.Util;

namespace ModeloDatos
{
    public class seguros
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int consorcio { get; set; }
        public int tipo { get; set; }
        public DateTime cobertura_desde { get; set; }
        public DateTime cobertura_hasta { get; set; }
        public decimal suma_asegurada { get; set; }
        public string Data { get; set; }

        /// <summary>
        /// Not mapped, so only Data is stored. Assigning ExtraData rewrites Data through
        /// DatosJson.Escribir.
        /// </summary>
        [NotMapped]
        public DataSeguros ExtraData
        {
            get { return DatosJson.Leer<DataSeguros>(Data); }
            set { Data = DatosJson.Escribir(value); }
        }
    }
}
