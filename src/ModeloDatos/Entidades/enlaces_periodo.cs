using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ModeloDatos.Tipos;
using Newtonsoft.Json;

namespace ModeloDatos
{
    public class enlaces_periodo
    {
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int consorcio { get; set; }
        [Key, Column(Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string periodo { get; set; }
        public string Data { get; set; }

        // Note kept as JSON in Data.
        [NotMapped]
        public NotaTemporal ExtraData
        {
            get { return string.IsNullOrWhiteSpace(Data) ? null : JsonConvert.DeserializeObject<NotaTemporal>(Data); }
            set { Data = value == null ? null : JsonConvert.SerializeObject(value); }
        }
    }
}
