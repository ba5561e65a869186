/*
 * Recursive-descent evaluator for decimal formulas. Calculate strips spaces, resets the cursor and
 * calls Expresion, which calls Termino, which calls Factor, so * and / bind tighter than + and -.
 * Each loop folds left to right. The expresion and posicion fields are cursor state shared by the
 * three methods, so one instance must not evaluate two formulas at once. Parameter values are read
 * from the Parameters dictionary, which must be filled before Calculate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MathFunctions
{
    /// <summary>
    /// Evalúa expresiones aritméticas con + - * /, paréntesis, números (punto decimal) y
    /// parámetros por nombre, por ejemplo "(A+B)*2.5". Un error de sintaxis, un parámetro sin
    /// valor o una división por cero lanzan una excepción.
    /// </summary>
    public class MathParser
    {
        /// <summary>
        /// Set by Calculate and read by the three grammar methods. posicion always points at the
        /// next unread character.
        /// </summary>
        private string expresion;
        private int posicion;

        public Dictionary<Parameters, decimal> Parameters { get; } = new Dictionary<Parameters, decimal>();

        public decimal Calculate(string formula)
        {
            // Only plain spaces are removed: "2 3" is read as 23, while a tab or newline reaches
            // Factor and throws as an unexpected character.
            expresion = formula.Replace(" ", "");
            posicion = 0;
            var resultado = Expresion();
            // Expresion stops at the first character it cannot use, such as an unmatched ')', so
            // anything left over is an error here.
            if (posicion < expresion.Length)
                throw new FormatException(string.Format("Carácter inesperado '{0}' en la posición {1}", expresion[posicion], posicion));
            return resultado;
        }

        // expresion := termino (('+' | '-') termino)*
        private decimal Expresion()
        {
            var valor = Termino();
            while (posicion < expresion.Length && (expresion[posicion] == '+' || expresion[posicion] == '-'))
            {
                var operador = expresion[posicion++];
                var derecho = Termino();
                // Left fold: 10-3-2 gives (10-3)-2 = 5, not 9.
                valor = operador == '+' ? valor + derecho : valor - derecho;
            }
            return valor;
        }

        // termino := factor (('*' | '/') factor)*
        private decimal Termino()
        {
            var valor = Factor();
            while (posicion < expresion.Length && (expresion[posicion] == '*' || expresion[posicion] == '/'))
            {
                var operador = expresion[posicion++];
                var derecho = Factor();
                // Decimal division by zero throws DivideByZeroException.
                valor = operador == '*' ? valor * derecho : valor / derecho;
            }
            return valor;
        }

        // factor := ('+' | '-') factor | '(' expresion ')' | número | parámetro
        private decimal Factor()
        {
            if (posicion >= expresion.Length)
                throw new FormatException("La expresión termina antes de lo esperado");

            var c = expresion[posicion];
            // A sign applies to the next factor, and signs nest: --2 gives 2, and 2*-3 is accepted
            // and gives -6.
            if (c == '+' || c == '-')
            {
                posicion++;
                var valor = Factor();
                return c == '-' ? -valor : valor;
            }
            if (c == '(')
            {
                posicion++;
                var valor = Expresion();
                if (posicion >= expresion.Length || expresion[posicion] != ')')
                    throw new FormatException("Falta ')'");
                posicion++;
                return valor;
            }
            if (char.IsDigit(c) || c == '.')
            {
                var inicio = posicion;
                // Digits and dots are taken greedily, so "1.2.3" or a lone "." reaches
                // decimal.Parse and throws FormatException.
                while (posicion < expresion.Length && (char.IsDigit(expresion[posicion]) || expresion[posicion] == '.'))
                    posicion++;
                // InvariantCulture fixes '.' as the decimal separator whatever the machine's
                // culture. With only AllowDecimalPoint, no thousands separator or exponent is
                // accepted.
                return decimal.Parse(expresion.Substring(inicio, posicion - inicio), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
            }
            if (char.IsLetter(c))
            {
                var inicio = posicion;
                // A name runs over letters and digits, so A2 is read as one name, not A times 2,
                // and then fails the lookup.
                while (posicion < expresion.Length && char.IsLetterOrDigit(expresion[posicion]))
                    posicion++;
                var nombre = expresion.Substring(inicio, posicion - inicio);
                Parameters parametro;
                // Matching is case-sensitive, so "A" is looked up while "a" is unknown.
                if (!Enum.TryParse(nombre, false, out parametro) || !Enum.IsDefined(typeof(Parameters), parametro))
                    throw new FormatException(string.Format("Parámetro desconocido '{0}'", nombre));
                decimal valor;
                // A known name without an entry in Parameters throws KeyNotFoundException instead
                // of counting as zero.
                if (!this.Parameters.TryGetValue(parametro, out valor))
                    throw new KeyNotFoundException(string.Format("El parámetro '{0}' no tiene valor", nombre));
                return valor;
            }
            throw new FormatException(string.Format("Carácter inesperado '{0}' en la posición {1}", c, posicion));
        }
    }
}
