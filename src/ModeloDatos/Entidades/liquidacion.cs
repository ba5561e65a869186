/*
 * Entity Framework row for a settlement of a proveedor under a relación in a consorcio, holding
 * hours, totals, a JSON Data column and detail lines. ExtraData wraps Data through DatosJson, and
 * two unmapped amounts live only in memory. Copiar builds an unsaved copy with fresh detail lines,
 * ready to be added to a context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ModeloDatos.Util;

namespace ModeloDatos
{
    public class liquidacion
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public string nombre { get; set; }
        public string periodo { get; set; }
        public DateTime fecha { get; set; }
        public int id_usuario_carga { get; set; }
        public int id_administracion { get; set; }
        public int id_consorcio { get; set; }
        public int id_proveedor { get; set; }
        public int id_relacion { get; set; }
        public decimal horas_extra { get; set; }
        public decimal horas_extra_50 { get; set; }
        public decimal horas_normales { get; set; }
        public decimal porcentaje_descuentos { get; set; }
        public decimal total_bruto { get; set; }
        public decimal total_descuentos { get; set; }
        public decimal total_neto { get; set; }
        public bool comprobantes_generados { get; set; }
        public string Data { get; set; }

        /// <summary>
        /// These two unmapped amounts are never stored, so they hold only what code sets on the
        /// loaded object and start at zero.
        /// </summary>
        [NotMapped]
        public decimal HaberesSujetoRetencion { get; set; }
        [NotMapped]
        public decimal HaberesNoSujetoRetencion { get; set; }

        // Extra settlement data kept as JSON in Data.
        [NotMapped]
        public ExtraDataLiquidacion ExtraData
        {
            // Data is a string, so edits to a returned object take effect only when that object is
            // assigned back through the setter.
            get { return DatosJson.Leer<ExtraDataLiquidacion>(Data); }
            set { Data = DatosJson.Escribir(value); }
        }

        public virtual ICollection<liquidacion_detalle> liquidacion_detalle { get; set; } = new HashSet<liquidacion_detalle>();

        // New unsaved settlement with this one's values and detail lines, under another name and period.
        public liquidacion Copiar(string nombre, string periodo)
        {
            // id stays zero so the database gives the copy a new identity; comprobantes_generados
            // is forced to false and fecha to today, while Data carries the same JSON string.
            var copia = new liquidacion
            {
                nombre = nombre,
                periodo = periodo,
                fecha = DateTime.Today,
                id_usuario_carga = id_usuario_carga,
                id_administracion = id_administracion,
                id_consorcio = id_consorcio,
                id_proveedor = id_proveedor,
                id_relacion = id_relacion,
                horas_extra = horas_extra,
                horas_extra_50 = horas_extra_50,
                horas_normales = horas_normales,
                porcentaje_descuentos = porcentaje_descuentos,
                total_bruto = total_bruto,
                total_descuentos = total_descuentos,
                total_neto = total_neto,
                comprobantes_generados = false,
                Data = Data
            };
            // Each line is rebuilt rather than moved, so the source keeps its own lines.
            // id_liquidacion stays zero, and the liquidacion navigation ties each new line to the
            // copy.
            foreach (var d in liquidacion_detalle)
            {
                copia.liquidacion_detalle.Add(new liquidacion_detalle
                {
                    linea = d.linea,
                    id_concepto = d.id_concepto,
                    nombre_concepto = d.nombre_concepto,
                    monto_bruto = d.monto_bruto,
                    monto_neto = d.monto_neto,
                    porcentaje_descuento = d.porcentaje_descuento,
                    total_descuento = d.total_descuento,
                    liquidacion = copia
                });
            }
            // HaberesSujetoRetencion and HaberesNoSujetoRetencion are not carried over, so they
            // are zero in the copy.
            return copia;
        }
    }
}
