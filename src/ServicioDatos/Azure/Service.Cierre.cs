/*
 * Handles a consortium's periods: reverting the close of the period in progress, building a
 * newest-first month list for combos, and reading period info and the last closed period. Each
 * method opens its own context with Modelo.ObtenerContexto(schema) and disposes it before
 * returning, so no state is shared between calls.
 */
using ModeloDatos;
using ModeloDatos.Tipos;
using System;
using System.Collections.Generic;
using System.Linq;
namespace ServicioDatos.Azure;

public partial class Service
{
	/// <summary>
	/// Runs only when ConsorcioPuedeRevertirPeriodo allows it, and then moves the consortium back
	/// one month. It deletes group balances for the previous month and interest up to the current
	/// period. It then reopens the stored previous period and deletes the current row, or renames
	/// the current row when no previous row exists. Returns the period in progress after the
	/// change.
	/// </summary>
	public ModeloDatos.periodos RevertirCierrePeriodo(string schema, int idConsorcio)
	{
		using (var db = Modelo.ObtenerContexto(schema))
		{
			var peri = db.periodos.FirstOrDefault(p => p.idConsorcio == idConsorcio && p.enCurso == true);
			if (ConsorcioPuedeRevertirPeriodo(schema, idConsorcio, peri.periodo))
			{
				// The format is "yyyy-MM": the first part is the year and the second the
				// month. "2024-01" gives mesAnterior 0, so anioAnterior becomes 2023.
				var anioActual = int.Parse(peri.periodo.Split('-')[0]);
				int mesAnterior = int.Parse(peri.periodo.Split('-')[1]) - 1;
				// The year goes back only when the month drops to zero.
				int anioAnterior = mesAnterior > 0 ? anioActual : anioActual - 1;
				if (mesAnterior < 1)
				{
					mesAnterior = 12; //Si consorcio era planilla mes 1 , el anterior pasa a ser 12
				}

				// "00" pads the month, so year 2024 and month 3 give "2024-03", matching the
				// stored text compared in the queries below.
				string viejoPeriodo = anioAnterior.ToString() + "-" + mesAnterior.ToString("00");

				var saldosGrupos = db.saldos_grupos.Where(s => s.idConsorcio == idConsorcio && s.idPeriodo == viejoPeriodo).ToList();
				if (saldosGrupos.Any())
				{
					db.saldos_grupos.RemoveRange(saldosGrupos);
				}

				// Interest is matched on the current period through alPeriodo, not on the previous
				// one.
				var intereses = db.intereses.Where(i => i.idConsorcio == idConsorcio && i.alPeriodo == peri.periodo).ToList();
				if (intereses.Any())
				{
					db.intereses.RemoveRange(intereses);
				}

				var periodoViejo = db.periodos.FirstOrDefault(p => p.idConsorcio == idConsorcio && p.periodo == viejoPeriodo);
				if (periodoViejo != null)
				{
					periodoViejo.cierre = null;//Actual/Revertido
					periodoViejo.enCurso = true;
					periodoViejo.cerrado = false;

					// Actual/Reversion
					db.periodos.Remove(peri);
					peri = periodoViejo;
				}
				else
				{
					// With no stored row for the previous month, the current row is relabelled in
					// place and keeps its other flags.
					peri.periodo = viejoPeriodo; //Actual/Reversion
				}
				// Every deletion and flag change above is written in this single call.
				db.SaveChanges();
			}
			// When the revert is refused, the period in progress is returned unchanged.
			return peri;            
		}
	}

	public IList<ComboItemStr> PeriodosGeneralCombos(string schema)
	{
		using (var db = Modelo.ObtenerContexto(schema))
		{
			const string sql = @"SELECT DISTINCT periodo AS ""ID"", periodo AS ""Nombre"" FROM periodos ORDER BY periodo DESC;";

			var periodos = Modelo.EjecutarConsulta<ComboItemStr>(db, sql).ToList();
			DateTime fechaActual = DateTime.Now;
			string ultimoPeriodo = periodos.First().Nombre;
			// Starts from the first day of the newest month, so each AddMonths step moves by
			// exactly one calendar month.
			DateTime ultimaFecha = new DateTime(Convert.ToInt32(ultimoPeriodo.Split('-')[0]), Convert.ToInt32(ultimoPeriodo.Split('-')[1]), 1);

			// Fills forward, one month at a time, up to the current month. With a newest
			// period of "2024-01" and today in mid-April, it adds 2024-02 to 2024-04 at the top,
			// keeping the newest-first order.
			while (ultimaFecha.AddMonths(1) < fechaActual)
			{
				ultimaFecha = ultimaFecha.AddMonths(1);
				periodos.Insert(0, new ComboItemStr() { ID = ultimaFecha.ToString("yyyy-MM"), Nombre = ultimaFecha.ToString("yyyy-MM") });
			}
			return periodos;
		}
	}

	public IList<InfoPeriodo> ObtenerInfoPeriodos(string schema, int idConsorcio)
	{
		using (var db = Modelo.ObtenerContexto(schema))
		{
			var parametros = new Dictionary<string, object>()
			{
				{"id_consorcio", idConsorcio
				}
			};
			return Modelo.EjecutarFuncion<InfoPeriodo>(db, "obtener_info_periodos", parametros, true, true).ToList();
		}
	}

	/// <summary>
	/// Text order equals date order for "yyyy-MM", so the first row by descending period is the
	/// latest closed one.
	/// </summary>
	public string ObtenerUltimoPeriodoCerradoConsorcio(string schema, int idConsorcio)
	{
		using (var db = Modelo.ObtenerContexto(schema))
		{
			return Modelo.EjecutarSqlEscalar<string>(db, @"SELECT periodo FROM periodos WHERE ""idConsorcio""=@P1 AND cerrado = true ORDER BY periodo DESC LIMIT 1", new Dictionary<string, object>()
			{
				{ "P1", idConsorcio }
			}, true, true);
		}
	}

}
