namespace ModeloDatos.Tipos
{
    public class TCajaMovimValoresBancoYCuenta
    {
    }
}
