/*
 * Listing row for one stored file, with no behavior. It pairs each referenced id, such as relation
 * type, user and building, with a display name, plus the file's name, description and date.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class ArchivosParaListado
    {
        public int ID { get; set; }
        public short TipoRelacion { get; set; }
        public int IdRelacion { get; set; }
        public short LineaRelacion { get; set; }
        public string NombreTipoRelacion { get; set; }
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public string DescripcionRelacion { get; set; }
        public DateTime Fecha { get; set; }
        public int IdUsuario { get; set; }
        public string NombreUsuario { get; set; }
        public int IdConsorcio { get; set; }
        public string NombreConsorcio { get; set; }
    }
}
