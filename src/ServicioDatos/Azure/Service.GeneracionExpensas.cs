/*
 * Creates, lists and reverts per-unit expense charges for a consortium's accounting period.
 * GenerarComprobantesExpensas walks the input lines and handles each open period. For each concept
 * it inserts or reuses a liquida_grupo_periodos row, marks the period as generated with its due
 * dates, and splits each positive amount into unidades_cbtes receipts by each unit's PC_GRUPO
 * percentage. RevertirExpensas undoes one concept in the period flagged enCurso. It deletes that
 * concept's unpaid receipts, zeroes its liquidation row, and either clears the period or restores
 * earlier due dates. Both write methods report failure through their return value instead of
 * throwing.
 */
using ModeloDatos;
using ModeloDatos.Tipos;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
namespace ServicioDatos.Azure;

public partial class Service
{
    #region Expensas

    /// <summary>
    /// Genera las expensas.
    /// </summary>
    /// <param name="schema">
    /// Nombre de la base de datos con la que se trabaja.
    /// </param>
    /// <param name="expensas">
    /// Expensas a generar.
    /// </param>
    /// <param name="idUsuario">
    /// ID del usuario que realiza la operación.
    /// </param>
    /// <returns>
    /// Lista de conceptos utilizados.
    /// </returns>
    public IList<ComboItem> GenerarComprobantesExpensas(string schema, IList<LineaGeneracionExpensas> expensas, Int32 idUsuario)
    {
        // Sets the invariant culture on the calling thread and never restores it, so it stays in
        // effect for later work on that thread.
        Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

        using (ModeloDatosContext db = Modelo.ObtenerContexto(schema))
        {
            // Every SaveChanges below runs inside this transaction and only becomes durable at
            // Commit. If an exception reaches the catch, the transaction is disposed uncommitted
            // and all writes of the call are rolled back.
            using (var tranzacion = db.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    List<ComboItem> conceptos = new List<ComboItem>();
                    // The -1 start value forces a load on the first line. State is reloaded only
                    // when IdConsorcio differs from the previous line, so lines must arrive
                    // grouped by consortium. The period is taken from the first line of each
                    // group, and a later line of that group with another IdPeriodo fails the check
                    // below and is skipped.
                    int idConsorcio = -1;
                    periodos periodo = new periodos();
                    bool periodoEditado = false;

                    // An unknown idUsuario leaves this null. Creating a receipt then throws, and
                    // the whole call returns null.
                    usuarios usuario = db.usuarios.FirstOrDefault(u => u.ID_USUARIO == idUsuario);

                    List<liquida_grupo_periodos> lineasActuales = new List<liquida_grupo_periodos>();

                    foreach (var linea in expensas)
                    {
                        if (linea.IdConsorcio != idConsorcio)
                        {
                            idConsorcio = linea.IdConsorcio;
                            periodo = db.periodos.FirstOrDefault(p => p.idConsorcio == idConsorcio && p.periodo == linea.IdPeriodo);
                            periodoEditado = false;
                            lineasActuales = db.liquida_grupo_periodos.Where(l => l.CD_CONSORCIO == idConsorcio && l.ID_PERIODO == linea.IdPeriodo).ToList();
                        }

                        // Lines with no matching period, or with a closed period, are skipped
                        // silently and do not appear in the returned list.
                        if (periodo != null && !periodo.cerrado && linea.IdPeriodo == periodo.periodo)
                        {
                            bool insertarNueva = true;
                            liquida_grupo_periodos lineaModificar;
                            if (lineasActuales.Count > 0)
                            {
                                // If the concept's row already has a positive VL_LIQUIDA, the line
                                // is skipped entirely: no list entry, no receipts. A row with zero
                                // or null amount, such as one left by RevertirExpensas, is reused
                                // and overwritten instead of inserting a duplicate.
                                lineaModificar = lineasActuales.FirstOrDefault(l => l.id_concepto == linea.IdConcepto);
                                if (lineaModificar != null)
                                {
                                    if (lineaModificar.VL_LIQUIDA > 0)
                                        continue;
                                    lineaModificar.CD_CONSORCIO = linea.IdConsorcio;
                                    lineaModificar.CD_LIQUIDA_GRUPO = linea.IdGrupo;
                                    lineaModificar.DT_EMISION = DateTime.Now;
                                    lineaModificar.DT_VENCE = linea.Vencimiento;
                                    lineaModificar.id_concepto = linea.IdConcepto;
                                    lineaModificar.ID_PERIODO = linea.IdPeriodo;
                                    lineaModificar.VL_LIQUIDA = linea.Monto;
                                    lineaModificar.vencimiento2 = linea.Vencimiento2;
                                    insertarNueva = false;
                                }
                            }

                            if (insertarNueva)
                            {
                                liquida_grupo_periodos nuevaLinea = new ModeloDatos.liquida_grupo_periodos();
                                nuevaLinea.CD_CONSORCIO = linea.IdConsorcio;
                                nuevaLinea.CD_LIQUIDA_GRUPO = linea.IdGrupo;
                                nuevaLinea.DT_EMISION = DateTime.Now;
                                nuevaLinea.DT_VENCE = linea.Vencimiento;
                                nuevaLinea.id_concepto = linea.IdConcepto;
                                nuevaLinea.ID_PERIODO = linea.IdPeriodo;
                                nuevaLinea.VL_LIQUIDA = linea.Monto;
                                nuevaLinea.vencimiento2 = linea.Vencimiento2;

                                db.liquida_grupo_periodos.Add(nuevaLinea);
                            }

                            // Activo tells the caller whether a new row was inserted (true) or a
                            // zeroed one was reused (false).
                            conceptos.Add(new ComboItem { ID = linea.IdConcepto, Activo = insertarNueva });

                            // Only the first processed line of each consortium sets the period's
                            // due dates. When that line has no Vencimiento, the date becomes today
                            // plus 10 days.
                            if (!periodoEditado)
                            {
                                periodo.expensaGenerada = true;
                                periodo.vencimiento = linea.Vencimiento.HasValue ? linea.Vencimiento.Value : DateTime.Today.AddDays(10);
                                periodo.vencimiento2 = linea.Vencimiento2;
                                periodoEditado = true;
                            }

                            db.SaveChanges();

                            // A zero amount still records the liquidation row but creates no
                            // receipts.
                            if (linea.Monto > 0)
                            {
                                // Distribution rows are filtered by consortium and concept only.
                                // If the concept row is missing, reading concepto.codigo throws
                                // once any unit has a positive percentage, and the call returns
                                // null.
                                List<liquida_grupo_unidades> lineasDist = db.liquida_grupo_unidades.Where(l => l.CD_CONSORCIO == idConsorcio && l.ID_CONCEPTO == linea.IdConcepto).ToList();
                                ModeloDatos.conceptosfacturacion concepto = db.conceptosfacturacion.FirstOrDefault(c => c.id == linea.IdConcepto);
                                foreach (var lineaDist in lineasDist)
                                {
                                    if (lineaDist.PC_GRUPO > 0)
                                    {
                                        // Each unit gets Monto / 100 * PC_GRUPO; for example,
                                        // Monto 5000 with PC_GRUPO 12 gives 600. VL_SALDO starts
                                        // equal to VL_TOTAL, and TP_INGRESO "A" marks the receipt.
                                        // RevertirExpensas relies on both to find untouched
                                        // generated receipts.
                                        var cbte = new ModeloDatos.unidades_cbtes()
                                        {
                                            CD_CBTE = "FC",
                                            CD_CBTE_CONCEPTO = concepto.codigo,
                                            CD_CONSORCIO = lineaDist.CD_CONSORCIO,
                                            CD_USUARIO_ALTA = usuario.CD_USUARIO,
                                            DS_CBTE_DETALLE = concepto.nombre,
                                            DT_ALTA = DateTime.Now,
                                            DT_EMISION = DateTime.Now,
                                            DT_VENCE = linea.Vencimiento,
                                            ID_CBTE_ORIGEN = -1,
                                            ID_PERIODO = periodo.periodo,
                                            ID_UNIDAD = lineaDist.ID_UNIDAD,
                                            idConcepto = lineaDist.ID_CONCEPTO,
                                            LG_ANULADO = false,
                                            VL_SALDO = (linea.Monto / 100) * lineaDist.PC_GRUPO,
                                            VL_TOTAL = (linea.Monto / 100) * lineaDist.PC_GRUPO,
                                            TP_INGRESO = "A"
                                        };

                                        db.unidades_cbtes.Add(cbte);
                                        db.SaveChanges();
                                    }
                                }
                            }
                        }
                    }

                    // Commits only after every line has been processed, so a failure on any line
                    // undoes all of them.
                    tranzacion.Commit();

                    return conceptos;
                }
                catch
                {
                    // Null signals failure. An empty list instead means no line was processed.
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// Obtiene las expensas generadas.
    /// </summary>
    /// <param name="schema">
    /// Nombre de la base de datos con la que se trabaja.
    /// </param>
    /// <param name="idConsorcio">
    /// ID del consorcio.
    /// </param>
    /// <param name="idConcepto">
    /// ID del concepto.
    /// </param>
    /// <param name="idPeriodo">
    /// ID del periodo.
    /// </param>
    /// <returns>
    /// Lista de resultados.
    /// </returns>
    public IList<LineaGeneracionExpensas> ObtenerExpensasGeneradas(string schema, int idConsorcio, Int32 idConcepto, string idPeriodo)
    {
        using (ModeloDatosContext db = Modelo.ObtenerContexto(schema))
        {
            // The keys are the parameter names passed to the database function. The period id is
            // passed as the string it arrives as.
            var par = new Dictionary<string, object>() { { "id_consorcio", idConsorcio }, { "id_concepto", idConcepto }, { "id_periodo", idPeriodo } };

            return Modelo.EjecutarFuncion<LineaGeneracionExpensas>(db, "obtener_expensas_generadas", par).ToList();
        }
    }

    /// <summary>
    /// Eliminar las expensas generadas.
    /// </summary>
    /// <param name="schema">
    /// Nombre de la base de datos con la que se trabaja.
    /// </param>
    /// <param name="idConsorcio">
    /// ID del consorcio .
    /// </param>
    /// <param name="idConcepto">
    /// ID del concepto.
    /// </param>
    /// <returns>
    /// Código de resultado.
    /// </returns>
    public int RevertirExpensas(string schema, int idConsorcio, Int32 idConcepto)
    {
        Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

        using (ModeloDatosContext db = Modelo.ObtenerContexto(schema))
        {
            // Opening the connection explicitly keeps it open for the whole context lifetime
            // instead of per query.
            db.Database.Connection.Open();
            using (var tranzacion = db.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
            {
                try
                {
                    // Works on the period flagged enCurso, not on a caller-given period. Return
                    // codes: 1 means no such period or it is closed, 2 means no expenses were
                    // generated, 3 means a receipt was already touched, 0 means success, and -1
                    // means an exception. The early returns happen before any write.
                    periodos periodo = db.periodos.FirstOrDefault(p => p.idConsorcio == idConsorcio && p.enCurso == true);
                    if (periodo == null || periodo.cerrado) return 1;
                    if (!periodo.expensaGenerada) return 2;

                    List<ModeloDatos.unidades_cbtes> compsGeneradosAConcepto = db.unidades_cbtes.Where(c => c.CD_CONSORCIO == idConsorcio && c.ID_PERIODO == periodo.periodo && c.TP_INGRESO == "A" && c.idConcepto == idConcepto).ToList();
                    // A receipt counts as touched when its balance differs from its total, or when
                    // CD_CBTE_CONCEPTO is "ND". One such receipt blocks the revert for the whole
                    // concept.
                    if (compsGeneradosAConcepto.Count(c => c.CD_CBTE_CONCEPTO == "ND" || c.VL_SALDO != c.VL_TOTAL) > 0) return 3;

                    var liquidaciones = db.liquida_grupo_periodos.Where(l => l.CD_CONSORCIO == idConsorcio && l.ID_PERIODO == periodo.periodo).ToList();
                    // If the concept has no liquidation row, this is null, the assignment below
                    // throws, and the method returns -1.
                    var concepto = liquidaciones.FirstOrDefault(l => l.id_concepto == idConcepto);

                    // The period text is split as year-month. Month 01 rolls back to month 12 of
                    // the previous year, and the month is re-padded to two digits so the lookup
                    // string matches the stored format.
                    var anioAnterior = Convert.ToInt32(periodo.periodo.Split('-')[0]);
                    var mesAnterior = Convert.ToInt32(periodo.periodo.Split('-')[1]);
                    mesAnterior = mesAnterior - 1;
                    if (mesAnterior == 0)
                    {
                        mesAnterior = 12;
                        anioAnterior--;
                    }

                    // These fallback due dates, one month after the period's apertura, are used
                    // when no previous period exists.
                    DateTime vencimiento = periodo.apertura.AddMonths(1);
                    DateTime? vencimiento2 = periodo.apertura.AddMonths(1);
                    string periodoAnterior = String.Format("{0}-{1}", anioAnterior, mesAnterior.ToString("00"));
                    periodos pAnterior = db.periodos.FirstOrDefault(p => p.idConsorcio == idConsorcio && p.periodo == periodoAnterior);

                    if (pAnterior != null)
                    {
                        vencimiento = pAnterior.vencimiento;
                        vencimiento2 = pAnterior.vencimiento2;
                    }

                    foreach (var c in compsGeneradosAConcepto)
                    {
                        db.unidades_cbtes.Remove(c);
                    }

                    // The row is zeroed rather than removed, so a later
                    // GenerarComprobantesExpensas reuses it. Because the entity is tracked inside
                    // liquidaciones, the Sum below already sees the zero.
                    concepto.VL_LIQUIDA = 0;

                    // Once every liquidation of the period totals zero, all rows are deleted and
                    // the period returns to its not-generated state, taking the previous period's
                    // due dates or the fallbacks.
                    if (liquidaciones.Sum(l => l.VL_LIQUIDA.GetValueOrDefault()) == 0)
                    {

                        foreach (var liq in liquidaciones)
                        {
                            db.liquida_grupo_periodos.Remove(liq);
                        }

                        periodo.expensaGenerada = false;
                        periodo.vencimiento = vencimiento;
                        periodo.vencimiento2 = vencimiento2;
                    }
                    else
                    {
                        // Otherwise it picks the most recently emitted liquidation that still has
                        // a positive amount. Its due dates are restored only if it was emitted
                        // before the reverted concept. A null emission date is treated as
                        // MaxValue, so that comparison fails and the period's dates stay
                        // unchanged.
                        var anterior = liquidaciones.OrderByDescending(l => l.DT_EMISION ?? DateTime.MinValue).FirstOrDefault(l => l.VL_LIQUIDA.GetValueOrDefault() > 0);
                        if (anterior != null)
                        {
                            if ((anterior.DT_EMISION ?? DateTime.MaxValue) < concepto.DT_EMISION)
                            {
                                periodo.vencimiento = anterior.DT_VENCE ?? vencimiento;
                                periodo.vencimiento2 = anterior.vencimiento2 ?? vencimiento2;
                            }
                        }
                    }

                    // Removals and updates are saved together and then committed.
                    db.SaveChanges();
                    tranzacion.Commit();

                    return 0;
                }
                catch
                {
                    // The transaction is not committed here, so disposal rolls back any pending
                    // work.
                    return -1;
                }
            }
        }
    }

    #endregion
}
