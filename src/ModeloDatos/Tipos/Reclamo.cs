/*
 * Persisted claim row whose extra details are kept as text in Data. ExtraData converts that text
 * to and from DataReclamo through DatosJson on every get and set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ModeloDatos.Util;
using Tipos.Reclamos;
using Tipos.Tipos;

namespace ModeloDatos.Tipos
{
    public class Reclamo
    {
        /// <summary>
        /// With DatabaseGeneratedOption.None the database does not create the key, so Id must be
        /// set before saving.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }
        public int IdConsorcio { get; set; }
        public string IdUnidad { get; set; }
        public int IdUsuario { get; set; }
        public DateTime Fecha { get; set; }
        public EstadoReclamo Estado { get; set; }
        public string Data { get; set; }

        [NotMapped]
        public DataReclamo ExtraData
        {
            get { return DatosJson.Leer<DataReclamo>(Data); }
            set { Data = DatosJson.Escribir(value); }
        }
    }
}
