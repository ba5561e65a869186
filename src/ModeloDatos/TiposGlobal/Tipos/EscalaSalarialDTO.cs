/*
 * Id, Nombre and a Conceptos list of ConceptoSalarialDTO, null until assigned.
 */
using System.Collections.Generic;

namespace Tipos.Tipos
{
    public class EscalaSalarialDTO
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public List<ConceptoSalarialDTO> Conceptos { get; set; }
    }
}
