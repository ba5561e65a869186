/*
 * A bank account keyed by a caller-assigned number, with name, holder, CBU, an optional associated
 * consorcio and a nullable annulled flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class bancos_cuentas
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int CD_BANCO_CUENTA { get; set; }
        public string DS_BANCO_CUENTA_NOMBRE { get; set; }
        public string DS_BANCO_CUENTA_TITULAR { get; set; }
        public string NO_BANCO_CUENTA_CBU { get; set; }
        public int? CD_CONSORCIO_ASOCIADO { get; set; }
        public bool? LG_ANULADO { get; set; }
    }
}
