using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using Tipos.Reclamos;
using Tipos.Tipos;

namespace ModeloDatos.Tipos
{
    public class Reclamo
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }
        public int IdConsorcio { get; set; }
        public string IdUnidad { get; set; }
        public int IdUsuario { get; set; }
        public DateTime Fecha { get; set; }
        public EstadoReclamo Estado { get; set; }
        public string Data { get; set; }

        [NotMapped]
        public DataReclamo ExtraData
        {
            get { return string.IsNullOrWhiteSpace(Data) ? null : JsonConvert.DeserializeObject<DataReclamo>(Data); }
            set { Data = value == null ? null : JsonConvert.SerializeObject(value); }
        }
    }
}
