/*
 * Records group balance adjustments as money movements inside one transaction, and loads a
 * consortium's insurance policies with a readable type summary attached. The adjustment method
 * splits rounding lines and payment lines by sign into an income side and an expense side. It
 * first balances the income side so that the rounding total and the payment total match. It then
 * writes, for each side, a movement, one detail line, one value row per payment line and one row
 * per group. All writes share one context and transaction, and any exception rolls everything
 * back. The two insurance queries differ only in their filters and share the same type-to-name
 * mapping.
 */
using ModeloDatos;
using ModeloDatos.Tipos;
using ServicioDatos.Azure;
using ServicioDatos.Azure.Code;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
namespace ServicioDatos.Azure;

public partial class Service : IService
{
    #region Liquidación de grupos
    /// <summary>
    /// Positive Redondeo in saldos is income and negative is expense, matched to groups by
    /// comparing IdUnidad with the group id as text. In cuentas, the sign of Monto picks the side
    /// and Tipo picks how each line is stored. Returns true on commit and false on any failure.
    /// </summary>
    public bool GuardarAjusteSaldosGrupos(string schema, int idConsorcio, IList<LineaRedondeo> saldos, IList<LineaMovimientoEntreCuentas> cuentas, int idCaja, int idUsuario)
    {
        // Makes the string formatting below (month key, zero-padded value ids) independent of the
        // server locale. The thread keeps this culture after the method returns.
        System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        // Every SaveChanges below runs inside the transaction opened next, so rows saved early are
        // discarded if a later step fails.
        using (var _context = Modelo.ObtenerContexto(schema))
        using (var transaction = _context.Database.BeginTransaction(IsolationLevel.ReadCommitted))
        {
            // Any exception in this block leads to rollback and false. Causes include a missing
            // open period, principal group, cash box, user, user box or handed-out cheque, and a
            // non-numeric cheque number. The caller gets no detail.
            try
            {
                // The open period supplies idPeriodo for every detail and group row. If none is
                // open, the first use of periodo_actual throws.
                var periodo_actual = _context.periodos.FirstOrDefault(p => p.idConsorcio == idConsorcio && p.enCurso == true);

                // Every group of the consortium gets one group row on each side that is booked,
                // with importe 0 when it has no rounding line.
                var grupos = _context.liquida_grupos.Where(g => g.CD_CONSORCIO == idConsorcio).ToList();

                // Lines whose rounding is exactly zero fall into neither list and are ignored.
                var redondeosIngreso = saldos.Where(s => s.Redondeo > 0).ToList();
                var redondeosEgreso = saldos.Where(s => s.Redondeo < 0).ToList();

                // Zero-amount payment lines are likewise dropped from both lists.
                var ingresos = cuentas.Where(c => c.Monto > 0).ToList();
                var egresos = cuentas.Where(c => c.Monto < 0).ToList();

                if (redondeosIngreso.Count > 0 || ingresos.Count > 0)
                {
                    // INGRESOS
                    var sumaIngresos = ingresos.Sum(c => c.Monto);
                    // totalIngreso is the larger sum, and after the balancing below both sides
                    // equal it. Example: roundings 150 and payments 100 give a total of 150. When
                    // the sums are equal, nothing is adjusted.
                    var sumaRedondeoIngreso = redondeosIngreso.Sum(i => i.Redondeo);
                    var totalIngreso = sumaRedondeoIngreso > sumaIngresos ? sumaRedondeoIngreso : sumaIngresos;
                    // When roundings exceed payments, the gap is covered with cash. The cash
                    // income line grows, and a cash outflow line grows in magnitude by the same
                    // amount. Example: roundings 150, payments 100, gap 50: cash income goes up by
                    // 50 so payments reach 150, and cash outflow goes down by 50, which also
                    // raises the expense total.
                    if (sumaRedondeoIngreso > sumaIngresos)
                    {
                        // Only the first cash line on each side takes part in the adjustment.
                        var linea_ingreso = ingresos.FirstOrDefault(c => c.Tipo == "EF");
                        var linea_egreso = egresos.FirstOrDefault(c => c.Tipo == "EF");

                        var titular = "";
                        var caja = -1;
                        // With no cash income line, one is created at 0. Its box and holder come
                        // from the cash outflow line if there is one; otherwise the box is idCaja
                        // and the holder is that box's description.
                        if (linea_ingreso == null)
                        {
                            linea_ingreso = new LineaMovimientoEntreCuentas { Id = "EF-000-0", Tipo = "EF", Caja = idCaja, Vencimiento = DateTime.Today, Monto = 0 };
                            if (linea_egreso != null)
                            {
                                titular = linea_egreso.Titular;
                                // Caja.Value throws if the outflow cash line has no box.
                                caja = linea_egreso.Caja.Value;
                                linea_ingreso.Caja = caja;
                                linea_ingreso.Titular = titular;
                            }
                            else
                            {
                                // Throws if idCaja has no row in cajas.
                                titular = _context.cajas.FirstOrDefault(c => c.ID_CAJA == idCaja).DS_CAJA;
                                caja = idCaja;
                                linea_ingreso.Titular = titular;
                            }
                            // Added to the local ingresos list so the value-row loop below writes
                            // it.
                            ingresos.Add(linea_ingreso);
                        }
                        else
                        {
                            // Caja.Value throws if the existing cash income line has no box.
                            titular = linea_ingreso.Titular;
                            caja = linea_ingreso.Caja.Value;
                        }
                        // A missing cash outflow line is created with the same box and holder, so
                        // both legs of the adjustment hit the same box.
                        if (linea_egreso == null)
                        {
                            linea_egreso = new LineaMovimientoEntreCuentas { Id = "EF-000-0", Tipo = "EF", Caja = caja, Vencimiento = DateTime.Today, Monto = 0, Titular = titular };
                            egresos.Add(linea_egreso);
                        }
                        // The outflow Monto is negative, so subtracting the gap makes it more
                        // negative.
                        linea_egreso.Monto -= (sumaRedondeoIngreso - sumaIngresos);
                        // After this, the sum of ingresos equals sumaRedondeoIngreso.
                        linea_ingreso.Monto += (sumaRedondeoIngreso - sumaIngresos);
                    }
                    else if (sumaRedondeoIngreso < sumaIngresos)
                    {
                        // meterlo al principal
                        var principal = grupos.FirstOrDefault(g => g.principal == true);

                        // When payments exceed roundings, the gap is charged to the group flagged
                        // principal. It is added both as an income rounding and as an equal,
                        // negative expense rounding. Example: payments 100, roundings 80: the
                        // principal gets +20 on income and -20 on expense, income group rows total
                        // 100, and the expense side now runs. With no principal group,
                        // principal.id throws.
                        var red_princip_ingreso = redondeosIngreso.FirstOrDefault(i => i.IdUnidad == principal.id.ToString());
                        if (red_princip_ingreso == null)
                        {
                            // A line is created only when the principal group has none yet.
                            red_princip_ingreso = new LineaRedondeo();
                            red_princip_ingreso.IdUnidad = principal.id.ToString();
                            red_princip_ingreso.NombreUnidad = principal.DS_LIQUIDA_GRUPO;
                            red_princip_ingreso.Redondeo = 0;
                            redondeosIngreso.Add(red_princip_ingreso);
                        }
                        red_princip_ingreso.Redondeo += (sumaIngresos - sumaRedondeoIngreso);

                        // The expense-side counterpart starts at 0 and is made negative below, so
                        // it keeps the sign convention of redondeosEgreso.
                        var red_princip_egreso = redondeosEgreso.FirstOrDefault(i => i.IdUnidad == principal.id.ToString());
                        if (red_princip_egreso == null)
                        {
                            red_princip_egreso = new LineaRedondeo();
                            red_princip_egreso.IdUnidad = principal.id.ToString();
                            red_princip_egreso.NombreUnidad = principal.DS_LIQUIDA_GRUPO;
                            red_princip_egreso.Redondeo = 0;
                            redondeosEgreso.Add(red_princip_egreso);
                        }
                        red_princip_egreso.Redondeo -= (sumaIngresos - sumaRedondeoIngreso);
                    }

                    // GUARDAR MOVIMIENTO
                    var mov_ing = ModeloDatos.movimientos.Createmovimientos(id: -3, tipo: (int)TipoMovimiento.TipoDebito, fechaAlta: DateTime.Now, descripcion: "Ajuste de saldos de grupo - Ingreso", idPeriodoCaja: DateTime.Now.ToString("yyyy-MM"), total: totalIngreso, fecha: DateTime.Now, anulado: false, idCaja: idCaja, idUsuario: idUsuario, tipoDoc: (int)ETipoDocumento.MOVIMIENTOS_VARIOS_COBRO, idDoc: -1);
                    // The movement is a debit for the current month's cash period, with
                    // totalIngreso as its total. SaveChanges comes before any row that copies
                    // mov_ing.id, so those rows read the value the save leaves in id.
                    _context.movimientos.Add(mov_ing);
                    _context.SaveChanges();

                    // MOVIMIENTO DETALLE
                    var mov_ing_det = new movimientos_detalle()
                    {
                        anulado = false,
                        nroLinea = 0,
                        idCbteDetalle = 1,
                        idConcepto = -1,
                        idConsorcio = idConsorcio,
                        idUnidad = "",
                        idPeriodo = periodo_actual.periodo,
                        idMovimiento = mov_ing.id,
                        idProveedor = -1,
                        aplicacionPago = -1,
                        importe = mov_ing.total,
                        idValor = -1,
                        idSubrubro = -10,
                        noLineaDetalle = -1,
                        descripcion = "Ingreso por ajuste de saldo de grupo",
                        movimientos = mov_ing
                    };
                    // One detail line carries the whole total with no unit, and subrubro -10
                    // separates it from the expense detail (-11). It is stored by the first
                    // SaveChanges in the loop below. That loop always runs here: an empty ingresos
                    // list means roundings exceeded payments, so a cash line was added.
                    _context.movimientos_detalle.Add(mov_ing_det);

                    // CAJA MOVIM VALORES
                    foreach (var ing in ingresos)
                    {
                        // One value row is written per income line. id_cheque stays -1 unless the
                        // line is a cheque.
                        caja_movim_valores _ingreso = new caja_movim_valores
                        {
                            id_cheque = -1
                        };
                        // For a Tipo other than EF, CH or BD, the row is still added, with only
                        // id_cheque and the movement link set.
                        switch (ing.Tipo)
                        {
                            case "EF":
                                _ingreso.CD_BANCO = "000";
                                _ingreso.CD_BANCO_CUENTA = 0;
                                _ingreso.CD_VALOR = "EF";
                                _ingreso.DS_TITULAR = " ";
                                _ingreso.DT_EMISION = DateTime.Now;
                                _ingreso.DT_VENCE = DateTime.Now;
                                _ingreso.ID_CAJA = Convert.ToInt16(ing.Caja);

                                // The movement's box follows the cash line's box. mov_ing is
                                // tracked, so the change is stored at the next SaveChanges, and
                                // the last differing cash line wins.
                                if (_ingreso.ID_CAJA != mov_ing.idCaja)
                                    mov_ing.idCaja = _ingreso.ID_CAJA ?? -1;

                                _ingreso.ID_MOVIM = mov_ing.id;
                                // Example: movement id 1234 gives "EF-000-00001234".
                                _ingreso.ID_VALOR = "EF-000-" + mov_ing.id.ToString("00000000");
                                _ingreso.NO_VALOR = mov_ing.id;
                                _ingreso.VL_IMPORTE = ing.Monto;

                                break;
                            // A received cheque becomes a new caja_valores record in state "P"
                            // with origin "MC". Its box is the user's first usuarios_caja entry,
                            // not the line's Caja.
                            case "CH":
                                var cheque = new caja_valores
                                {
                                    CD_BANCO = ing.Banco,
                                    CD_USUARIO_ALTA = _context.usuarios.FirstOrDefault(u => u.ID_USUARIO == idUsuario).CD_USUARIO,
                                    CD_VALOR = "CH",
                                    CD_VALOR_ESTADO = "P",
                                    CD_VALOR_ORIGEN = "MC",
                                    DS_TITULAR = ing.Titular,
                                    DT_ALTA = DateTime.Now,
                                    DT_EMISION = DateTime.Now,
                                    DT_VENCE = ing.Vencimiento,
                                    ID_CAJA = _context.usuarios_caja.FirstOrDefault(c => c.ID_USUARIO == idUsuario).ID_CAJA,
                                    ID_VALOR = "CH-" + ing.Banco + "-" + ing.Numero,
                                    NO_VALOR = int.Parse(ing.Numero),
                                    VL_IMPORTE = ing.Monto
                                   };
                                // The cheque is saved first so that cheque.id exists for the value
                                // row's id_cheque link.
                                _context.caja_valores.Add(cheque);
                                _context.SaveChanges();

                                _ingreso.id_cheque = cheque.id;
                                _ingreso.CD_BANCO = cheque.CD_BANCO;
                                _ingreso.CD_BANCO_CUENTA = 0;
                                _ingreso.CD_VALOR = cheque.CD_VALOR;
                                _ingreso.DS_TITULAR = cheque.DS_TITULAR;
                                _ingreso.DT_EMISION = cheque.DT_EMISION;
                                _ingreso.DT_VENCE = cheque.DT_VENCE;
                                _ingreso.ID_CAJA = cheque.ID_CAJA;
                                _ingreso.ID_MOVIM = mov_ing.id;
                                _ingreso.ID_VALOR = cheque.ID_VALOR;
                                _ingreso.NO_VALOR = cheque.NO_VALOR;
                                _ingreso.VL_IMPORTE = cheque.VL_IMPORTE ?? 0;

                                break;
                            // For a deposit, the line's Caja holds the bank account, stored in
                            // CD_BANCO_CUENTA (-1 if null) and padded into ID_VALOR. Example: bank
                            // "011" and Caja 7 give "BD-011-0007-0000". The box comes from the
                            // user's first usuarios_caja entry.
                            case "BD":
                                _ingreso.CD_BANCO = ing.Banco;
                                _ingreso.CD_BANCO_CUENTA = ing.Caja ?? -1;
                                _ingreso.CD_VALOR = "BD";
                                _ingreso.DS_TITULAR = ing.Titular;
                                _ingreso.DT_EMISION = DateTime.Now;
                                _ingreso.DT_VENCE = DateTime.Now;
                                _ingreso.ID_CAJA = _context.usuarios_caja.FirstOrDefault(c => c.ID_USUARIO == idUsuario).ID_CAJA;
                                _ingreso.ID_MOVIM = mov_ing.id;
                                _ingreso.ID_VALOR = "BD-" + _ingreso.CD_BANCO + "-" + ing.Caja.ToString().PadLeft(4, '0') + "-" + 0.ToString("0000");
                                _ingreso.NO_VALOR = mov_ing.id;
                                _ingreso.VL_IMPORTE = ing.Monto;
                                break;
                        }

                        _ingreso.movimientos = mov_ing;
                        _context.caja_movim_valores.Add(_ingreso);

                        // Saved per row, so a failure midway leaves earlier rows only until the
                        // rollback.
                        _context.SaveChanges();
                    }

                    // MOV X GRUPO
                    foreach (var grupo in grupos)
                    {
                        // Uses the first rounding line whose IdUnidad equals the group id, stored
                        // as an absolute value. Rounding lines for ids that are not groups of this
                        // consortium are not recorded.
                        var _red = redondeosIngreso.FirstOrDefault(i => i.IdUnidad == grupo.id.ToString());
                        var _movxgrupo = new movimientos_por_grupo
                        {
                            idConsorcio = idConsorcio,
                            idGrupo = grupo.id,
                            idMovimiento = mov_ing.id,
                            idPeriodo = periodo_actual.periodo,
                            importe = _red == null ? 0 : Math.Abs(_red.Redondeo),
                            nroLinea = 0,
                            tipo = (short)ModeloDatos.tipoMovimientosPorGrupo.ingreso
                        };
                        _context.movimientos_por_grupo.Add(_movxgrupo);
                        _context.SaveChanges();
                    }
                }
                // The expense side is booked when there is either a loss or an outflow value (such
                // as the cash outflow that covers the gap above), as on the income side. Its total
                // is the larger of the two sums.
                if (redondeosEgreso.Count > 0 || egresos.Count > 0)
                {
                    // EGRESOS
                    var _mov = ModeloDatos.movimientos.Createmovimientos(id: -3, tipo: (int)TipoMovimiento.TipoCredito, fechaAlta: DateTime.Now, descripcion: "Ajuste de saldos de grupo - Egreso", idPeriodoCaja: DateTime.Now.ToString("yyyy-MM"), total: Math.Max(-redondeosEgreso.Sum(i => i.Redondeo), -egresos.Sum(c => c.Monto)), fecha: DateTime.Now, anulado: false, idCaja: idCaja, idUsuario: idUsuario, tipoDoc: (int)ETipoDocumento.MOVIMIENTOS_VARIOS_PAGO, idDoc: -1);
                    // Unlike the income side, this side has no balancing step, so roundings and
                    // payments may differ. Both sums are negated to positive magnitudes before the
                    // larger is taken. Example: roundings -30 and payments -50 give a total of 50.
                    // The save comes before the rows that copy _mov.id.
                    _context.movimientos.Add(_mov);
                    _context.SaveChanges();

                    // MOVIMIENTO DETALLE
                    var mov_det = new movimientos_detalle()
                    {
                        anulado = false,
                        nroLinea = 0,
                        idCbteDetalle = 1,
                        idConcepto = -1,
                        idConsorcio = idConsorcio,
                        idUnidad = "",
                        idPeriodo = periodo_actual.periodo,
                        idMovimiento = _mov.id,
                        idProveedor = -1,
                        aplicacionPago = -1,
                        importe = _mov.total,
                        idValor = -1,
                        idSubrubro = -11,
                        noLineaDetalle = -1,
                        descripcion = "Egreso por ajuste de saldo de grupo",
                        movimientos = _mov
                    };
                    // The expense detail has subrubro -11 and the whole total. It is stored by the
                    // next SaveChanges, or by the final one if no loop runs.
                    _context.movimientos_detalle.Add(mov_det);
                    
                    // egresos can be empty when only negative roundings exist. Then no value rows
                    // are written and only the group rows follow.
                    foreach (var egreso in egresos)
                    {
                        caja_movim_valores _egreso = new caja_movim_valores
                        {
                            id_cheque = -1
                        };
                        switch (egreso.Tipo)
                        {
                            // For cash outflows, the bank account is -1, while cash income rows
                            // use 0.
                            case "EF":
                                _egreso.CD_BANCO = "000";
                                _egreso.CD_BANCO_CUENTA = -1;
                                _egreso.CD_VALOR = "EF";
                                _egreso.DS_TITULAR = " ";
                                _egreso.DT_EMISION = DateTime.Now;
                                _egreso.DT_VENCE = DateTime.Now;
                                _egreso.ID_CAJA = (short?)egreso.Caja;

                                // EC and BD rows below read _mov.idCaja, so a cash line earlier in
                                // egresos changes the box those later rows get; the order of
                                // egresos matters.
                                if (_egreso.ID_CAJA != _mov.idCaja)
                                    _mov.idCaja = _egreso.ID_CAJA ?? -1;

                                _egreso.ID_MOVIM = _mov.id;
                                _egreso.ID_VALOR = "EF-000-" + _mov.id.ToString("00000000");
                                _egreso.NO_VALOR = _mov.id;
                                _egreso.VL_IMPORTE = Math.Abs(egreso.Monto);
                                break;
                            // A cheque already held, found by IdCheque, is handed out by setting
                            // its state to "D". The tracked cheque is stored at the next
                            // SaveChanges. The amount is taken from the cheque, not from the
                            // line's Monto.
                            case "EC":
                                var cheque = _context.caja_valores.FirstOrDefault(v => v.id == egreso.IdCheque);
                                cheque.CD_VALOR_ESTADO = "D";

                                _egreso.CD_BANCO = cheque.CD_BANCO;
                                _egreso.CD_BANCO_CUENTA = 0;
                                _egreso.CD_VALOR = cheque.CD_VALOR;
                                _egreso.DS_TITULAR = cheque.DS_TITULAR;
                                _egreso.DT_EMISION = cheque.DT_EMISION;
                                _egreso.DT_VENCE = cheque.DT_VENCE;
                                _egreso.ID_CAJA = (short)_mov.idCaja;
                                _egreso.ID_MOVIM = _mov.id;
                                _egreso.ID_VALOR = cheque.ID_VALOR;
                                _egreso.NO_VALOR = cheque.NO_VALOR;
                                _egreso.VL_IMPORTE = cheque.VL_IMPORTE ?? 0; 
                                _egreso.id_cheque = cheque.id;

                                break;
                            // ID_VALOR pads the movement's box, not the line's account. Example:
                            // bank "011" and box 3 give "BD-011-0003-0000".
                            case "BD":
                                _egreso.CD_BANCO = egreso.Banco;
                                _egreso.CD_BANCO_CUENTA = Convert.ToDecimal(egreso.Caja);
                                _egreso.CD_VALOR = "BD";
                                _egreso.DS_TITULAR = egreso.Titular;
                                _egreso.DT_EMISION = DateTime.Now;
                                _egreso.DT_VENCE = DateTime.Now;
                                _egreso.ID_CAJA = (short)_mov.idCaja;
                                _egreso.ID_MOVIM = _mov.id;
                                _egreso.ID_VALOR = "BD-" + _egreso.CD_BANCO + "-" + _mov.idCaja.ToString().PadLeft(4, '0') + "-" + 0.ToString("0000");
                                _egreso.NO_VALOR = _mov.id;
                                _egreso.VL_IMPORTE = Math.Abs(egreso.Monto);
                                break;
                        }

                        _egreso.movimientos = _mov;
                        _context.caja_movim_valores.Add(_egreso);

                        _context.SaveChanges();
                    }
                    // MOV X GRUPO
                    foreach (var grupo in grupos)
                    {
                        // The principal's negative rounding added in the payments-exceed-roundings
                        // case is recorded here.
                        var _red = redondeosEgreso.FirstOrDefault(e => e.IdUnidad == grupo.id.ToString());
                        var _movxgrupo = new movimientos_por_grupo
                        {
                            idConsorcio = idConsorcio,
                            idGrupo = grupo.id,
                            idMovimiento = _mov.id,
                            idPeriodo = periodo_actual.periodo,
                            importe = _red == null ? 0 : Math.Abs(_red.Redondeo),
                            nroLinea = 0,
                            tipo = (short)ModeloDatos.tipoMovimientosPorGrupo.egreso
                        };
                        _context.movimientos_por_grupo.Add(_movxgrupo);
                        _context.SaveChanges();
                    }
                }
                // This save covers changes still pending, such as the expense detail when no loop
                // ran, before the commit.
                _context.SaveChanges();
                transaction.Commit();
                return true;
            }
            catch
            {
                // The exception is discarded, and false is the only signal of failure.
                transaction.Rollback();
                return false;
            }
        }
    }
    #endregion
    #region Seguros
    /// <summary>
    /// A value of -1 for idConsorcio or tipo turns that filter off, and vigente false turns the
    /// date filter off. The start is compared with the current time but the end with the start of
    /// today, so a policy ending today still counts. ToList runs the query before the context is
    /// disposed.
    /// </summary>
    public IList<seguros> CargarSegurosConsorcio(string schema, int idConsorcio, int tipo, bool vigente)
    {
        using (var _context = Modelo.ObtenerContexto(schema))
        {
            var ret = _context.seguros.Where(s =>
                (idConsorcio == -1 ? true : s.consorcio == idConsorcio) &&
                (tipo == -1 ? true : s.tipo == tipo) &&
                (vigente == false ? true : s.cobertura_desde <= DateTime.Now && s.cobertura_hasta >= DateTime.Today)).ToList();
            foreach (var item in ret)
            {
                // ExtraData is built only when it is null. Codes 0 to 6 map to fixed names and any
                // other code maps to "Varios", with a single detail equal to the insured sum.
                // Example: tipo 2 gives "Responsabilidad Civil".
                if (item.ExtraData == null)
                {
                    string nombreTipo = "";
                    switch (item.tipo)
                    {
                        case 0:
                            nombreTipo = "Integral";
                            break;
                        case 1:
                            nombreTipo = "Incendio";
                            break;
                        case 2:
                            nombreTipo = "Responsabilidad Civil";
                            break;
                        case 3:
                            nombreTipo = "Cristales";
                            break;
                        case 4:
                            nombreTipo = "ART";
                            break;
                        case 5:
                            nombreTipo = "Vida Obligatorio";
                            break;
                        case 6:
                            nombreTipo = "Vida Colectivo";
                            break;
                        default:
                            nombreTipo = "Varios";
                            break;
                    }
                    item.ExtraData = new DataSeguros
                    {
                        Tipo = nombreTipo,
                        Detalles = new List<DetalleSeguros> { new DetalleSeguros { Concepto = nombreTipo, Monto = item.suma_asegurada} }
                    };

                }
            }
            return ret;
        }
    }

    /// <summary>
    /// Returns policies whose coverage overlaps the named period: start on or before the period's
    /// close and end on or after its opening. Example: coverage from day 10 to day 40 overlaps a
    /// period from day 30 to day 60. If the period is not found, only the consortium filter
    /// applies, and -1 turns that off too.
    /// </summary>
    public IList<seguros> CargarSegurosPeriodo(string schema, int idConsorcio, string periodo)
    {
        using (var _context = Modelo.ObtenerContexto(schema))
        {
            var per = _context.periodos.FirstOrDefault(p => p.idConsorcio == idConsorcio && p.periodo == periodo);
            bool sinperi = per == null;
            // When the period is missing, sinperi makes the date test pass, so these defaults do
            // not change the result.
            var cierre = per?.cierre ?? DateTime.Now;
            var apertura = per?.apertura ?? DateTime.MinValue;
            var ret = _context.seguros.Where(s =>
                (idConsorcio == -1 || s.consorcio == idConsorcio) &&
                (sinperi || s.cobertura_desde <= cierre && s.cobertura_hasta >= apertura)).ToList();
            foreach (var item in ret)
            {
                // Same mapping as in CargarSegurosConsorcio, so a new policy type must be added in
                // both places.
                if (item.ExtraData == null)
                {
                    string nombreTipo = "";
                    switch (item.tipo)
                    {
                        case 0:
                            nombreTipo = "Integral";
                            break;
                        case 1:
                            nombreTipo = "Incendio";
                            break;
                        case 2:
                            nombreTipo = "Responsabilidad Civil";
                            break;
                        case 3:
                            nombreTipo = "Cristales";
                            break;
                        case 4:
                            nombreTipo = "ART";
                            break;
                        case 5:
                            nombreTipo = "Vida Obligatorio";
                            break;
                        case 6:
                            nombreTipo = "Vida Colectivo";
                            break;
                        default:
                            nombreTipo = "Varios";
                            break;
                    }
                    item.ExtraData = new DataSeguros
                    {
                        Tipo = nombreTipo,
                        Detalles = new List<DetalleSeguros> { new DetalleSeguros { Concepto = nombreTipo, Monto = item.suma_asegurada } }
                    };

                }
            }
            return ret;
        }
    }
    #endregion
}
