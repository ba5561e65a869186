namespace ModeloDatos.Tipos
{
    public class TAdministracion
    {
    }
}
