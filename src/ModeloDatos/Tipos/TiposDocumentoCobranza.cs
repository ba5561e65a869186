/*
 * An enum with no named members; its default value is 0.
 */
namespace ModeloDatos.Tipos
{
    public enum TiposDocumentoCobranza
    {
    }
}
