/*
 * Lists the active employment relations of an administration, either for one consortium or for all
 * of them when -1 is passed. Each relation is joined with its consortium, employee, category,
 * agreement and health-insurance data for the AFIP payroll book.
 */
using System.Collections.Generic;
using System.Linq;
using ModeloDatos;

namespace ServicioDatos.Azure
{
    public partial class Service
    {
        /// <summary>
        /// Relaciones laborales activas de la administración (de un consorcio, o de todos con -1) con los datos del libro de sueldos de AFIP:
        /// empleador (CUIT), empleado (CUIL), ingreso, categoría, convenio y obra social (código AFIP).
        /// </summary>
        public IList<Tipos.TRelacionLibroAfip> CargarRelacionesAfip(string schema, int idAdministracion, int idConsorcio)
        {
            using (var d = Modelo.ObtenerContexto(schema))
            {
                // Every join is a left join, so a relation with a missing consortium, employee,
                // category, agreement or health insurance is still listed. Missing text fields
                // come out empty, and the employee name falls back to the relation's own nombre.
                // Rows are sorted by consortium and then by employee name.
                return (from r in d.relaciones
                        where r.id_administracion == idAdministracion && r.activa && (idConsorcio == -1 || r.id_consorcio == idConsorcio)
                        join c in d.consorcios on r.id_consorcio equals c.CD_CONSORCIO into cs
                        from c in cs.DefaultIfEmpty()
                        join p in d.proveed on r.id_empleado equals p.CD_PROVEEDOR into ps
                        from p in ps.DefaultIfEmpty()
                        join cat in d.categoria on r.id_categoria equals cat.id into cats
                        from cat in cats.DefaultIfEmpty()
                        join conv in d.convenios on r.id_convenio equals conv.id into convs
                        from conv in convs.DefaultIfEmpty()
                        join os in d.obras_sociales on r.id_obra_social equals os.id into oss
                        from os in oss.DefaultIfEmpty()
                        orderby r.id_consorcio, p.DS_PROVEED_NOMBRE
                        select new Tipos.TRelacionLibroAfip
                        {
                            IdRelacion = r.id,
                            IdConsorcio = r.id_consorcio,
                            NombreConsorcio = c != null ? c.DS_CONSORCIO_NOMBRE : "",
                            CuitConsorcio = c != null ? c.DS_CONSORCIO_CUIT : "",
                            IdEmpleado = r.id_empleado,
                            NombreEmpleado = p != null ? p.DS_PROVEED_NOMBRE : r.nombre,
                            Cuil = p != null ? p.DS_PROVEED_CUIT : "",
                            FechaIngreso = r.fecha_ingreso_columna,
                            Categoria = cat != null ? cat.nombre : "",
                            Convenio = conv != null ? conv.numero : "",
                            ObraSocial = os != null ? os.nombre : "",
                            CodigoObraSocialAfip = os != null ? os.id_afip : null,
                            Cuenta = r.cuenta
                        }).ToList();
            }
        }
    }
}
