/*
 * Entity Framework row keyed by a code-supplied ID_USUARIO, holding login, profile and lockout
 * fields. A Data text column is exposed as the typed ExtraData, and two child collections are
 * keyed back to the user.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ModeloDatos.Util;

namespace ModeloDatos
{
    public class usuarios
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ID_USUARIO { get; set; }
        public string CD_USUARIO { get; set; }
        public string DS_USUARIO { get; set; }
        public string DS_PASS { get; set; }
        public string DS_MAIL { get; set; }
        public bool LG_ANULADO { get; set; }
        public DateTime? DT_ALTA { get; set; }
        public int ID_USUARIO_ALTA { get; set; }
        public short nivel { get; set; }
        public int idAdministracion { get; set; }
        public string dbAdmin { get; set; }
        public int? idConsorcio { get; set; }
        public int idProeevdor { get; set; }
        public string idUnidad { get; set; }
        public bool bloqueado { get; set; }
        public string cuit { get; set; }
        public string matricula { get; set; }
        public string direccion { get; set; }
        public string dni { get; set; }
        public string cpostal { get; set; }
        public int id_localidad { get; set; }
        public string NormalizedUserName { get; set; }
        public bool EmailConfirmed { get; set; }
        public bool PhoneNumberConfirmed { get; set; }
        public bool TwoFactorEnabled { get; set; }
        public string SecurityStamp { get; set; }
        public DateTime? LockoutEnd { get; set; }
        public DateTime? ultimo_login { get; set; }
        public DateTime? ultima_actividad { get; set; }
        public bool online { get; set; }
        public string Data { get; set; }
        /// <summary>
        /// These are mapped as their own columns, apart from ID_USUARIO and idAdministracion.
        /// </summary>
        public int ID { get; set; }
        public int ID_ADMINISTRACION { get; set; }

        /// <summary>
        /// Not mapped, so only Data is stored. Assigning ExtraData rewrites Data through
        /// DatosJson.Escribir.
        /// </summary>
        [NotMapped]
        public ExtraDataUsuarios ExtraData
        {
            get { return DatosJson.Leer<ExtraDataUsuarios>(Data); }
            set { Data = DatosJson.Escribir(value); }
        }

        /// <summary>
        /// On a collection, ForeignKey names the property on the child side: each usuarios_caja row
        /// holds this user's key in its ID_USUARIO.
        /// </summary>
        [ForeignKey("ID_USUARIO")]
        public virtual ICollection<usuarios_caja> usuarios_caja { get; set; } = new HashSet<usuarios_caja>();
        /// <summary>
        /// configuracion_escritorio rows link the same way through their id_usuario. Both
        /// collections start empty, so items can be added before saving.
        /// </summary>
        [ForeignKey("id_usuario")]
        public virtual ICollection<configuracion_escritorio> configuracion_escritorio { get; set; } = new HashSet<configuracion_escritorio>();
    }
}
