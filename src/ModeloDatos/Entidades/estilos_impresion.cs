/*
 * Entity Framework row holding one print setup per administración under its caller-set id. It
 * stores orientation, page and font size codes, four decimal margins and a letterhead flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class estilos_impresion
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id_administracion { get; set; }
        public bool apaisado { get; set; }
        public short tamano_pagina { get; set; }
        public short tamano_letra { get; set; }
        public decimal margen_superior { get; set; }
        public decimal margen_inferior { get; set; }
        public decimal margen_derecho { get; set; }
        public decimal margen_izquierdo { get; set; }
        public bool usar_membrete { get; set; }
    }
}
