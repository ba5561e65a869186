namespace ModeloDatos.Tipos
{
    public class InfoProveedorParaPagos
    {
    }
}
