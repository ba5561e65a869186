/*
 * Reads and saves settlement groups per consortium and builds the lines used to generate expense
 * charges. CargarGrupos and CargarLiquidaGrupoPeriodos are filtered reads. GuardarGrupo validates
 * a group, renumbers the NO_ORDEN of the other groups around the target slot, clears principal on
 * the others when the saved group is principal, and saves. Rule failures come back as a
 * single-item list whose id is -1. CalcularExpensasParaGeneracion joins each consortium's open
 * period, active expense concepts, groups and settled amounts into one line per concept.
 */
using ModeloDatos;
using ModeloDatos.Tipos;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {

        #region "Grupos Liquidación"
        /// <summary>
        /// Returns the consortium's groups sorted by NO_ORDEN. ToList runs the query before the
        /// context is disposed, so the caller gets loaded entities.
        /// </summary>
        public IList<liquida_grupos> CargarGrupos(string schema, int idConsorcio)
        {
            using (var _Db = Modelo.ObtenerContexto(schema))
            {
                return (from g in _Db.liquida_grupos
                        where g.CD_CONSORCIO == idConsorcio
                        orderby g.NO_ORDEN
                        select g).ToList();
            }

        }

        /// <summary>
        /// Saves a new group (id -1) or updates an existing one and returns the consortium's full,
        /// renumbered group list. A null return means an exception was logged.
        /// </summary>
        public IList<liquida_grupos> GuardarGrupo(string schema, liquida_grupos grupo)
        {

            var contexto = Modelo.ObtenerContexto(schema);
            try
            {

                // These entities are tracked by the context, so the principal and NO_ORDEN changes
                // made to them below are written by SaveChanges.
                var _Grupos = (from g in contexto.liquida_grupos
                               where g.CD_CONSORCIO == grupo.CD_CONSORCIO
                               orderby g.NO_ORDEN
                               select g).ToList();

                var sonuevo = grupo.id == -1;
                // With 3 stored groups, a missing, negative or too large position becomes 3 for a
                // new group, which appends it. For an existing group it becomes 2, its last slot,
                // because the list already contains that group.
                if (grupo.NO_ORDEN == null || grupo.NO_ORDEN > _Grupos.Count - 1 || grupo.NO_ORDEN < 0) grupo.NO_ORDEN = sonuevo ? _Grupos.Count : _Grupos.Count - 1;
                var _PosicionDestino = grupo.NO_ORDEN ?? _Grupos.Count;
                // This default only matters for updates. For a new group, sonuevo alone forces the
                // renumbering.
                var _PosicionAnterior = _Grupos.Count - 1;
                // If no stored group is principal, the saved one becomes principal. A principal
                // group is never saved as annulled.
                if (!_Grupos.Any(g => g.principal.GetValueOrDefault())) grupo.principal = true;
                if (grupo.principal.GetValueOrDefault()) grupo.LG_ANULADO = false;
                if (sonuevo)
                {
                    //AGREGAR
                    if (_Grupos.Any(g => g.CD_LIQUIDA_GRUPO == grupo.CD_LIQUIDA_GRUPO)) return new List<liquida_grupos>() { new liquida_grupos() { id = -1, DS_LIQUIDA_GRUPO = "Ya existe un grupo con el mismo código para el consorcio seleccionado." } };
                    // Adding and re-sorting places the new group near its target slot. A tie with
                    // an existing NO_ORDEN does no harm, because the reorder loop skips the saved
                    // group and numbers the others around it.
                    _Grupos.Add(grupo);
                    _Grupos = _Grupos.OrderBy(g => g.NO_ORDEN).ToList();
                }
                else
                {
                    //MODIFICAR
                    _PosicionAnterior = _Grupos.FirstOrDefault(g => g.id == grupo.id).NO_ORDEN ?? _Grupos.Count - 1;
                    // Compares with the stored entity, so the three checks below run only when an
                    // active group is being switched to annulled.
                    if (grupo.LG_ANULADO && !_Grupos.FirstOrDefault(g => g.id == grupo.id).LG_ANULADO)
                    {
                        //ESTAN DESACTIVANDO UN GRUPO
                        //VALIDAR QUE NO TENGA CONCEPTOS ACTIVOS QUE PERTENEZCAN AL GRUPO
                        //VALIDAR QUE TENGA SALDO CERRADO EN CERO EN EL PERIODO ANTERIOR
                        //VALIDAR QUE NO TENGA MOVIMIENTOS EN EL PERIODO
                        if (contexto.conceptosfacturacion.Any(c => c.idgrupo == grupo.id && c.anulado != true)) return new List<liquida_grupos>() { new liquida_grupos() { id = -1, DS_LIQUIDA_GRUPO = "No se puede desactivar un grupo que contiene conceptos activos." } };
                        var _PeriodoActual = ObtenerPeriodoActualConsorcio(schema, grupo.CD_CONSORCIO);
                        // The period string is split on "-" into a year part and a month part.
                        var _Anio = Convert.ToInt32(_PeriodoActual.periodo.Split('-')[0]);
                        var _Mes = Convert.ToInt32(_PeriodoActual.periodo.Split('-')[1]);
                        // A current month 01 rolls back to month 12 of the previous year.
                        _Mes--;
                        if (_Mes < 1)
                        {
                            _Mes = 12;
                            _Anio--;
                        }
                        // {1:00} pads the month to two digits, keeping the same shape as the split
                        // period string.
                        var _PeriodoAnterior = string.Format("{0}-{1:00}", _Anio, _Mes);
                        var _Saldos = contexto.saldos_grupos.FirstOrDefault(s => s.idConsorcio == grupo.CD_CONSORCIO && s.idGrupo == grupo.id && s.idPeriodo == _PeriodoAnterior);
                        // If there is no balance row for the previous period, the balance check
                        // passes.
                        if (_Saldos != null)
                        {
                            // The closing balance is the opening balance plus entries minus exits,
                            // with missing entries or exits counted as zero. For example, 100 + 20
                            // - 120 = 0 allows deactivation.
                            if (_Saldos.saldoInicio + (_Saldos.entradas ?? 0) - (_Saldos.salidas ?? 0) != 0)
                            {
                                return new List<liquida_grupos>() { new liquida_grupos() { id = -1, DS_LIQUIDA_GRUPO = "No se puede desactivar un grupo que tenía saldo distinto de cero al cierre del período anterior." } };
                            }
                        }
                        // The database filter keeps the consortium's non-annulled details of the
                        // current period that have tipoDoc of zero or more. The group match on
                        // each detail's concept runs in memory after ToList.
                        var _MovimientosConceptoEnPeriodo = contexto.movimientos_detalle.Where(m => m.idConsorcio == grupo.CD_CONSORCIO && m.idPeriodo == _PeriodoActual.periodo && ((m.anulado ?? false) == false) && m.movimientos.tipoDoc >= 0).ToList().Any(m => m.conceptosfacturacion.idgrupo == grupo.id);
                        if (_MovimientosConceptoEnPeriodo)
                        {
                            return new List<liquida_grupos>() { new liquida_grupos() { id = -1, DS_LIQUIDA_GRUPO = "No se puede desactivar un grupo que tiene movimientos en el período en curso." } };
                        }
                    }
                }
                // Next slot handed to the other groups. Moving a group from slot 2 to slot 0 among
                // 0, 1 and 2: the moved group is skipped, the first other group meets 0 ==
                // destination and takes 1, and the next takes 2. The moved group keeps 0 from its
                // own NO_ORDEN.
                var _DragDropPosFinal = 0;
                //Reordenar grupos
                foreach (var _Grupo in _Grupos)
                {
                    //IMPLEMENTACIÓN DE PRINCIPAL 

                    //SI EL GRUPO ES PRINCIPAL, OBTENGO EL ANTERIOR QUE ERA PRINCIPAL Y LO PONGO EN FALSO
                    if (grupo.principal.GetValueOrDefault() && _Grupo.id != grupo.id)
                    {
                        _Grupo.principal = false;
                    }

                    // The other groups are renumbered only when the group is new or its position
                    // changes. Otherwise their NO_ORDEN is left as stored.
                    if (sonuevo || _PosicionDestino != _PosicionAnterior)
                    {
                        if (_Grupo.id != grupo.id)
                        {
                            if (_DragDropPosFinal == _PosicionDestino) _DragDropPosFinal++;
                            _Grupo.NO_ORDEN = _DragDropPosFinal++;
                        }
                    }
                }


                //Actualizar
                //MODELO
                if (sonuevo)
                {
                    contexto.liquida_grupos.Add(grupo);
                }
                else
                {
                    var _Modificar = _Grupos.SingleOrDefault(g => g.id == grupo.id);
                    // Copies the incoming values onto the tracked entity held in _Grupos, so the
                    // returned list reflects the saved state.
                    contexto.Entry(_Modificar).CurrentValues.SetValues(grupo);
                }

                contexto.SaveChanges();
                return _Grupos;
            }
            catch (Exception e)
            {
                LogException(e);
                // Any failure, including a database error, is logged and returns null. Validation errors return
                // instead a single group with id -1 and the message in DS_LIQUIDA_GRUPO.
                return null;
            }
            finally
            {
                if (contexto != null) contexto.Dispose();
            }
        }
        #endregion
        /// <summary>
        /// Returns the settled rows of every concept for one consortium and one period.
        /// </summary>
        public IList<liquida_grupo_periodos> CargarLiquidaGrupoPeriodos(string schema, int idConsorcio, string idPeriodo)
        {
            using (var _Db = Modelo.ObtenerContexto(schema))
            {
                return (from l in _Db.liquida_grupo_periodos
                        where l.CD_CONSORCIO == idConsorcio && l.ID_PERIODO == idPeriodo
                        select l).ToList();
            }
        }

        /// <summary>
        /// Both due dates are parsed with the invariant culture and adjusted to UTC. If either one
        /// cannot be parsed, the method returns null before any consortium is read.
        /// </summary>
        public IList<LineaGeneracionExpensas> CalcularExpensasParaGeneracion(string schema, int idConsorcio, string vencimiento, string vencimiento2)
        {
            using (var _Db = Modelo.ObtenerContexto(schema))
            {
                var _Lista = new List<LineaGeneracionExpensas>();

                DateTime _Vencimiento, _Vencimiento2;
                if (!DateTime.TryParse(vencimiento, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out _Vencimiento) || !DateTime.TryParse(vencimiento2, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out _Vencimiento2)) return null;
                var _Consorcios = new List<ComboItem>();
                if (idConsorcio == -1)
                {
                    //TOTAL CONSORCIOS NO ADMINISTRADOS
                    _Consorcios = ObtenerConsorciosParaExpensas(schema, false, false).ToList();
                }
                else
                {
                    //ADMINISTRADO
                    var _Consorcio = _Db.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == idConsorcio);
                    _Consorcios.Add(new ComboItem() { ID = _Consorcio.CD_CONSORCIO, Nombre = string.Format("{0}-{1}", _Consorcio.CD_CONSORCIO, _Consorcio.DS_CONSORCIO_NOMBRE) });
                }
                //Verificación agregada el 13-03-2018 luego de descubrir conceptos que no estaban activos tomando parte de la generación de expensas
                var IdsConsorcios = _Consorcios.Select(c => c.ID);
                // Open periods and active expense concepts for all the selected consortia are
                // loaded in two queries. The per-consortium work below then runs in memory.
                var _Periodos = _Db.periodos.Where(p => p.enCurso && IdsConsorcios.Contains(p.idConsorcio)).ToList();
                var _Conceptos = _Db.conceptosfacturacion.Where(c => IdsConsorcios.Contains(c.idconsorcio) && c.modalidad == ModeloDatos.Tipos.Enumerados.ModalidadGasto.Expensas && c.anulado != true).ToList();
                foreach (var conso in _Consorcios)
                {
                    //Tomo periodo en curso
                    var _Periodo = _Periodos.FirstOrDefault(p => p.idConsorcio == conso.ID);
                    if (_Periodo == null || _Periodo.enCurso == false)
                    {
                        // When only one consortium is requested and it has no open period, the
                        // whole call returns null. With several consortia, that consortium is
                        // skipped.
                        if (_Consorcios.Count == 1) return null;
                        else continue;
                    }
                    // Concepts are taken in their orden sequence, which becomes the line order
                    // within the consortium.
                    var _Gastos = _Conceptos.Where(c => c.idconsorcio == conso.ID).OrderBy(c => c.orden).ToList();
                    //Para tomar los datos de la última generación
                    var partesPeriodo = _Periodo.periodo.Split('-');
                    var _Anio = Convert.ToInt32(partesPeriodo[0]);
                    var _Mes = Convert.ToInt32(partesPeriodo[1]);
                    // A current month 01 gives month 12 of the previous year as the period whose
                    // amounts fill MontoAnterior.
                    _Mes--;
                    if (_Mes == 0)
                    {
                        _Mes = 12;
                        _Anio--;
                    }
                    var _Grupos = _Db.liquida_grupos.Where(g => g.CD_CONSORCIO == conso.ID).ToList();
                    var _periodoviejo = _Anio.ToString() + "-" + _Mes.ToString("00");
                    // Rows settled in the previous period supply MontoAnterior. A concept with no
                    // row there gets 0.
                    var _Ultimos = _Db.liquida_grupo_periodos.Where(l => l.CD_CONSORCIO == conso.ID && l.ID_PERIODO == _periodoviejo).ToList();
                    var _Actuales = _Db.liquida_grupo_periodos.Where(l => l.CD_CONSORCIO == conso.ID && l.ID_PERIODO == _Periodo.periodo).ToList();
                    foreach (var concepto in _Gastos)
                    {
                        var _MontoAnterior = 0M;
                        var _Ultimo = _Ultimos.FirstOrDefault(l => l.id_concepto == concepto.id);

                        // The concept's group supplies NombreGrupo and is looked up by idgrupo in
                        // this consortium's groups.
                        var _G = _Grupos.FirstOrDefault(g => g.id == concepto.idgrupo);
                        if (_Ultimo != null)
                        {
                            _MontoAnterior = _Ultimo.VL_LIQUIDA ?? 0;
                        }
                        var _Actual = _Actuales.FirstOrDefault(l => l.id_concepto == concepto.id);
                        decimal _MontoActual = 0;
                        DateTime? _Emision = null;
                        DateTime _NuevoVto = _Vencimiento, _NuevoVto2 = _Vencimiento2;
                        if (_Actual != null)
                        {
                            // Only a current amount above zero replaces the defaults. That row's
                            // DT_VENCE and vencimiento2 are then read with .Value. Otherwise the
                            // line gets amount 0, no emission date and the requested due dates.
                            if (_Actual.VL_LIQUIDA > 0)
                            {
                                _MontoActual = _Actual.VL_LIQUIDA ?? 0;
                                _Emision = _Actual.DT_EMISION;
                                _NuevoVto = _Actual.DT_VENCE.Value;
                                _NuevoVto2 = _Actual.vencimiento2.Value;
                            }
                        }
                        _Lista.Add(new LineaGeneracionExpensas()
                        {
                            IdConsorcio = conso.ID,
                            IdGrupo = concepto.idgrupo,
                            IdConcepto = concepto.id,
                            NombreConsorcio = conso.Nombre,
                            NombreGrupo = _G.DS_LIQUIDA_GRUPO,
                            NombreConcepto = concepto.nombre,
                            IdPeriodo = _Periodo.periodo,
                            Vencimiento = _NuevoVto,
                            Vencimiento2 = _NuevoVto2,
                            MontoAnterior = _MontoAnterior,
                            Monto = _MontoActual,
                            Emision = _Emision
                        });
                    }
                }
                // OrderBy is stable, so within each consortium the lines keep the concepts' orden
                // sequence.
                return _Lista.OrderBy(r => r.IdConsorcio).ToList();
            }
        }
    }
}
