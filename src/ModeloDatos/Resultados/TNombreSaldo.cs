namespace ModeloDatos
{
    public class TNombreSaldo
    {
    }
}
