/*
 * Concept row with an administration id, several independent booleans, an int Origen and a
 * nullable Monto. The class only stores these values and checks no combination of flags.
 */
namespace ModeloDatos.Tipos
{
    public class TConceptoParaLiquidacion
    {
        public int Id { get; set; }
        public int IdAdministracion { get; set; }
        public string Nombre { get; set; }
        public bool Multiple { get; set; }
        public int Origen { get; set; }
        public bool Remunerativo { get; set; }
        public bool Suma { get; set; }
        public decimal? Monto { get; set; }
        public bool AplicaVacaciones { get; set; }
        public bool Utilizado { get; set; }
    }
}
