using System.Collections.Generic;
using System.Linq;
using MathFunctions;

namespace ModeloDatos.Ayudantes.Variables
{
    /// <summary>
    /// Valor de un concepto salarial en una liquidación
    /// </summary>
    public static class ValoresVariables
    {
        /// <summary>
        /// Un concepto sin fórmula vale su monto_base. Con fórmula se evalúa con las variables
        /// {monto_base} (del concepto), {horas_semana_periodo}, {horas_extra_semana_periodo} (al 50%)
        /// y {horas_extra_fin_de_semana_periodo} (al 100%) de la liquidación,
        /// {suma_conceptos_remunerativos} (los demás conceptos de la lista que aplican deducciones) y
        /// {concepto_nombre} (el valor de ese concepto de la lista; 0 si no está).
        /// enCalculo son los conceptos cuyo valor se está calculando (null al empezar): una referencia
        /// circular a uno de ellos vale 0. enSumaRemunerativos indica que el valor se pide para la suma
        /// de remunerativos, dentro de la cual {suma_conceptos_remunerativos} vale 0.
        /// </summary>
        public static decimal ObtenerValor(conceptos_salariales concepto, IList<conceptos_salariales> conceptos, ICollection<int> enCalculo, liquidacion liquidacion, bool enSumaRemunerativos)
        {
            if (concepto == null)
                return 0;

            // Un concepto leído sin su fórmula la toma de su esquema
            if (concepto.formulas == null && concepto.Esquema != null)
                using (var contexto = Modelo.ObtenerContexto(concepto.Esquema))
                    concepto.formulas = contexto.formulas.FirstOrDefault(f => f.id == concepto.id_formula);

            var formula = concepto.formulas == null ? null : concepto.formulas.formula;
            if (string.IsNullOrWhiteSpace(formula))
                return concepto.monto_base;

            var calculando = new HashSet<int>(enCalculo ?? new int[0]) { concepto.id };
            var otros = conceptos.Where(c => c != null && !calculando.Contains(c.id)).ToList();

            var parser = new MathParser();
            var usaSuma = formula.Contains("{suma_conceptos_remunerativos}");
            formula = formula.Replace(" ", "").Replace("{monto_base}", "A")
                .Replace("{horas_semana_periodo}", "B")
                .Replace("{horas_extra_semana_periodo}", "C")
                .Replace("{horas_extra_fin_de_semana_periodo}", "D")
                .Replace("{suma_conceptos_remunerativos}", "E");
            parser.Parameters.Add(Parameters.A, concepto.monto_base);
            parser.Parameters.Add(Parameters.B, liquidacion == null ? 0 : liquidacion.horas_normales);
            parser.Parameters.Add(Parameters.C, liquidacion == null ? 0 : liquidacion.horas_extra_50);
            parser.Parameters.Add(Parameters.D, liquidacion == null ? 0 : liquidacion.horas_extra);
            parser.Parameters.Add(Parameters.E, enSumaRemunerativos || !usaSuma ? 0 :
                otros.Where(c => c.aplican_deducciones).Sum(c => ObtenerValor(c, conceptos, calculando, liquidacion, true)));

            var parametro = (int)Parameters.F;
            while (formula.Contains("{"))
            {
                var inicio = formula.IndexOf("{");
                var fin = formula.IndexOf("}", inicio);
                var variable = fin < 0 ? formula.Substring(inicio) : formula.Substring(inicio, fin - inicio + 1);
                var nombre = variable.Replace("{concepto_", "").Replace("}", "");
                // Los espacios se quitaron de la fórmula, así que el nombre se compara sin ellos
                var referido = otros.FirstOrDefault(c => (c.nombre ?? "").Replace(" ", "") == nombre);
                formula = formula.Replace(variable, ((Parameters)parametro).ToString());
                parser.Parameters.Add((Parameters)parametro++, ObtenerValor(referido, conceptos, calculando, liquidacion, enSumaRemunerativos));
            }

            return parser.Calculate(formula);
        }
    }
}
