/*
 * Builds, for one consorcio, a table of its distributed billing concepts and a grid of percentages
 * with one row per unit. All the data comes from one context inside Task.Run. Concepts, groups,
 * units and stored percentages are each loaded once and then matched in memory. The order of the
 * concept list sets both the rows of conceptos_rc and the order of the concepto_<id> columns in
 * every unit row.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ModeloDatos;

namespace ServicioDatos.Azure
{
    public partial class Service
    {
        /// <summary>
        /// Porcentajes de los conceptos distribuidos (modalidad 0) del consorcio, en dos tablas:
        /// "conceptos_rc" (id, codigo, nombre, idgrupo, nombre_grupo) y "liquida_grupos_rc", una fila por unidad con
        /// id_unidad, unidad y concepto_&lt;id&gt; = porcentaje (el formato que recibe GuardarPorcentajesConceptosNuevo).
        /// </summary>
        public async Task<IDictionary<string, IList<IDictionary<string, object>>>> CargarPorcentajesConceptosConsorcio(string schema, int idConsorcio)
        {
            return await Task.Run(() =>
            {
                using (var context = Modelo.ObtenerContexto(schema))
                {
                    // Only modalidad 0 concepts are taken, and since anulado is compared with !=
                    // true, a null anulado counts as not annulled. Sorting by orden and then id
                    // keeps the column order stable when two concepts share an orden.
                    var conceptos = context.conceptosfacturacion.Where(c => c.idconsorcio == idConsorcio && c.modalidad == 0 && c.anulado != true)
                        .OrderBy(c => c.orden).ThenBy(c => c.id).ToList();
                    var grupos = context.liquida_grupos.Where(g => g.CD_CONSORCIO == idConsorcio).ToList();
                    var unidades = CargarUnidadesDeConsorcio(context, idConsorcio);
                    var porcentajes = context.liquida_grupo_unidades.Where(l => l.CD_CONSORCIO == idConsorcio).ToList();

                    IList<IDictionary<string, object>> tablaConceptos = conceptos.Select(c =>
                    {
                        // A concept whose idgrupo matches no group of the consorcio still gets a
                        // row, with an empty nombre_grupo.
                        var grupo = grupos.FirstOrDefault(g => g.id == c.idgrupo);
                        return (IDictionary<string, object>)new Dictionary<string, object>
                        {
                            { "id", c.id },
                            { "codigo", c.codigo },
                            { "nombre", c.nombre },
                            { "idgrupo", c.idgrupo },
                            { "nombre_grupo", grupo != null ? grupo.DS_LIQUIDA_GRUPO : "" }
                        };
                    }).ToList();

                    IList<IDictionary<string, object>> tablaPorcentajes = new List<IDictionary<string, object>>();
                    foreach (var unidad in unidades)
                    {
                        // The unit label joins number, floor, letter and name; for example
                        // NO_UNIDAD 3, DS_PISO "2" and DS_LETRA "B" give "3-2B, " followed by the
                        // name.
                        var fila = new Dictionary<string, object>
                        {
                            { "id_unidad", unidad.ID_UNIDAD },
                            { "unidad", string.Format("{0}-{1}{2}, {3}", unidad.NO_UNIDAD, unidad.DS_PISO, unidad.DS_LETRA, unidad.DS_LIQUIDACION_NOMBRE) }
                        };
                        foreach (var concepto in conceptos)
                        {
                            // Each cell is a linear search over the consorcio's stored
                            // percentages, so the work grows with units × concepts × rows.
                            var porcentaje = porcentajes.FirstOrDefault(p => p.ID_UNIDAD == unidad.ID_UNIDAD && p.ID_CONCEPTO == concepto.id);
                            // A unit with no stored percentage for a concept gets 0m, so every
                            // unit row carries one column for each concept.
                            fila["concepto_" + concepto.id] = porcentaje != null ? porcentaje.PC_GRUPO : 0m;
                        }
                        tablaPorcentajes.Add(fila);
                    }

                    return new Dictionary<string, IList<IDictionary<string, object>>>
                    {
                        { "conceptos_rc", tablaConceptos },
                        { "liquida_grupos_rc", tablaPorcentajes }
                    };
                }
            }).ConfigureAwait(false);
        }
    }
}
