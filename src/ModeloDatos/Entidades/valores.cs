/*
 * Entity pairing a string code, its primary key, with a description.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class valores
    {
        /// <summary>
        /// The key is not database-generated, so the code must be set before insert.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string CD_VALOR { get; set; }
        public string DS_VALOR { get; set; }
    }
}
