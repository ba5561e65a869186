/*
 * Describes a stored file by name, extension and description, linked to another record through a
 * relation type, an optional relation id and an optional line, with its date and user id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class archivos
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public short tipo_relacion { get; set; }
        public int? id_relacion { get; set; }
        public short? linea_relacion { get; set; }
        public string nombre { get; set; }
        public string extension { get; set; }
        public string descripcion { get; set; }
        public DateTime fecha { get; set; }
        public int id_usuario { get; set; }
    }
}
