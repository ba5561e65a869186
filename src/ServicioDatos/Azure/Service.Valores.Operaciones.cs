/*
 * Lists the values of one cash movement with their bank, account, cheque state, user and receipt.
 * It loads the movement first, then its values in id order. Banks, accounts and cheques for all
 * the values are fetched in one batch each and matched in memory, so there are no per-value
 * lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModeloDatos;

namespace ServicioDatos.Azure
{
    public partial class Service
    {
        /// <summary>
        /// Valores (efectivo, cheques, depósitos, transferencias) de un movimiento de caja, con su banco, cuenta y estado.
        /// IdRecibo es el recibo de la cobranza o la orden de pago del movimiento (-1 si no tiene).
        /// </summary>
        public IList<ValorConBanco> ValoresEnMovimiento(string schema, int idMovimiento)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                var mov = contexto.movimientos.FirstOrDefault(m => m.id == idMovimiento);
                // An unknown movement gives an empty list, never null.
                if (mov == null)
                {
                    return new List<ValorConBanco>();
                }

                var valores = contexto.caja_movim_valores.Where(v => v.ID_MOVIM == idMovimiento).OrderBy(v => v.id).ToList();
                // The movement's user code is shared by every line. It is null if no user matches.
                var usuario = contexto.usuarios.Where(u => u.ID_USUARIO == mov.idUsuario).Select(u => u.CD_USUARIO).FirstOrDefault();
                // Collection receipts and supplier payment orders of the movement are pooled, and
                // the smallest id becomes IdRecibo. If neither exists, IdRecibo is -1.
                var recibos = contexto.unidades_recibo.Where(r => r.idMovimiento == idMovimiento).Select(r => r.idRecibo)
                    .Concat(contexto.proveed_opago.Where(o => o.idMovimiento == idMovimiento).Select(o => o.id)).ToList();
                var idRecibo = recibos.Count > 0 ? recibos.Min() : -1;

                var codigosBanco = valores.Select(v => v.CD_BANCO).Distinct().ToList();
                var bancos = contexto.bancos.Where(b => codigosBanco.Contains(b.CD_BANCO)).ToList();
                // Only positive account and cheque ids are looked up; zero or negative means the
                // value has none.
                var idsCuenta = valores.Where(v => v.CD_BANCO_CUENTA > 0).Select(v => (int)v.CD_BANCO_CUENTA).Distinct().ToList();
                var cuentas = contexto.bancos_cuentas.Where(c => idsCuenta.Contains(c.CD_BANCO_CUENTA)).ToList();
                var idsCheque = valores.Where(v => v.id_cheque > 0).Select(v => v.id_cheque).Distinct().ToList();
                var cheques = contexto.caja_valores.Where(c => idsCheque.Contains(c.id)).ToList();

                var lista = new List<ValorConBanco>();
                foreach (var valor in valores)
                {
                    // Bank code "000" is treated as no bank; GenerarOrdenPago stores that code for
                    // cash.
                    var banco = valor.CD_BANCO != "000" ? bancos.FirstOrDefault(b => b.CD_BANCO == valor.CD_BANCO) : null;
                    var cuenta = valor.CD_BANCO_CUENTA > 0 ? cuentas.FirstOrDefault(c => c.CD_BANCO_CUENTA == (int)valor.CD_BANCO_CUENTA) : null;
                    var cheque = valor.id_cheque > 0 ? cheques.FirstOrDefault(c => c.id == valor.id_cheque) : null;
                    string tipo;
                    switch (valor.CD_VALOR)
                    {
                        case "EF": tipo = "Efectivo"; break;
                        case "CH": tipo = "Cheque"; break;
                        case "CP": tipo = "Cheque propio"; break;
                        case "BD": tipo = "Depósito"; break;
                        case "MB": tipo = "Mov. banc."; break;
                        // An unknown value code is shown as the raw code.
                        default: tipo = valor.CD_VALOR; break;
                    }

                    // Banco joins both names as "bank; account". If there is no bank it holds only
                    // the account name, and it is empty when both are missing. Estado comes only
                    // from a linked cheque.
                    lista.Add(new ValorConBanco
                    {
                        Id = valor.ID_VALOR,
                        Tipo = tipo,
                        Estado = cheque != null ? cheque.CD_VALOR_ESTADO : "",
                        Numero = valor.NO_VALOR,
                        Banco = (banco != null ? banco.DS_BANCO_NOMBRE : "") + (cuenta != null ? (banco != null ? "; " : "") + cuenta.DS_BANCO_CUENTA_NOMBRE : ""),
                        CBU = cuenta != null ? cuenta.NO_BANCO_CUENTA_CBU : "",
                        Titular = valor.DS_TITULAR,
                        Usuario = usuario,
                        Importe = valor.VL_IMPORTE,
                        Alta = mov.fechaAlta,
                        Emision = valor.DT_EMISION,
                        Vencimiento = valor.DT_VENCE,
                        IdCheque = valor.id_cheque,
                        IdRecibo = idRecibo,
                        IdMovimiento = idMovimiento
                    });
                }
                return lista;
            }
        }
    }
}
