/*
 * Entity Framework row for a named salary scale with Activa and Vigente flags; its amounts sit as
 * JSON in Data and are exposed, unmapped, as ExtraDataEscalasSalariales.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ModeloDatos.Util;

namespace ModeloDatos
{
    public class escalas_salariales
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string Nombre { get; set; }
        public bool Activa { get; set; }
        public bool Vigente { get; set; }
        public string Data { get; set; }

        // Scale amounts kept as JSON in Data.
        [NotMapped]
        public ExtraDataEscalasSalariales ExtraData
        {
            // Data is a string, so edits to a returned object are kept only when that object is
            // assigned back through the setter.
            get { return DatosJson.Leer<ExtraDataEscalasSalariales>(Data); }
            set { Data = DatosJson.Escribir(value); }
        }
    }
}
