/*
 * An empty public class that declares no members and no behavior.
 */
namespace ModeloDatos.Reportes
{
    public class Report
    {
    }
}
