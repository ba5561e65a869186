namespace ModeloDatos.Tipos
{
    public class ProveedorListado
    {
    }
}
