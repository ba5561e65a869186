/*
 * Building and unit, each as an id and a name, with a decimal Saldo.
 */
namespace ModeloDatos.Tipos
{
    public class TMoroso
    {
        public int IdConsorcio { get; set; }
        public string NombreConsorcio { get; set; }
        public string IdUnidad { get; set; }
        public string NombreUnidad { get; set; }
        public decimal Saldo { get; set; }
    }
}
