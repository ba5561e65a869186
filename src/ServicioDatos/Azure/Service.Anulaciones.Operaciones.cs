/*
 * Reads annulment data for one schema. ListadoAnulaciones lists the annulments recorded in a day
 * range, together with the code of the user who made each one. PuedeSerAnulado runs a series of
 * checks on a cash movement and returns the first reason that blocks annulling it. Both methods
 * open their own context through Modelo.ObtenerContexto and dispose it before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModeloDatos;
using ModeloDatos.Tipos;

namespace ServicioDatos.Azure
{
    public partial class Service
    {
        #region Anulaciones
        /// <summary>
        /// Anulaciones registradas entre dos fechas (inclusive). tipo y usuario en -1 son Todos.
        /// Id es el del documento anulado (anulaciones.idAnulado).
        /// </summary>
        public IList<TAnulaciones> ListadoAnulaciones(string schema, int tipo, int usuario, DateTime desde, DateTime hasta)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                // The range covers whole days: desde loses its time part, and the upper bound is
                // the start of the day after hasta, compared with <. So a hasta of day D at 15:30
                // still takes every annulment of D.
                var _desde = desde.Date;
                // If hasta falls on the last representable day, adding a day would overflow, so
                // DateTime.MaxValue is used as the bound instead.
                var _hasta = hasta.Date == DateTime.MaxValue.Date ? DateTime.MaxValue : hasta.Date.AddDays(1);
                // The left join keeps annulments whose user row is missing, and those get an empty
                // Usuario. Ordering by date and then id keeps rows with the same timestamp in a
                // fixed order.
                return (from anulacion in contexto.anulaciones
                        where anulacion.fecha >= _desde && anulacion.fecha < _hasta
                            && (tipo > -1 ? anulacion.tipo == tipo : true)
                            && (usuario > -1 ? anulacion.idUsuario == usuario : true)
                        join u in contexto.usuarios on anulacion.idUsuario equals u.ID_USUARIO into us
                        from u in us.DefaultIfEmpty()
                        orderby anulacion.fecha, anulacion.id
                        select new TAnulaciones
                        {
                            Id = anulacion.idAnulado,
                            Fecha = anulacion.fecha,
                            Tipo = anulacion.tipo,
                            Descripcion = anulacion.descripcion,
                            Usuario = u != null ? u.CD_USUARIO : ""
                        }).ToList();
            }
        }

        /// <summary>
        /// Comprueba si un movimiento de caja puede anularse. Devuelve una cadena vacía si puede, o el motivo por el que no.
        /// </summary>
        public string PuedeSerAnulado(string schema, int idMovimiento)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                // The checks run in sequence, and the first one that fails decides the message.
                var mov = contexto.movimientos.FirstOrDefault(m => m.id == idMovimiento);
                if (mov == null)
                {
                    return "El movimiento no existe.";
                }

                if (mov.anulado)
                {
                    return "El movimiento ya se encuentra anulado.";
                }

                // Los contramovimientos que dejan las anulaciones no se anulan a su vez.
                if (contexto.anulaciones.Any(a => a.idContra == idMovimiento))
                {
                    return "El movimiento es la anulación de otro movimiento.";
                }

                // Only lines applied to a consortium (idConsorcio > 0) count here. One such line
                // whose period for that consortium is marked cerrado is enough to block.
                if (contexto.movimientos_detalle.Any(d => d.idMovimiento == idMovimiento && d.idConsorcio > 0 &&
                        contexto.periodos.Any(p => p.idConsorcio == d.idConsorcio && p.periodo == d.idPeriodo && p.cerrado)))
                {
                    return "El movimiento está aplicado a un consorcio en un período que se encuentra cerrado.";
                }

                // One conciliated value row among the movement's values is enough to refuse.
                if (contexto.caja_movim_valores.Any(v => v.ID_MOVIM == idMovimiento && v.conciliado))
                {
                    return "El movimiento tiene valores conciliados.";
                }

                // Un cheque recibido solo puede volver atrás mientras sigue en cartera (P o R).
                if (mov.tipo == (int)TipoMovimiento.TipoDebito &&
                    (from v in contexto.caja_movim_valores
                     join cheque in contexto.caja_valores on v.id_cheque equals cheque.id
                     where v.ID_MOVIM == idMovimiento && v.CD_VALOR == "CH" && cheque.CD_VALOR_ESTADO != "P" && cheque.CD_VALOR_ESTADO != "R"
                     select cheque.id).Any())
                {
                    return "Un cheque del movimiento ya no está en cartera.";
                }

                // An empty string means none of the checks above found a reason to refuse.
                return "";
            }
        }
        #endregion
    }
}
