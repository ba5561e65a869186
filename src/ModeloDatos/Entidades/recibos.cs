/*
 * Entity Framework row with a code-assigned ID_RECIBO key and a single fecha date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class recibos
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ID_RECIBO { get; set; }
        public DateTime fecha { get; set; }
    }
}
