using System.Collections.Generic;

namespace ServicioDatos.Azure
{
    /// <summary>
    /// Par de valores que se compara por sus dos componentes (clave de agrupamiento)
    /// </summary>
    public class ap<T1, T2>
    {
        private readonly T1 primero;
        private readonly T2 segundo;

        public ap(T1 primero, T2 segundo)
        {
            this.primero = primero;
            this.segundo = segundo;
        }

        public override bool Equals(object obj)
        {
            var otro = obj as ap<T1, T2>;
            return otro != null
                && EqualityComparer<T1>.Default.Equals(primero, otro.primero)
                && EqualityComparer<T2>.Default.Equals(segundo, otro.segundo);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<T1>.Default.GetHashCode(primero) * 397 ^ EqualityComparer<T2>.Default.GetHashCode(segundo);
        }
    }
}
