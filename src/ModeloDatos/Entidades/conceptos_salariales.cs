/*
 * A salary concept: a base amount, an optional formula reached through id_formula, flags for what
 * it takes part in, and links to its convention, formula and origin. ValoresVariables.ObtenerValor
 * reads monto_base, formulas, aplican_deducciones, nombre and the internal Esquema to compute the
 * concept's value, and it loads formulas from that schema when the navigation is null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class conceptos_salariales
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        /// <summary>
        /// Formulas refer to a concept as {concepto_nombre} with spaces removed, so a name such as
        /// "Bono Anual" is matched by {concepto_BonoAnual}.
        /// </summary>
        public string nombre { get; set; }
        public int origen { get; set; }
        public short tipo { get; set; }
        public short caracter { get; set; }
        /// <summary>
        /// Used as {monto_base} in the formula, and as the whole value when the formula is missing
        /// or blank.
        /// </summary>
        public decimal monto_base { get; set; }
        public int id_formula { get; set; }
        public int id_convenio { get; set; }
        public short uso { get; set; }
        public int id_administracion { get; set; }
        public int id_consorcio { get; set; }
        public int id_proveedor { get; set; }
        public bool activo { get; set; }
        /// <summary>
        /// When true, the concept is counted in {suma_conceptos_remunerativos} for the other
        /// concepts' formulas.
        /// </summary>
        public bool aplican_deducciones { get; set; }
        public bool aplica_horas_extra { get; set; }
        public bool aplica_sac { get; set; }
        public bool aplica_vacaciones { get; set; }
        public bool multiple { get; set; }
        public bool sueldo_basico { get; set; }
        public bool descuento_por_licencia { get; set; }
        public string Data { get; set; }

        // The schema it was read from (set on load); not a column and not serialized.
        internal string Esquema { get; set; }

        [ForeignKey("id_convenio")]
        public virtual convenios convenios { get; set; }
        [ForeignKey("id_formula")]
        public virtual formulas formulas { get; set; }
        [ForeignKey("origen")]
        public virtual origenes origenes { get; set; }

        /// <summary>
        /// Copies each mapped column given; Esquema and the three navigation properties stay null,
        /// so a concept built here is valued by its monto_base unless formulas is assigned.
        /// </summary>
        public static conceptos_salariales Createconceptos_salariales(int id, string nombre, int origen, short tipo, short caracter, decimal monto_base, int id_formula, int id_convenio, short uso, int id_administracion, int id_consorcio, int id_proveedor, bool activo, bool aplican_deducciones, bool aplica_horas_extra, bool aplica_sac, bool aplica_vacaciones, bool multiple, bool sueldo_basico, bool descuento_por_licencia, string Data)
        {
            return new conceptos_salariales
            {
                id = id,
                nombre = nombre,
                origen = origen,
                tipo = tipo,
                caracter = caracter,
                monto_base = monto_base,
                id_formula = id_formula,
                id_convenio = id_convenio,
                uso = uso,
                id_administracion = id_administracion,
                id_consorcio = id_consorcio,
                id_proveedor = id_proveedor,
                activo = activo,
                aplican_deducciones = aplican_deducciones,
                aplica_horas_extra = aplica_horas_extra,
                aplica_sac = aplica_sac,
                aplica_vacaciones = aplica_vacaciones,
                multiple = multiple,
                sueldo_basico = sueldo_basico,
                descuento_por_licencia = descuento_por_licencia,
                Data = Data
            };
        }
    }
}
