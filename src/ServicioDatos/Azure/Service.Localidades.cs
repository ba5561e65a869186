using ModeloDatos;
using ModeloDatos.Tipos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace ServicioDatos.Azure;

public partial class Service
{
    #region Localidades

    /// <summary>
    /// Carga los datos de una localidad.
    /// </summary>
    /// <param name="schema">
    /// Nombre de la base de datos con la que se trabaja.
    /// </param>
    /// <param name="idLocalidad">
    /// ID de la localidad.
    /// </param>
    /// <returns>
    /// Localidad cargada.
    /// </returns>
    public localidades CargarLocalidad(string schema, Int32 idLocalidad)
    {
        // Returns null when no locality has this ID. The entity is returned after the context is
        // disposed, so only its loaded scalar values are available.
        using (var db = Modelo.ObtenerContexto(schema))
        {
            return db.localidades.FirstOrDefault(l => l.CD_LOCALIDAD == idLocalidad);
        }
    }

    /// <summary>
    /// Obtiene la lista de localidades disponibles en base a pais y provincia.
    /// </summary>
    /// <param name="schema">
    /// Nombre de la base sobre la que se trabaja.
    /// </param>
    /// <param name="pais">
    /// ID de pais.
    /// </param>
    /// <param name="provincia">
    /// ID de provincia.
    /// </param>
    public IList<TLocalidad> LocalidadesListado(string schema, Int32 pais, Int32 provincia)
    {
        using (var db = Modelo.ObtenerContexto(schema))
        {
            // A provincia of -1 means all provinces. The province name is then looked up
            // separately for each locality, and nProv stays empty.
            // A province that does not exist gives no name.
            string nProv = provincia != -1 ? db.provincias.FirstOrDefault(p => p.CD_PAIS == pais && p.CD_PROVINCIA == provincia)?.DS_PROVINCIA : "";

            // Filtering on -1 inside the expression keeps it a single query translated to SQL,
            // with no branch outside the expression.
            IQueryable<localidades> loc = db.localidades
                .Where(loc1 => provincia != -1 ? loc1.CD_PROVINCIA == provincia : true)
                .OrderBy(loc1 => loc1.DS_LOCALIDAD);

            var l = loc
                .Select(loc1 => new TLocalidad
                {
                    CD_LOCALIDAD = loc1.CD_LOCALIDAD,
                    DS_LOCALIDAD = loc1.DS_LOCALIDAD,
                    DS_LOCALIDAD_ABREVIATURA = loc1.DS_LOCALIDAD_ABREVIATURA,
                    CD_PROVINCIA = loc1.CD_PROVINCIA,
                    NombreProvincia = provincia != -1
                        ? nProv
                        : db.provincias.FirstOrDefault(p => p.CD_PAIS == pais && p.CD_PROVINCIA == loc1.CD_PROVINCIA).DS_PROVINCIA
                });

            return l.ToList();
        }
    }

    /// <summary>
    /// Obtiene la lista de provincias del pais seleccionado en un combo.
    /// </summary>
    /// <param name="schema">
    /// Nombre de la base de datos con la que se trabaja.
    /// </param>
    /// <param name="idPais">
    /// ID del pais sobre el que se obtendran las provincias.
    /// </param>
    /// <returns>
    /// Lista de provincias del pais seleccionado en un combo.
    /// </returns>
    public IList<ComboItem> ProvinciasCombo(string schema, Int32 idPais)
    {
        using (var db = Modelo.ObtenerContexto(schema))
        {
            // Provinces are sorted by name for display in a combo. A country with no provinces
            // gives an empty list.
            return db.provincias
                    .Where(prov => prov.CD_PAIS == idPais)
                    .OrderBy(prov => prov.DS_PROVINCIA)
                    .Select(prov => new ComboItem() { ID = prov.CD_PROVINCIA, Nombre = prov.DS_PROVINCIA })
                    .ToList();
        }
    }

    #endregion
}
