namespace ModeloDatos.Tipos
{
    public class TResumenCuentaUnidades
    {
    }
}
