/*
 * A billing concept of a consorcio, with code, name, group, calculation order and rounding.
 * ExtraData reads and writes the Data text as JSON through DatosJson; since only its setter writes
 * Data, changes to an object read from ExtraData reach Data only when that object is assigned
 * back.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ModeloDatos.Util;

namespace ModeloDatos
{
    public class conceptosfacturacion
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int idconsorcio { get; set; }
        public string codigo { get; set; }
        public string nombre { get; set; }
        public string descripcion { get; set; }
        public int idgrupo { get; set; }
        public short modalidad { get; set; }
        public int orden { get; set; }
        public int ordencalculo { get; set; }
        public int redondeo { get; set; }
        public bool? anulado { get; set; }
        public string Data { get; set; }

        // Extra concept data kept as JSON in Data.
        [NotMapped]
        public ExtraDataConceptosFacturacion ExtraData
        {
            get { return DatosJson.Leer<ExtraDataConceptosFacturacion>(Data); }
            set { Data = DatosJson.Escribir(value); }
        }
    }
}
