/*
 * Entity Framework row keyed by the code-supplied text ID_UNIDAD, holding text codes, nullable
 * flags and a decimal share under CD_CONSORCIO. Unmapped helpers derive display text and a typed
 * view of the Data JSON column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ModeloDatos.Util;

namespace ModeloDatos
{
    public class unidades
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string ID_UNIDAD { get; set; }
        public int CD_CONSORCIO { get; set; }
        public string NO_UNIDAD { get; set; }
        public string DS_PISO { get; set; }
        public string DS_LETRA { get; set; }
        public string DS_LIQUIDACION_NOMBRE { get; set; }
        public string DS_CAMPO_1 { get; set; }
        public string CD_UNIDAD_TIPO { get; set; }
        public string CD_UNIDAD_ESTADO { get; set; }
        public string CD_UNIDAD_USO { get; set; }
        public bool? LG_CONSEJO { get; set; }
        public bool? LG_CORREO_EXP { get; set; }
        public bool? LG_CORREO_NOT { get; set; }
        public string DS_PROPIETARIO_MAIL { get; set; }
        public string DS_CORREO { get; set; }
        public decimal? PC_DOMINIO { get; set; }
        /// <summary>
        /// Read-only alias of ID_UNIDAD. It is not mapped, so it cannot be used inside a query that
        /// Entity Framework translates to SQL.
        /// </summary>
        [NotMapped]
        public string id_unidad { get { return ID_UNIDAD; } }
        /// <summary>
        /// Joins NO_UNIDAD, a dash, DS_PISO, DS_LETRA, a comma and DS_LIQUIDACION_NOMBRE. For
        /// example, 5, 2, B and the name X give "5-2B, X". A null part adds nothing.
        /// </summary>
        [NotMapped]
        public string DS_UNIDAD { get { return NO_UNIDAD + "-" + DS_PISO + DS_LETRA + ", " + DS_LIQUIDACION_NOMBRE; } }
        [NotMapped]
        public string DS_UNIDAD_NOMBRE { get { return DS_LIQUIDACION_NOMBRE; } }
        public short QT_TITULARES { get; set; }
        public int? ID_USUARIO { get; set; }
        public string Data { get; set; }

        /// <summary>
        /// Not mapped, so only Data is stored. Assigning ExtraData rewrites Data through
        /// DatosJson.Escribir.
        /// </summary>
        [NotMapped]
        public ExtraDataUnidades ExtraData
        {
            get { return DatosJson.Leer<ExtraDataUnidades>(Data); }
            set { Data = DatosJson.Escribir(value); }
        }
    }
}
