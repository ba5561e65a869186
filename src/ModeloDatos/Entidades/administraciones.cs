/*
 * Maps an administration's record: its identity and contact data plus letterhead layout settings,
 * namely image size and alignment, three text blocks each with its own alignment, font and size,
 * and three column widths. The Createadministraciones factory builds an instance from a chosen
 * subset of those values.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class administraciones
    {
        /// <summary>
        /// The key is not generated by the database, so the caller must set id before inserting,
        /// and a repeated id clashes with the existing row.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id { get; set; }
        public string nombre { get; set; }
        public string nombreDb { get; set; }
        public string razonSocial { get; set; }
        public string nroRegistro { get; set; }
        public string nroCuit { get; set; }
        public string direccion { get; set; }
        public string url { get; set; }
        public string mail { get; set; }
        public string horarios { get; set; }
        public string telefonos { get; set; }
        public string repServer { get; set; }
        public bool activa { get; set; }
        public short alineacion_imagen { get; set; }
        public short alineacion_texto_membrete_superior { get; set; }
        public short alineacion_texto_membrete_medio { get; set; }
        public short alineacion_texto_membrete_inferior { get; set; }
        public int alto_imagen { get; set; }
        public int anho_imagen { get; set; }
        public bool mostrar_imagen_membrete { get; set; }
        public string texto_membrete_superior { get; set; }
        public string texto_membrete_medio { get; set; }
        public string texto_membrete_inferior { get; set; }
        public decimal ancho_columna_izquierda { get; set; }
        public decimal ancho_columna_centro { get; set; }
        public decimal ancho_columna_derecha { get; set; }
        public int tamanio_fuente_texto_superior { get; set; }
        public int tamanio_fuente_texto_medio { get; set; }
        public int tamanio_fuente_texto_inferior { get; set; }
        public string fuente_texto_superior { get; set; }
        public string fuente_texto_medio { get; set; }
        public string fuente_texto_inferior { get; set; }
        /// <summary>
        /// Kept as a column separate from id; nothing in this class keeps the two values equal.
        /// </summary>
        public int ID_ADMINISTRACION { get; set; }
        public short administracion_especifico { get; set; }

        /// <summary>
        /// Sets only the id, name, column widths and the three font names and sizes; every other
        /// member keeps its default, so activa and mostrar_imagen_membrete start false, the
        /// alignments and image size start at 0, and texts such as razonSocial or
        /// texto_membrete_superior start null.
        /// </summary>
        public static administraciones Createadministraciones(int id, string nombre, decimal ancho_columna_izquierda, decimal ancho_columna_centro, decimal ancho_columna_derecha, int tamanio_fuente_texto_superior, int tamanio_fuente_texto_medio, int tamanio_fuente_texto_inferior, string fuente_texto_superior, string fuente_texto_medio, string fuente_texto_inferior)
        {
            return new administraciones
            {
                id = id,
                nombre = nombre,
                ancho_columna_izquierda = ancho_columna_izquierda,
                ancho_columna_centro = ancho_columna_centro,
                ancho_columna_derecha = ancho_columna_derecha,
                tamanio_fuente_texto_superior = tamanio_fuente_texto_superior,
                tamanio_fuente_texto_medio = tamanio_fuente_texto_medio,
                tamanio_fuente_texto_inferior = tamanio_fuente_texto_inferior,
                fuente_texto_superior = fuente_texto_superior,
                fuente_texto_medio = fuente_texto_medio,
                fuente_texto_inferior = fuente_texto_inferior
            };
        }
    }
}
