/*
 * Entity Framework row per consorcio and periodo whose JSON Data column is read and written as
 * DataNotasPeriodo through the unmapped ExtraData.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ModeloDatos.Util;

namespace ModeloDatos
{
    public class notas_periodo
    {
        [Key, Column(Order = 0)]
        public int consorcio { get; set; }
        [Key, Column(Order = 1)]
        public string periodo { get; set; }
        public string Data { get; set; }

        [NotMapped]
        public DataNotasPeriodo ExtraData
        {
            // Data is a string, so edits to a read object reach it only when that object is
            // assigned back.
            get { return DatosJson.Leer<DataNotasPeriodo>(Data); }
            set { Data = DatosJson.Escribir(value); }
        }
    }
}
