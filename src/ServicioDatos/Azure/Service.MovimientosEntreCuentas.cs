/*
 * Reads and writes movements between accounts through a per-schema database context. Each read
 * method opens a context for the given schema and calls a named database function with a
 * dictionary of named arguments. It copies the rows into a list before the context is disposed.
 * GuardarMovimientoEntreCuentas records a transfer as two movements inside one transaction: an
 * outgoing one built from the exit lines, then an incoming one built from the entry lines. Each
 * input line adds one value row and one detail line. Exit cheques are checked for an allowed state
 * before anything is written, and received cheques are stored as new cash values on the way.
 */
using ModeloDatos;
using ModeloDatos.Tipos;
using ServicioDatos.Azure.Code;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace ServicioDatos.Azure;

public partial class Service : IService
{
    #region
    /// <summary>
    /// Returns the rows of the database function movs_entre_cuentas for the date range, the
    /// annulled flag, the code and the account id, passed by name. ToList runs the query while the
    /// context is still open.
    /// </summary>
    public IList<TMovimientoEntreCuentas> ObtenerMovimientosEntreCuentas(string schema, DateTime desde, DateTime hasta, bool anulados, string codigo, int idCuenta)
    {
        using (ModeloDatosContext c = Modelo.ObtenerContexto(schema))
        {
            return Modelo.EjecutarFuncion<TMovimientoEntreCuentas>(c, "movs_entre_cuentas", new Dictionary<string, object>
                {
                    { "desde", desde },
                    { "hasta", hasta },
                    { "anulados", anulados },
                    { "codigo", codigo },
                    { "cuenta", idCuenta }
                }).ToList();
        }
    }
    /// <summary>
    /// Same pattern for movimientos_varios. The two dates are wrapped in DateTimeOffset, which
    /// takes its offset from each DateTime's Kind (the local offset for Local or Unspecified
    /// values). The other arguments go through unchanged.
    /// </summary>
    public IList<TMovimientoVario> ObtenerMovimientosVarios(string schema, int tipo, int consorcio, string unidad, int subrubro, DateTime desde, DateTime hasta)
    {
        using (ModeloDatosContext c = Modelo.ObtenerContexto(schema))
        {
            return Modelo.EjecutarFuncion<TMovimientoVario>(c, "movimientos_varios", new Dictionary<string, object>
                {
                    { "tipo", tipo },
                    { "consorcio", consorcio },
                    { "unidad", unidad },
                    { "subrubro", subrubro },
                    { "desde", new DateTimeOffset(desde) },
                    { "hasta", new DateTimeOffset(hasta) }
                }).ToList();
        }
    }
    /// <summary>
    /// Passes the single string movs to caja_movim_valores_banco_y_cuenta and returns the resulting
    /// rows as a list.
    /// </summary>
    public IList<TCajaMovimValoresBancoYCuenta> ObtenerCajaMovimValoresBancoYCuenta(string schema, string movs)
    {
        using (ModeloDatosContext c = Modelo.ObtenerContexto(schema))
        {
            return Modelo.EjecutarFuncion<TCajaMovimValoresBancoYCuenta>(c, "caja_movim_valores_banco_y_cuenta", new Dictionary<string, object>
                {
                    { "movs", movs }
                }).ToList();
        }
    }
    /// <summary>
    /// Returns -1 when an exit cheque is not in state P or R, -4 when any step inside the
    /// transaction throws, and otherwise the row count of the last SaveChanges only, not of the
    /// earlier saves. Lines of a type the switches do not handle still get a value row with only
    /// id_cheque and the movement link set, plus a detail line.
    /// </summary>
    public int? GuardarMovimientoEntreCuentas(string schema, IList<LineaMovimientoEntreCuentas> salidas, IList<LineaMovimientoEntreCuentas> entradas, int idUsuario)
    {
        using (ModeloDatosContext c = Modelo.ObtenerContexto(schema))
        {
            // Validation pass before the transaction: every EC exit line must point to a cash
            // value whose state is P or R. A cheque in any other state stops the whole transfer
            // with -1, and nothing is saved.
            foreach (LineaMovimientoEntreCuentas salida in salidas)
            {
                if (salida.Tipo == "EC")
                {
                    caja_valores retirado = c.caja_valores.FirstOrDefault(v => v.id == salida.IdCheque);
                    if (retirado.CD_VALOR_ESTADO != "P" && retirado.CD_VALOR_ESTADO != "R")
                    {
                        return -1;
                    }
                }
            }
            // Everything below runs in one ReadCommitted transaction. If an exception is caught,
            // the transaction is disposed without Commit, so all the SaveChanges calls made inside
            // it are rolled back.
            using (var tran = c.Database.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                try
                {
                    var movSalida = new movimientos();

                    int idCheque = -1;
                    movSalida.anulado = false;
                    movSalida.descripcion = "Movimiento entre cuentas (Egreso)";
                    movSalida.fecha = DateTime.Now;
                    movSalida.fechaAlta = DateTime.Now;
                    // The box is the one linked to the user in usuarios_caja. With no such row
                    // FirstOrDefault returns null, the property access throws and the method
                    // returns -4.
                    movSalida.idCaja = c.usuarios_caja.FirstOrDefault(u => u.ID_USUARIO == idUsuario).ID_CAJA;
                    movSalida.idDoc = -1;
                    // The period key is the current year and month in the form yyyy-MM, the same
                    // format the detail lines use.
                    movSalida.idPeriodoCaja = DateTime.Now.ToString("yyyy-MM");
                    movSalida.idUsuario = idUsuario;
                    movSalida.tipo = (int)TipoMovimiento.TipoCredito;
                    movSalida.tipoDoc = 201;
                    // The total is the sum of the lines' Monto values, taken before any line is
                    // processed.
                    movSalida.total = salidas.Sum(s => s.Monto);
                    c.movimientos.Add(movSalida);
                    // Saved here so that movSalida.id holds the generated key before the value
                    // rows and detail lines below copy it into ID_MOVIM, ID_VALOR, NO_VALOR and
                    // idMovimiento.
                    c.SaveChanges();

                    // nroLinea counts lines from 0 and is only advanced in the detail initializer,
                    // so ID_VALOR built in the switch sees the index of the current line.
                    int nroLinea = 0;
                    foreach (LineaMovimientoEntreCuentas salida in salidas)
                    {
                        var cms = new caja_movim_valores();
                        cms.id_cheque = idCheque;
                        switch (salida.Tipo)
                        {
                            case "EF":
                                cms.CD_BANCO = "000";
                                cms.CD_BANCO_CUENTA = -1;
                                cms.CD_VALOR = "EF";
                                cms.DS_TITULAR = " ";
                                cms.DT_EMISION = DateTime.Now;
                                cms.DT_VENCE = DateTime.Now;
                                cms.ID_CAJA = (short?)salida.Caja;
                                // A cash line from another box moves the whole outgoing movement
                                // to that box. The change reaches the database only at the next
                                // SaveChanges. Lines after this one that read movSalida.idCaja
                                // ("EC", "BD") use the new box.
                                if (cms.ID_CAJA != movSalida.idCaja)
                                    movSalida.idCaja = cms.ID_CAJA ?? -1;
                                cms.ID_MOVIM = movSalida.id;
                                // Example: movement id 1234 gives EF-000-00001234. Every EF line
                                // of one movement gets the same ID_VALOR.
                                cms.ID_VALOR = "EF-000-" + movSalida.id.ToString("00000000");
                                cms.NO_VALOR = movSalida.id;
                                cms.VL_IMPORTE = salida.Monto;
                                break;
                            case "EC":
                                // The cheque was already checked before the transaction. Its new
                                // state D is written with the next SaveChanges, together with this
                                // movement's value rows.
                                caja_valores retirado = c.caja_valores.FirstOrDefault(v => v.id == salida.IdCheque);
                                retirado.CD_VALOR_ESTADO = "D";
                                cms.CD_BANCO = retirado.CD_BANCO;
                                cms.CD_BANCO_CUENTA = 0;
                                cms.CD_VALOR = retirado.CD_VALOR;
                                cms.DS_TITULAR = retirado.DS_TITULAR;
                                cms.DT_EMISION = retirado.DT_EMISION;
                                cms.DT_VENCE = retirado.DT_VENCE;
                                cms.ID_CAJA = (Int16)movSalida.idCaja;
                                cms.ID_MOVIM = movSalida.id;
                                cms.ID_VALOR = retirado.ID_VALOR;
                                cms.NO_VALOR = retirado.NO_VALOR;
                                // The value row takes the cheque's own amount, while the detail
                                // line and the movement total use the line's Monto.
                                cms.VL_IMPORTE = retirado.VL_IMPORTE ?? 0;
                                cms.id_cheque = retirado.id;
                                break;
                            case "BD":
                                cms.CD_BANCO = salida.Banco;
                                cms.CD_BANCO_CUENTA = Convert.ToDecimal(salida.Caja);
                                cms.CD_VALOR = "BD";
                                cms.DS_TITULAR = salida.Titular;
                                cms.DT_EMISION = DateTime.Now;
                                cms.DT_VENCE = DateTime.Now;
                                cms.ID_CAJA = (Int16)movSalida.idCaja;
                                cms.ID_MOVIM = movSalida.id;
                                // Example: bank 007, box 3 and the third line (nroLinea 2) give
                                // BD-007-00030002.
                                cms.ID_VALOR = "BD-" + cms.CD_BANCO + "-" + movSalida.idCaja.ToString().PadLeft(4, '0') + nroLinea.ToString("0000");
                                cms.NO_VALOR = movSalida.id;
                                cms.VL_IMPORTE = salida.Monto;
                                break;
                        }
                        // Linking the row to the tracked movement lets the context save both
                        // together.
                        cms.movimientos = movSalida;
                        c.caja_movim_valores.Add(cms);

                        // One detail line per input line. idValor is the cheque id for EC lines
                        // and -1 for EF and BD lines, and the other foreign keys are fixed at -1
                        // or empty.
                        var movdetSalida = new movimientos_detalle()
                        {
                            anulado = false,
                            aplicacionPago = -1,
                            idCbteDetalle = -1,
                            idConcepto = -1,
                            idConsorcio = -1,
                            idMovimiento = movSalida.id,
                            idPeriodo = DateTime.Now.ToString("yyyy-MM"),
                            idProveedor = -1,
                            idRecibo = -1,
                            idSubrubro = -1,
                            idUnidad = "",
                            idValor = cms.id_cheque,
                            importe = salida.Monto,
                            noLineaDetalle = -1,
                            nroLinea = nroLinea++
                        };
                        movSalida.movimientos_detalle.Add(movdetSalida);
                    }

                    // Line numbering restarts at 0 for the incoming movement.
                    nroLinea = 0;
                    var movEntrada = new movimientos();
                    movEntrada.anulado = false;
                    movEntrada.descripcion = "Movimiento entre cuentas (Ingreso)";
                    movEntrada.fecha = DateTime.Now;
                    movEntrada.fechaAlta = DateTime.Now;
                    movEntrada.idCaja = c.usuarios_caja.FirstOrDefault(u => u.ID_USUARIO == idUsuario).ID_CAJA;
                    movEntrada.idDoc = -1;
                    movEntrada.idPeriodoCaja = DateTime.Now.ToString("yyyy-MM");
                    movEntrada.idUsuario = idUsuario;
                    movEntrada.tipo = (int)TipoMovimiento.TipoDebito;
                    movEntrada.tipoDoc = 200;
                    movEntrada.total = entradas.Sum(e => e.Monto);
                    // From here on movSalida refers to the incoming movement, so every later use
                    // of it in the entry loop targets movEntrada. The outgoing movement stays
                    // tracked by the context.
                    movSalida = movEntrada;
                    c.movimientos.Add(movSalida);
                    // This save stores the incoming movement to get its id. It also flushes the
                    // outgoing value rows, detail lines, cheque states and any box change made in
                    // the exit loop.
                    c.SaveChanges();

                    foreach (LineaMovimientoEntreCuentas entrada in entradas)
                    {
                        var cme = new caja_movim_valores();
                        cme.id_cheque = -1;
                        idCheque = -1;
                        switch (entrada.Tipo)
                        {
                            case "EF":
                                cme.CD_BANCO = "000";
                                cme.CD_BANCO_CUENTA = 0;
                                cme.CD_VALOR = "EF";
                                cme.DS_TITULAR = " ";
                                cme.DT_EMISION = DateTime.Now;
                                cme.DT_VENCE = DateTime.Now;
                                cme.ID_CAJA = Convert.ToInt16(entrada.Caja);
                                // As with exit cash lines, a cash line from another box moves the
                                // incoming movement to that box. No later entry line reads
                                // movSalida.idCaja, so only the stored movement changes.
                                if (cme.ID_CAJA != movSalida.idCaja)
                                    movSalida.idCaja = cme.ID_CAJA ?? -1;
                                cme.ID_MOVIM = movSalida.id;
                                cme.ID_VALOR = "EF-000-" + movSalida.id.ToString("00000000");
                                cme.NO_VALOR = movSalida.id;
                                cme.VL_IMPORTE = entrada.Monto;
                                break;
                            case "CH":
                                // A received cheque becomes a new cash value in state P with
                                // origin MC, placed in the user's box. Because P passes the exit
                                // check, it can later be sent out as an EC line.
                                var chequeRecibido = new caja_valores();
                                chequeRecibido.CD_BANCO = entrada.Banco;
                                chequeRecibido.CD_USUARIO_ALTA = c.usuarios.FirstOrDefault(u => u.ID_USUARIO == idUsuario).CD_USUARIO;
                                chequeRecibido.CD_VALOR = "CH";
                                chequeRecibido.CD_VALOR_ESTADO = "P";
                                chequeRecibido.CD_VALOR_ORIGEN = "MC";
                                chequeRecibido.DS_TITULAR = entrada.Titular;
                                chequeRecibido.DT_ALTA = DateTime.Now;
                                chequeRecibido.DT_EMISION = DateTime.Now;
                                chequeRecibido.DT_VENCE = entrada.Vencimiento;
                                chequeRecibido.ID_CAJA = c.usuarios_caja.FirstOrDefault(u => u.ID_USUARIO == idUsuario).ID_CAJA;
                                chequeRecibido.ID_VALOR = "CH-" + chequeRecibido.CD_BANCO + "-" + entrada.Numero;
                                // int.Parse throws on a number that is not a plain integer. That
                                // ends in -4 and rolls back the transaction, including values
                                // saved earlier in it.
                                chequeRecibido.NO_VALOR = int.Parse(entrada.Numero);
                                chequeRecibido.VL_IMPORTE = entrada.Monto;
                                c.caja_valores.Add(chequeRecibido);
                                // Saved at once so that chequeRecibido.id is known and can be
                                // stored in cme.id_cheque and in the detail line's idValor.
                                c.SaveChanges();

                                cme.id_cheque = chequeRecibido.id;
                                cme.CD_BANCO = chequeRecibido.CD_BANCO;
                                cme.CD_BANCO_CUENTA = 0;
                                cme.CD_VALOR = chequeRecibido.CD_VALOR;
                                cme.DS_TITULAR = chequeRecibido.DS_TITULAR;
                                cme.DT_EMISION = chequeRecibido.DT_EMISION;
                                cme.DT_VENCE = chequeRecibido.DT_VENCE;
                                cme.ID_CAJA = chequeRecibido.ID_CAJA;
                                cme.ID_MOVIM = movSalida.id;
                                cme.ID_VALOR = chequeRecibido.ID_VALOR;
                                cme.NO_VALOR = chequeRecibido.NO_VALOR;
                                cme.VL_IMPORTE = chequeRecibido.VL_IMPORTE ?? 0;
                                break;
                            case "BD":
                                cme.CD_BANCO = entrada.Banco;
                                // A missing Caja becomes -1 here. In ID_VALOR below, a null Caja
                                // prints as an empty string padded to 0000.
                                cme.CD_BANCO_CUENTA = entrada.Caja ?? -1;
                                cme.CD_VALOR = "BD";
                                cme.DS_TITULAR = entrada.Titular;
                                cme.DT_EMISION = DateTime.Now;
                                cme.DT_VENCE = DateTime.Now;
                                cme.ID_CAJA = c.usuarios_caja.FirstOrDefault(u => u.ID_USUARIO == idUsuario).ID_CAJA;
                                cme.ID_MOVIM = movSalida.id;
                                // Example: bank 011, Caja 12 and the first entry line give
                                // BD-011-00120000.
                                cme.ID_VALOR = "BD-" + cme.CD_BANCO + "-" + entrada.Caja.ToString().PadLeft(4, '0') + nroLinea.ToString("0000");
                                cme.NO_VALOR = movSalida.id;
                                cme.VL_IMPORTE = entrada.Monto;
                                break;
                        }
                        cme.movimientos = movSalida;
                        c.caja_movim_valores.Add(cme);

                        var movdetEntrada = new movimientos_detalle()
                        {
                            anulado = false,
                            aplicacionPago = -1,
                            idCbteDetalle = -1,
                            idConcepto = -1,
                            idConsorcio = -1,
                            idMovimiento = movSalida.id,
                            idPeriodo = DateTime.Now.ToString("yyyy-MM"),
                            idProveedor = -1,
                            idRecibo = -1,
                            idSubrubro = -1,
                            idUnidad = "",
                            idValor = cme.id_cheque,
                            importe = entrada.Monto,
                            noLineaDetalle = -1,
                            nroLinea = nroLinea++
                        };
                        movSalida.movimientos_detalle.Add(movdetEntrada);
                    }
                    
                    // Saves the entry value rows and detail lines; only this count is returned.
                    int filas = c.SaveChanges();

                    // Commit makes all the saves above permanent together.
                    tran.Commit();
                    return filas;
                }
                catch
                {
                    // The exception is not passed on, so the caller only sees -4.
                    return -4;
                }
            }
        }
    }
    /// <summary>
    /// Calls movimientos_bancarios_sin_identificar_cobranzas with no arguments and returns its rows
    /// as a list, materialized before the context is disposed.
    /// </summary>
    public IList<ModeloDatos.Tipos.TMovimientoBancarioSinIdentificarCobranza> CargarMovsNoIdCobranzas(string schema)
    {
        using (ModeloDatosContext c = Modelo.ObtenerContexto(schema))
        {
            return Modelo.EjecutarFuncion<TMovimientoBancarioSinIdentificarCobranza>(c, "movimientos_bancarios_sin_identificar_cobranzas").ToList();
        }
    }
    #endregion
}
