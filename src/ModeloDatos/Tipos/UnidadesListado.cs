/*
 * Row of strings for a unit listing, covering ids, names, owner, mail, titular and tipo, with
 * QT_TITULARES as the only integer.
 */
namespace ModeloDatos.Tipos
{
    public class UnidadesListado
    {
        public string ID { get; set; }
        public string idUnidad { get; set; }
        public string Nombre { get; set; }
        public string DS_UNIDAD_NOMBRE { get; set; }
        public string Propietario { get; set; }
        public string Mail { get; set; }
        public string titular { get; set; }
        public string tipo { get; set; }
        public int QT_TITULARES { get; set; }
    }
}
