/*
 * A consorcio keyed by a caller-assigned CD_CONSORCIO, holding its identity and address, interest
 * rates, payment and receipt options, report texts and form choices, and administrator details.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class consorcios
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int CD_CONSORCIO { get; set; }
        public string DS_CONSORCIO_NOMBRE { get; set; }
        public string DS_CONSORCIO_ABREV { get; set; }
        public string DS_CONSORCIO_DESCRIPCION { get; set; }
        public string DS_CONSORCIO_ADMINISTRACION { get; set; }
        public int idAdministracion { get; set; }
        public string DS_CONSORCIO_DIRECCION { get; set; }
        public string NO_CONSORCIO_CPOSTAL { get; set; }
        public int CD_CONSORCIO_LOCALIDAD { get; set; }
        public string DS_CONSORCIO_CUIT { get; set; }
        public string DS_CONSORCIO_SUTERH { get; set; }
        public decimal PC_INTERES { get; set; }
        public decimal PC_INTERES_2 { get; set; }
        public decimal? PC_INTERES_UNI_MORA { get; set; }
        public bool LG_INDICA_MEDIO_PAGO_ELECTRONICO { get; set; }
        public bool LG_GRAN_CONTRIB { get; set; }
        public bool LG_ADMINISTRACION { get; set; }
        public short? QT_UNIDAD { get; set; }
        public string DS_LIQUIDA_PIE1 { get; set; }
        public string DS_LIQUIDA_PIE2 { get; set; }
        public string DS_AVISO_TITULO { get; set; }
        public string DS_AVISO_SUBTITULO { get; set; }
        public string DS_AVISO_PIE { get; set; }
        public string DS_RPT_LIQUIDA1 { get; set; }
        public string DS_RPT_LIQUIDA2 { get; set; }
        public bool LG_RECIBO_PROVISORIO { get; set; }
        public bool LG_SIC { get; set; }
        public short NO_VENCE { get; set; }
        public bool LG_SEPARA_PERIODO { get; set; }
        public string CD_VALOR_COBRANZA { get; set; }
        public short ID_FORMULARIO_LIQUIDA { get; set; }
        public short ID_FORMULARIO_DISTRIB { get; set; }
        public short ID_FORMULARIO_REC_PROV { get; set; }
        public short ID_FORMULARIO_AVISO_VCTO { get; set; }
        public string DS_ADMIN_NOMBRE { get; set; }
        public string DS_ADMIN_DIRECCION { get; set; }
        public string NO_ADMIN_TELEFONO { get; set; }
        public bool activo { get; set; }
        public bool empleador { get; set; }
        public string matricula { get; set; }
        public string observaciones { get; set; }
        public short categoria { get; set; }
        public int id_administrador { get; set; }
        public string encabezado_liquidacion { get; set; }
        public string encabezado_distribucion { get; set; }
        public bool liquida_periodo_adelantado { get; set; }
        /// <summary>
        /// ID_CONSORCIO is stored on its own, and this class does not keep it equal to
        /// CD_CONSORCIO.
        /// </summary>
        public int ID_CONSORCIO { get; set; }

        /// <summary>
        /// An unmapped, read-only alias of idAdministracion under the name that administraciones
        /// uses as a stored column; here it cannot be set.
        /// </summary>
        [NotMapped]
        public int ID_ADMINISTRACION { get { return idAdministracion; } }

        /// <summary>
        /// ForeignKey on a collection names the column on usuario_titular that points back to
        /// CD_CONSORCIO; the set starts empty, not null.
        /// </summary>
        [ForeignKey("id_consorcio")]
        public virtual ICollection<usuario_titular> usuario_titular { get; set; } = new HashSet<usuario_titular>();
    }
}
