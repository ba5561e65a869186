namespace ModeloDatos.Tipos
{
    public class TCbtesProveedorParaConsulta
    {
    }
}
