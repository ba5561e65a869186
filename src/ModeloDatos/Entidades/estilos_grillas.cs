/*
 * Entity Framework row holding one grid style per administración. It covers page fit and page
 * size, border visibility, width and color, and body, header and alternate fill and font colors.
 * It also holds the font names, italic and bold flags, and font sizes for body and header.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class estilos_grillas
    {
        /// <summary>
        /// id_administracion alone is the key and the caller sets it, so each administración has at
        /// most one grid style row.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id_administracion { get; set; }
        public bool ajustar_en_pagina { get; set; }
        public bool alternar_colores { get; set; }
        public int alto_pagina { get; set; }
        public int ancho_pagina { get; set; }
        /// <summary>
        /// Border width is a short, stored apart from the mostrar_borde flag and the color_borde
        /// string.
        /// </summary>
        public short ancho_borde { get; set; }
        public bool mostrar_borde { get; set; }
        public string color_borde { get; set; }
        public string color_fondo { get; set; }
        public string color_fondo_alternativo { get; set; }
        public string color_fondo_encabezado { get; set; }
        public string color_fuente { get; set; }
        public string color_fuente_alternativo { get; set; }
        public string color_fuente_encabezado { get; set; }
        public string fuente { get; set; }
        public string fuente_encabezado { get; set; }
        public bool italica { get; set; }
        public bool negrita { get; set; }
        public bool encabezado_italica { get; set; }
        public bool encabezado_negrita { get; set; }
        public short tamanio_fuente { get; set; }
        public short tamanio_fuente_encabezado { get; set; }
    }
}
