using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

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

        [NotMapped]
        public DataSeguros ExtraData
        {
            get { return string.IsNullOrWhiteSpace(Data) ? null : JsonConvert.DeserializeObject<DataSeguros>(Data); }
            set { Data = value == null ? null : JsonConvert.SerializeObject(value); }
        }
    }
}
