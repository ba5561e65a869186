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
        /// Ámbito de transacción read committed con la opción dada. Fluye entre los await: quien lo
        /// crea espera consultas antes de desecharlo, en otro hilo.
        /// </summary>
        private static TransactionScope CreateTransaction(TransactionScopeOption opcion)
        {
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
