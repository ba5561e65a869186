using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdministracionGlobalEntidades;
using ModeloDatos;
using ModeloDatos.Tipos;
using Newtonsoft.Json;

namespace ServicioDatos.Azure
{
    public partial class Service
    {
        /// <summary>
        /// Datos de quien hace la llamada. Ninguna parte del servicio recibe ni guarda permisos del usuario (las
        /// operaciones sólo reciben el esquema y sus parámetros), así que Claims queda en null y los listados no se filtran.
        /// </summary>
        private TransaccionDto ObtenerTransaccion()
        {
            return new TransaccionDto();
        }

        /// <summary>
        /// Listas de los combos de un documento, en JSON: nombre del combo -> filas (ID, Nombre, Activo).
        /// "Recs" (comprobantes de proveedores): Proveedores, Consorcios y Cuentas (los subrubros a los que se imputan,
        /// uno por código). Con mostrarTodos cada lista empieza con su ítem "[Todos]"/"[Todas]" de ID -1.
        /// </summary>
        private async Task<string> CombosCargarEnDocumento(string schema, string documento, bool mostrarTodos)
        {
            if (documento != "Recs")
                throw new ArgumentException("El documento no tiene combos: " + documento, nameof(documento));

            return await Task.Run(() =>
            {
                List<ComboItem> cuentas;
                using (var contexto = Modelo.ObtenerContexto(schema))
                {
                    cuentas = contexto.cuentas.OrderBy(c => c.CD_LIQUIDA_SUBRUBRO).ToList()
                        .GroupBy(c => c.CD_LIQUIDA_SUBRUBRO)
                        .Select(g => new ComboItem { ID = g.Key, Nombre = g.First().DS_LIQUIDA_SUBRUBRO, Activo = true })
                        .OrderBy(c => c.Nombre)
                        .ToList();
                }
                if (mostrarTodos)
                    cuentas.Insert(0, new ComboItem { ID = -1, Nombre = "[Todas]", Activo = true });

                var combos = new Dictionary<string, object>
                {
                    { "Proveedores", ProveedoresCombo(schema, mostrarTodos) },
                    { "Consorcios", ConsorciosCombos(schema, mostrarTodos, false) },
                    { "Cuentas", cuentas }
                };
                return JsonConvert.SerializeObject(combos);
            }).ConfigureAwait(false);
        }
    }
}
