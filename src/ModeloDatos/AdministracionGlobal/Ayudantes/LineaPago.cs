namespace AdministracionGlobal.Ayudantes
{
    public class LineaPago
    {
    }
}
