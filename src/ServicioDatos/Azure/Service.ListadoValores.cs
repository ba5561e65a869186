using ModeloDatos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace ServicioDatos.Azure
{
    public partial class Service
    {
        /// <summary>
        /// Obtiene el listado de valores que coinciden con los filtros indicados
        /// </summary>
        /// <param name="schema">Esquema a consultar</param>
        /// <param name="soloEnCartera">Obtener solo los valores que están en cartera (filtra por estado)</param>
        /// <param name="altaDesde">Filtro por fecha de alta, desde</param>
        /// <param name="altaHasta">Filtro por fecha de alta (hasta) inclusive</param>
        /// <param name="emisionDesde">Filtro por fecha de emisión al banco</param>
        /// <param name="emisionHasta">Filtro por fecha de emisión al banco (hasta) inclusive</param>
        /// <param name="venceDesde">Filtro por fecha de vencimiento del cheque,desde</param>
        /// <param name="venceHasta">Filtro por fecha de vencimiento del cheque,hasta</param>
        /// <param name="cdUsuario">Código del usuario que alta el valor</param>
        /// <param name="titular">Nombre del titular del cheque</param>
        /// <param name="cdBanco">Filtro por códico de banco</param>
        /// <param name="entreDesde">Filtro para el importe del cheque</param>
        /// <param name="entreHasta">Filtro para el importe del cheque (hasta)</param>
        /// <param name="numeroDesde">Número de cheque inicial</param>
        /// <param name="numeroHasta">Número del cheque final</param>
        /// <returns></returns>
        public IList<ValorConBanco> ListadoValores(string schema, Boolean soloEnCartera, DateTime? altaDesde, DateTime? altaHasta,
            DateTime? emisionDesde, DateTime? emisionHasta, DateTime? venceDesde, DateTime? venceHasta, string cdUsuario,
            string titular, string cdBanco, decimal? entreDesde, decimal? entreHasta, Int32? numeroDesde, Int32? numeroHasta)
        {
            // The context is disposed in the finally block rather than a using statement, so it
            // stays open until the query below has been materialised by ToList.
            var contexto = Modelo.ObtenerContexto(schema);
            try
            {
                // Empiezo con todos
                var cheques = contexto.caja_valores.Where(valor => true);
                // Solo los pendientes
                if (soloEnCartera)
                {
                    // With soloEnCartera, only states "P" and "R" are kept; every other state is
                    // excluded.
                    cheques = cheques.Where(valor => valor.CD_VALOR_ESTADO == "P" || valor.CD_VALOR_ESTADO == "R");
                }

                // Alta desde
                if (altaDesde.HasValue)
                {
                    cheques = cheques.Where(valor => valor.DT_ALTA >= altaDesde);
                }

                // Alta hasta
                if (altaHasta.HasValue && altaHasta.HasValue)
                {
                    // The upper date bound is moved one day forward so that a date-only value
                    // still includes records registered during that day; for example, altaHasta
                    // 2020-03-10 keeps rows up to 2020-03-11 00:00 inclusive.
                    var hasta = altaHasta.Value.AddDays(1);
                    cheques = cheques.Where(valor => valor.DT_ALTA <= hasta);
                }

                // Emision desde
                if (emisionDesde.HasValue)
                {
                    cheques = cheques.Where(valor => valor.DT_EMISION >= emisionDesde);
                }

                // Emision hasta
                if (emisionHasta.HasValue)
                {
                    // Same one-day extension as the registration bound.
                    var eHasta = emisionHasta.Value.AddDays(1);
                    cheques = cheques.Where(valor => valor.DT_EMISION <= eHasta);
                }

                // Vence desde
                if (venceDesde.HasValue)
                {
                    cheques = cheques.Where(valor => valor.DT_VENCE >= venceDesde);
                }

                // Vence hasta
                if (venceHasta.HasValue && venceHasta.HasValue)
                {
                    // Same one-day extension as the registration bound, so that cheques due at any
                    // time on the given day are kept.
                    var vHasta = venceHasta.Value.AddDays(1);
                    cheques = cheques.Where(valor => valor.DT_VENCE <= vHasta);
                }

                // Usuario que alta
                if (cdUsuario != null)
                {
                    cheques = cheques.Where(valor => valor.CD_USUARIO_ALTA == cdUsuario);
                }

                // Filtro por nombre del titular del cheque
                if (titular != null)
                {
                    // Both sides are lowered so the holder match ignores case and matches any part
                    // of the name.
                    cheques = cheques.Where(valor => valor.DS_TITULAR.ToLower().Contains(titular.ToLower()));
                }

                // Banco
                if (cdBanco != null)
                {
                    cheques = cheques.Where(valor => valor.CD_BANCO == cdBanco);
                }

                // Entre desde
                if (entreDesde.HasValue)
                {
                    cheques = cheques.Where(valor => valor.VL_IMPORTE >= entreDesde);
                }

                // Entre Hasta
                if (entreHasta.HasValue)
                {
                    cheques = cheques.Where(valor => valor.VL_IMPORTE <= entreHasta);
                }

                // Número de cheque desde
                if (numeroDesde.HasValue)
                {
                    cheques = cheques.Where(valor => valor.NO_VALOR >= numeroDesde);
                }

                // Número de cheque hasta
                if (numeroHasta.HasValue)
                {
                    cheques = cheques.Where(valor => valor.NO_VALOR <= numeroHasta);
                }

                // Each filter above only narrows the query, so they can be added in any order; the
                // bank name is looked up per row and stays null when no bank matches the code.
                var q = from valor in cheques
                    select new ValorConBanco()
                    {
                        Alta = valor.DT_ALTA, Banco = contexto.bancos.FirstOrDefault(b => b.CD_BANCO == valor.CD_BANCO).DS_BANCO_NOMBRE,
                        CBU = "", Emision = valor.DT_EMISION, Estado = valor.CD_VALOR_ESTADO, Id = valor.ID_VALOR, Tipo = "CH",
                        Importe = valor.VL_IMPORTE, Numero = valor.NO_VALOR, Titular = valor.DS_TITULAR, Usuario = valor.CD_USUARIO_ALTA,
                        Vencimiento = valor.DT_VENCE, IdCheque = valor.id
                    };
                // ToList runs the query here, while the context is still open.
                return q.ToList();
            }
            finally
            {
                if (contexto != null) contexto.Dispose();
            }
        }
    }
}
