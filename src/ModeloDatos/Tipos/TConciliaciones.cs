/*
 * One statement line with separate Ingreso and Egreso amounts and a stored Saldo. The class does
 * not compute Saldo, and Conciliado defaults to false.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class TConciliaciones
    {
        public int Id { get; set; }
        public string IdValor { get; set; }
        public DateTime Fecha { get; set; }
        public string Descripcion { get; set; }
        public decimal Ingreso { get; set; }
        public decimal Egreso { get; set; }
        public decimal Saldo { get; set; }
        public bool Conciliado { get; set; }
        public string Comentario { get; set; }
    }
}
