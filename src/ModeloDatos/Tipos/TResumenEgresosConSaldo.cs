namespace ModeloDatos.Tipos
{
    public class TResumenEgresosConSaldo
    {
    }
}
