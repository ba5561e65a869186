/*
 * Entity Framework row per consorcio and periodo whose Data column holds JSON; the unmapped
 * ExtraData property reads and writes that JSON as a NotaTemporal.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ModeloDatos.Tipos;
using ModeloDatos.Util;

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
            // Data is a string, so edits to a returned object reach Data only when that object is
            // assigned back through the setter.
            get { return DatosJson.Leer<NotaTemporal>(Data); }
            set { Data = DatosJson.Escribir(value); }
        }
    }
}
