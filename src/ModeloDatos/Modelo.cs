namespace ModeloDatos
{
    public static partial class Modelo
    {
    }
}
