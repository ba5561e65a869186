/*
 * A flat holder of one int, IdAfip, and a set of independent bool flags. Every flag defaults to
 * false and IdAfip to zero, so a new instance has every Aporte and Contribucion flag off until it
 * is set. No flag depends on another, and nothing here checks for consistency between them.
 */
namespace ModeloDatos
{
    public class ExtraDataConceptosSalariales
    {
        public int IdAfip { get; set; }
        public bool AporteSipa { get; set; }
        public bool ContribucionSipa { get; set; }
        public bool AporteINSSJyP { get; set; }
        public bool ContribucionINSSJyP { get; set; }
        public bool AporteObraS { get; set; }
        public bool ContribucionObraS { get; set; }
        public bool AporteFSR { get; set; }
        public bool ContribucionFSR { get; set; }
        public bool AporteRENATEA { get; set; }
        public bool ContribucionRENATEA { get; set; }
        public bool ContribucionAsignacionesFamiliares { get; set; }
        public bool ContribucionFondoNEmpleo { get; set; }
        public bool ContribucionLeyRiesgos { get; set; }
        public bool AporteRegimenDiferencial { get; set; }
        public bool AporteRegimenEspecial { get; set; }
    }
}
