namespace ModeloDatos.Tipos
{
    public class AsociacionUsuarioUnidadDTO
    {
    }
}
