/*
 * Holds a list of ConceptoSalarialEnEscala; global:: selects top-level Tipos over
 * ModeloDatos.Tipos.
 */
using System.Collections.Generic;

namespace ModeloDatos
{
    public class ExtraDataEscalasSalariales
    {
        public List<global::Tipos.ConceptoSalarialEnEscala> Conceptos { get; set; }
    }
}
