/*
 * States stored as 0 to 3; NoIngresado is 0, the default value.
 */
namespace Tipos.Tipos
{
    public enum EstadoReclamo
    {
        NoIngresado = 0,
        Nuevo = 1,
        Cerrado = 2,
        Rechazado = 3
    }
}
