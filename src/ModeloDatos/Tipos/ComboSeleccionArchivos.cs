namespace ModeloDatos.Tipos
{
    public class ComboSeleccionArchivos
    {
    }
}
