using System;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using ModeloDatos;

namespace ServicioDatos.Azure
{
    public partial class Service
    {
        /// <summary>
        /// Ámbito de transacción read committed con la opción dada, que fluye entre los await: quien
        /// lo crea espera consultas antes de desecharlo, en otro hilo. En Mono el TransactionScope no
        /// fluye entre await (el flujo asíncrono no está implementado) y solo uno sin transacción se
        /// puede desechar en otro hilo, así que ahí el ámbito suprime la transacción ambiente.
        /// </summary>
        private static TransactionScope CreateTransaction(TransactionScopeOption opcion)
        {
            if (Type.GetType("Mono.Runtime") != null)
                return new TransactionScope(TransactionScopeOption.Suppress);
            return new TransactionScope(opcion, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted }, TransactionScopeAsyncFlowOption.Enabled);
        }

        /// <summary>
        /// Período en curso de la administración ("yyyy-MM"): el último de los períodos en curso de
        /// sus consorcios, o el mes actual si no hay ninguno (como cuando falla PeriodoEnCursoConsorcio).
        /// </summary>
        private async Task<string> GetStringPeriodo(string schema)
        {
            return await Task.Run(() =>
            {
                using (var contexto = Modelo.ObtenerContexto(schema))
                {
                    return contexto.periodos.Where(p => p.enCurso).Select(p => p.periodo).OrderByDescending(p => p).FirstOrDefault()
                        ?? DateTime.Now.ToString("yyyy-MM");
                }
            }).ConfigureAwait(false);
        }
    }
}
